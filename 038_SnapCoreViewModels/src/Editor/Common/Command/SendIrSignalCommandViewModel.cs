/*
 * Editor view model for SendIrSignal that opens SendIrSignalParametersEditorViewModel with onDone
 * and summarizes only whether learned data exists.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor.Common.Command.IR;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SendIrSignalCommandViewModel : CommandViewModel<SendIrSignal>
    {
        public SendIrSignalCommandViewModel(SendIrSignal sendIrSignalCommand, IPageSetEditor editor)
            : base(sendIrSignalCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // Only the command and onDone are passed, with no parent title key.
            return new SendIrSignalParametersEditorViewModel(GetCommandCopy(), onDone);
        }

        protected override string GetDescriptionText()
        {
            // No learned data, whether null or empty, gives a null description; otherwise a fixed
            // localized notice is shown, never the data itself.
            if (string.IsNullOrEmpty(Command.LearnedData))
            {
                return null;
            }

            return Strings.HasLearnedData;
        }
    }
}
