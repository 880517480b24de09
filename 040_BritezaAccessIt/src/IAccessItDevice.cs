/*
 * Declares the device contract for connecting, reading the serial number and firmware version,
 * sending events and reporting host keyboard LED changes. It also adds helpers that build events
 * before sending them. The keyboard helpers join a preset Press, Release or Stroke event to the
 * given one with + and always wait for a response. Each helper called on a null device returns
 * null, except DoubleClick, which returns false.
 */
using System;
using System.Threading.Tasks;
namespace Briteza.AccessIt
{
    public enum EventFailedReason
    {
        PermissionDenied,
        ProtocolError,
        UnableToConnect,
        FailedWithUnknownReason,
        FailedToConnectToCharacteristic,
        EncodingRequestFailed,
        WriteRequestFailed
    }

    public static class IAccessItDeviceKeyboardEventExtensions
    {
        public static Task<bool> Press(this IAccessItDevice device, KeyboardEvent kevent)
        {
            return device?.SendEventAsync(KeyboardEvent.Press + kevent, true);
        }
        public static Task<bool> Release(this IAccessItDevice device, KeyboardEvent kevent)
        {
            return device?.SendEventAsync(KeyboardEvent.Release + kevent, true);
        }
        public static Task<bool> Stroke(this IAccessItDevice device, KeyboardEvent kevent)
        {
            return device?.SendEventAsync(KeyboardEvent.Stroke + kevent, true);
        }
    }

    public static class IAccessItDeviceMouseEventExtensions
    {
        public static Task<bool> Move(this IAccessItDevice device, int x, int y, bool waitForResponse)
        {
            // The ints are cast to short, so values outside its range wrap around; for example,
            // 40000 becomes -25536.
            return device?.SendEventAsync(MouseEvent.WithMove((short)x, (short)y), waitForResponse);
        }
        public static Task<bool> MoveContinuosly(this IAccessItDevice device, int x, int y)
        {
            // Continuous moves are sent without waiting for a response.
            return device?.SendEventAsync(MouseEvent.ContinuousMove + MouseEvent.WithMove((short)x, (short)y), false);
        }

        public async static Task<bool> DoubleClick(this IAccessItDevice device)
        {
            if (device == null)
                return false;
            // The second click is sent only after the first succeeds, so an early failure returns
            // false without sending it.
            bool res = await device.SendEventAsync(MouseEvent.LeftClick, true);
            if (!res)
                return false;
            return await device.SendEventAsync(MouseEvent.LeftClick, true);
        }
    }

    public interface IAccessItDevice : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        string Identifier { get; }

        string DisplayName { get; }

        bool IsConnected { get; }

        Task<string> GetSerialNumberAsync();

        Task<string> GetFirmwareVersionAsync();

        Task<bool> ConnectAsync();

        Task<bool> DisconnectAsync();

        Task<bool> SendEventAsync(AccessItEvent aevent, bool waitForResponse);

        event EventHandler<KeyboardLed> HostDeviceKeyboardLedChanged;
    }
}
