using Briteza.Atlas.Interfaces;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Shows the player engine's notifications in the app's notification bar.
    /// </summary>
    public sealed class SnapAtlasNotificationService : IBritezaAtlasNotificationService
    {
        readonly IUINotificationPublishingService _notificationService;

        public SnapAtlasNotificationService(IUINotificationPublishingService notificationService)
        {
            _notificationService = notificationService;
        }

        /// <summary>
        /// The key's text in the app's language, with formatParams put into its {n} placeholders.
        /// </summary>
        public void ShowNotification(string notificationTextKey, params object[] formatParams)
        {
            string text = Localizer.Instance.Localize(notificationTextKey, Strings.Culture);
            if (formatParams != null && formatParams.Length > 0)
            {
                text = string.Format(text, formatParams);
            }

            _notificationService.QueueNotification(UINotification.Create(text));
        }
    }
}
