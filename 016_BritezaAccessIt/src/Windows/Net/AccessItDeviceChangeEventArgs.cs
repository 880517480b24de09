/*
 * Event data naming one device and whether it was added, removed or changed state; only this
 * assembly can construct it, and its properties are set only there.
 */
namespace Briteza.AccessIt.Windows.Net
{
    public enum DeviceChangeType
    {
        Add,
        Remove,
        StateChange
    }

    public class AccessItDeviceChangeEventArgs : System.EventArgs
    {
        internal AccessItDeviceChangeEventArgs(IAccessItDevice changedDevice, DeviceChangeType changeType)
        {
            Device = changedDevice;
            ChangeType = changeType;
        }

        public IAccessItDevice Device { get; private set; }
        public DeviceChangeType ChangeType { get; private set; }
    }
}
