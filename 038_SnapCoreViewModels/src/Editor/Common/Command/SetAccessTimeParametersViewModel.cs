/*
 * Edits the access time of a SetAccessTime command through the shared access-time editor, binding
 * the base view model to the command's AccessTimeMs property.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Editor view of the common SetAccessTimeParametersViewModel.
    /// </summary>
    public class SetAccessTimeParametersViewModel : GenericAccessTimeViewModel, ICommandParametersEditorViewModel
    {
        public SetAccessTimeParametersViewModel(SetAccessTime setAccessTimeCommand, IPageSetEditor editor, string titleKey, string parentTitleKey, AccessMethodTimePresets presets)
            : base(editor, setAccessTimeCommand, nameof(SetAccessTime.AccessTimeMs), titleKey, parentTitleKey, presets)
        {
            Command = setAccessTimeCommand;
            // A stored time below presets.MinValue or above presets.MaxValue is replaced with
            // presets.PresetMedium before editing; values equal to either bound are kept.
            if ((setAccessTimeCommand.AccessTimeMs < presets.MinValue) 
                || (setAccessTimeCommand.AccessTimeMs > presets.MaxValue ))
            {
                setAccessTimeCommand.AccessTimeMs = presets.PresetMedium;
            }
        }

        public CommandHandler Command { get; }

        public string PageTitleText => Title;

        /// <summary>
        /// Reports the base type rather than the runtime type.
        /// </summary>
        public Type ActualViewModelType => typeof(GenericAccessTimeViewModel);
    }
}
