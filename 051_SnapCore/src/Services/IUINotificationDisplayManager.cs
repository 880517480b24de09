using System.ComponentModel;
using Snap.Core.Common;

namespace Snap.Core.Services
{
    /// <summary>
    /// Displaying of UI notifications is platform-dependent to the extend that notifications will get
    /// shown in different ways and places.... MessageWindowViewModel presents the notifications on
    /// iOS as visible to the user.  Adding an interface to hook into Message Window's view (Android only)
    /// </summary>
    public interface IUINotificationDisplayManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged so publishers can tell when notifications can be shown again.
        /// </summary>
        bool CanDisplayNotifications { get; }
    }
}
