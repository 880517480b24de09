using System.ComponentModel;

namespace Snap.Core.Services
{
    /// <summary>
    /// Keeps the AccessIt settings of the current user.
    /// </summary>
    public interface IAccessItPropertyStore : INotifyPropertyChanged
    {
        /// <summary>
        /// The AccessIt device to connect to.
        /// </summary>
        string PreferredAccessItDeviceId { get; set; }
    }
}
