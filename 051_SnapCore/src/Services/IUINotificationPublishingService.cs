using Snap.Core.Common;

namespace Snap.Core.Services
{
    /// <summary>
    /// Landing place for the Message Window to push notifications to the user about the app...
    /// </summary>
    public interface IUINotificationPublishingService
    {
        UINotification CurrentNotification { get; }
        /// <summary>
        /// Notifications are queued, and CurrentNotification exposes the one at hand.
        /// </summary>
        void QueueNotification(UINotification notification);
        /// <summary>
        /// Display managers register here to show queued notifications.
        /// </summary>
        void RegisterDisplayManager(IUINotificationDisplayManager manager);
    }
}
