/*
 * Editor view model for AccessItSendKey: edits go through SendKeyboardKeyParametersViewModel, and
 * the summary is the command's auto-populated keystroke label, prefixed with a localized stroke
 * description unless the key is held.
 */
using System;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public class AccessItSendKeyboardKeyCommandViewModel : CommandViewModel<AccessItSendKey>
    {
        public AccessItSendKeyboardKeyCommandViewModel(AccessItSendKey accessItCommand, IPageSetEditor editor)
            : base(accessItCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // Unlike the reset and text editors in this folder, this parameter view model receives
            // onDone.
            return new SendKeyboardKeyParametersViewModel(GetCommandCopy(), _editor, parentTitleKey, onDone);
        }

        protected override string GetDescriptionText()
        {
            // An invalid command shows no description at all, not even the prefix.
            if (!Command.IsValid(_editor?.PageSet))
            {
                return string.Empty;
            }

            var keystroke = Command.GetAutoPopulateLabel(_editor?.PageSet, null);
            var descriptionText =  "";
            
            // When Hold is true the prefix is dropped, so the description is the bare keystroke
            // label.
            if (!Command.Hold)
            {
                descriptionText += Strings.AccessItSendKeyboardKeyStrokeDesc;
            }

            return descriptionText + keystroke;
        }
    }
}
