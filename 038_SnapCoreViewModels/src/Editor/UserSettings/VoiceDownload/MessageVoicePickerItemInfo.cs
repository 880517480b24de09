/*
 * Picker row showing a localized message, with an optional activity indicator. The key is kept so
 * Localize can read the text again in the current Strings.Culture.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public sealed class MessageVoicePickerItemInfo : VoicePickerItemInfoBase
    {
        private readonly string _messageKey;
        
        public MessageVoicePickerItemInfo(string messageKey, bool showActivityIndicator)
        {
            _messageKey = messageKey;
            ShowActivityIndicator = showActivityIndicator;
            Localize();
        }

        public override VoicePickerItemType Type => VoicePickerItemType.Message;
        public string? Message { get; private set; }
        public bool ShowActivityIndicator { get; private set; }

        public override void Localize()
        {
            Message = Localizer.Instance.Localize(_messageKey, Strings.Culture);
        }
    }
}
