/*
 * Editor view model for AccessItSendClick that opens SendMouseClicksParametersViewModel for
 * editing and describes the command by its auto-populated label.
 */
using System;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public class AccessItSendMouseClicksCommandViewModel : CommandViewModel<AccessItSendClick>
    {
        public AccessItSendMouseClicksCommandViewModel(AccessItSendClick accessItCommand, IPageSetEditor editor)
            : base(accessItCommand, editor)
        {
        }

        public override bool CanEdit => true;

        /// <summary>
        /// AutoPushToParameterViewModel is turned off for this command, as it is for reset,
        /// DoMessage, CopyMessageWindowToButton and the dashboard and keyboard links.
        /// </summary>
        public override bool AutoPushToParameterViewModel => false;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new SendMouseClicksParametersViewModel(GetCommandCopy(), _editor, parentTitleKey, onDone);
        }

        protected override string GetDescriptionText()
        {
            // Validity is checked against the editor's page set; without an editor a null page set
            // is passed, and an invalid result gives an empty string.
            if (!Command.IsValid(_editor?.PageSet))
            {
                return string.Empty;
            }

            return Command.GetAutoPopulateLabel(_editor?.PageSet, null);
        }
    }
}
