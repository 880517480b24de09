/*
 * Editor view model for CopyMessageWindowToButton, whose one editable setting is the
 * CopyToActionsOption enum. Editing uses the generic enum picker, and the summary drops the
 * option's display text into a localized format string.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class CopyMessageWindowToButtonCommandViewModel : CommandViewModel<CopyMessageWindowToButton>
    {
        public CopyMessageWindowToButtonCommandViewModel(CopyMessageWindowToButton copyMessageWindowToButtonCommand, IPageSetEditor editor)
            : base(copyMessageWindowToButtonCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override bool AutoPushToParameterViewModel => false;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // The picker is given the property to edit by nameof, plus a literal key that here
            // equals the property name.
            return new EnumPickerCommandParametersEditorViewModel(
                GetCommandCopy(), 
                nameof(CopyMessageWindowToButton.CopyToActionsOption), 
                "CopyToActionsOption",
                parentTitleKey, 
                onDone);
        }

        protected override string GetDescriptionText()
        {
            // CopyToActionsOptionValueConverter turns the enum value into its display text, which
            // fills the format's placeholder; the parameter and culture arguments are passed as
            // null.
            var converter = new CopyToActionsOptionValueConverter();
            return string.Format(
                Localizer.Instance.Localize("CopyMessageWindowToButtonParametersDescriptionFormat", Strings.Culture), 
                converter.Convert(Command.CopyToActionsOption, typeof(string), null, null));
        }
    }
}
