/*
 * Editor view model for SendGoogleAssistantCommand. Its only edited setting is TextSource, picked
 * through the generic enum picker, and the summary is that source's display text.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SendGoogleAssistantCommandViewModel : CommandViewModel<SendGoogleAssistantCommand>
    {
        public SendGoogleAssistantCommandViewModel(SendGoogleAssistantCommand command, IPageSetEditor editor) : base(command, editor)
        {
        }

        public override bool CanEdit => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // The literal key "GoogleAssistantTextSource" differs from the property name passed
            // with nameof.
            return new EnumPickerCommandParametersEditorViewModel(
                GetCommandCopy(), 
                nameof(SendGoogleAssistantCommand.TextSource), 
                "GoogleAssistantTextSource",
                parentTitleKey, 
                onDone);
        }

        protected override string GetDescriptionText()
        {
            // The converter's object result is cast to string; the parameter and culture arguments
            // are null.
            return (string)new GoogleAssistantTextSourceValueConverter().Convert(Command.TextSource, typeof(string), null, null);
        }
    }
}
