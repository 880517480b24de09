/*
 * Editor view model for AccessItSendMove: it is edited through
 * SendMouseMovementParametersViewModel with onDone passed on, and summarized by the command's
 * auto-populated label once it is valid for the editor's page set.
 */
using System;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public class AccessItSendMouseMovementCommandViewModel : CommandViewModel<AccessItSendMove>
    {
        public AccessItSendMouseMovementCommandViewModel(AccessItSendMove accessItCommand, IPageSetEditor editor)
            : base(accessItCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new SendMouseMovementParametersViewModel(GetCommandCopy(), _editor, parentTitleKey, onDone);
        }

        protected override string GetDescriptionText()
        {
            if (!Command.IsValid(_editor?.PageSet))
            {
                return string.Empty;
            }

            // The null second argument matches the other AccessIt summaries; the label text itself
            // comes from the command.
            return Command.GetAutoPopulateLabel(_editor?.PageSet, null);
        }
    }
}
