/*
 * Picker entry that shows a localized text message, optionally with an activity indicator, in
 * place of a symbol set. Its Guid is Guid.Empty, and Localize re-resolves the text from the stored
 * key.
 */
using System;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.Symbols
{
    public sealed class MessagePickerItemInfo : SymbolSetPickerItemInfoBase
    {
        private readonly string _messageKey;

        public MessagePickerItemInfo(string messageKey, bool showActivityIndicator)
        {
            _messageKey = messageKey;
            ShowActivityIndicator = showActivityIndicator;
            Localize();
        }

        public override SymbolSetItemPickerType Type => SymbolSetItemPickerType.Message;

        public override Guid Guid => Guid.Empty;

        public string Message { get; private set; }
        public bool ShowActivityIndicator { get; private set; }

        public override string ToString() => Message;

        public override void Localize()
        {
            // Resolves the key in Strings.Culture, so calling Localize after a culture change
            // refreshes the message.
            Message = Localizer.Instance.Localize(_messageKey, Strings.Culture);
        }
    }
}
