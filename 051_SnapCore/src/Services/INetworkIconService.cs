/*
 * Exposes whether a network icon should show and connection state, with change notification.
 */
using System.ComponentModel;

namespace Snap.Core.Services
{
    public interface INetworkIconService : INotifyPropertyChanged
    {
        bool ShouldShow { get; }
        bool IsConnected { get; }
    }
}
