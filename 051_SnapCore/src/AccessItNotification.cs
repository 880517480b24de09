namespace Snap.Core
{
    /// <summary>
    /// Notices the AccessIt service gives the user.
    /// </summary>
    public enum AccessItNotification
    {
        DeviceConnected,
        DeviceDisconnected,
        BluetoothNotAvailable,
        FailedNotSend
    }
}
