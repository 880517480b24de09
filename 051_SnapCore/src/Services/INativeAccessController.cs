/*
 * Exposes native access support and enabled state with property-change notification, and sets
 * enablement asynchronously with an optional try-start flag.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    public interface INativeAccessController :INotifyPropertyChanged
    {
        bool IsNativeAccessSupported { get;}
        bool IsNativeAccessEnabled { get; }
        Task<bool> SetNativeAccessEnabled(bool enabled, bool tryStartIfNotRunning = false);
    }
}
