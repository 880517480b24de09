/*
 * Editor view model for AccessItSendText whose summary is the command's Text itself, shown only
 * when the command is valid for the current page set.
 */
using System;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public class AccessItSendTextCommandViewModel : CommandViewModel<AccessItSendText>
    {
        public AccessItSendTextCommandViewModel(AccessItSendText accessItCommand, IPageSetEditor editor)
            : base(accessItCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // SendTextParametersViewModel is built without onDone, unlike the mouse and keyboard
            // editors in this folder.
            return new SendTextParametersViewModel(GetCommandCopy(), _editor, parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            return Command.IsValid(_editor?.PageSet)
                ? Command.Text
                : string.Empty;
        }
    }
}
