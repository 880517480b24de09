/*
 * Adapts the grouped enum picker into a command parameter editor: the command and property name go
 * to the base picker, and every value change runs the base handling first and then the optional
 * completion callback.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Commands;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class GroupedEnumPickerCommandParametersEditorViewModel : GroupedEnumPickerViewModel, ICommandParametersEditorViewModel
    {
        readonly Action _onDone;

        public GroupedEnumPickerCommandParametersEditorViewModel(CommandHandler command, string propertyName, string titleKey, string parentTitleKey, IEnumerable<KeyValuePair<string, IEnumerable<Enum>>> groupedEnums, Action onDone)
            : base(command, propertyName, titleKey, parentTitleKey, groupedEnums, null, true)
        {
            _onDone = onDone;
            Localize();
        }

        /// <summary>
        /// Casts the base's property owner back to the command handler given to the constructor.
        /// </summary>
        public CommandHandler Command => (CommandHandler) _propertyOwner;

        public string PageTitleText => Title;

        public Type ActualViewModelType => typeof(GroupedEnumPickerViewModel);

        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            _onDone?.Invoke();
        }
    }
}
