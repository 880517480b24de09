namespace Briteza.AccessIt.Keyboards.Utility;

/// <summary>
/// Keeps Num Lock on at the host so the keypad digits the device types arrive as digits. It judges
/// the current state only from LED reports sent by the device.
/// </summary>
public class NumLockEnforcer
{
    private IAccessItDevice _DeviceToEnforce;
    private KeyboardLed? _Led;

    private NumLockEnforcer()
    {
    }

    private NumLockEnforcer(IAccessItDevice device)
    {
        if(device == null) {
            throw new ArgumentNullException("device");
        }

        _DeviceToEnforce = device;
        // The device keeps this instance alive through this subscription, and nothing here removes
        // it.
        device.HostDeviceKeyboardLedChanged += Device_HostDeviceKeyboardLedChanged;
    }

    public static NumLockEnforcer Factory(IAccessItDevice device)
    {
        return new NumLockEnforcer(device);
    }

    private void Device_HostDeviceKeyboardLedChanged(
        object? sender, KeyboardLed e)
    {
        // Only the most recent LED state is kept. It is null until the first report arrives, and
        // again from a stroke sent by Enforce until the next report.
        _Led = e;
    }

    public bool Enforce()
    {
        if(!_DeviceToEnforce.IsConnected) {
            // A disconnected device counts as success, so callers are not failed for it.
            return true;
        }

        if(_Led is not KeyboardLed led || led.HasFlag(KeyboardLed.NumLock)) {
            return true;
        }

        // Blocks until the send completes and returns its result. A Num Lock stroke toggles the
        // state, so this depends on _Led being current.
        _Led = null;
        return _DeviceToEnforce
            .SendEventAsync(KeyboardEvent.NumLock +
                KeyboardEvent.Stroke, true).Result;
    }
}
