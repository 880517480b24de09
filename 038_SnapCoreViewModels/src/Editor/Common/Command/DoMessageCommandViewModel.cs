/*
 * Editor view model for DoMessage that edits its MessageAction through the generic enum picker and
 * describes it by formatting the action's converted text into a localized template.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class DoMessageCommandViewModel : CommandViewModel<DoMessage>
    {
        public DoMessageCommandViewModel(DoMessage doMessageCommand, IPageSetEditor editor)
            : base(doMessageCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override bool AutoPushToParameterViewModel => false;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // The literal "MessageAction" matches the property name passed with nameof.
            return new EnumPickerCommandParametersEditorViewModel(
                GetCommandCopy(), 
                nameof(DoMessage.MessageAction), 
                "MessageAction",
                parentTitleKey, 
                onDone);
        }

        protected override string GetDescriptionText()
        {
            var converter = new ButtonMessageActionValueConverter();
            // ButtonMessageActionValueConverter supplies the text for the template's placeholder;
            // a new converter is created on each call.
            return string.Format(Localizer.Instance.Localize("DoMessageParametersDescriptionFormat", Strings.Culture), converter.Convert(Command.MessageAction, typeof(string), null, null));
        }
    }
}
