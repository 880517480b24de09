/*
 * Editor view model for SwitchPageSet that names the target page set in its summary by looking up
 * PageSetId among the user's page sets.
 */
using System;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SwitchPageSetCommandViewModel : CommandViewModel<SwitchPageSet>
    {
        public SwitchPageSetCommandViewModel(SwitchPageSet switchPageSetCommand, IPageSetEditor editor)
            : base(switchPageSetCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new SwitchPageSetParametersViewModel(GetCommandCopy(), _editor, parentTitleKey, onDone);
        }

        protected override string GetDescriptionText()
        {
            // The first entry whose UniqueId matches is used; with no match, the generic command
            // name string is shown instead of a formatted name.
            var pageSetInfo = _editor.PageSet.User.PageSets.FirstOrDefault(ps => ps.UniqueId == Command.PageSetId);
            return pageSetInfo == null
                ? Strings.SwitchPageSetCmdNameKey
                : string.Format(Strings.SwitchPageSetFormat, pageSetInfo.FriendlyName);
        }
    }
}
