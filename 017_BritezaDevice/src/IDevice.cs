/*
 * One-method contract that returns a DeviceInfo describing the device.
 */
namespace Briteza.Device
{
    public interface IDevice
    {
        DeviceInfo GetInfo();
    }
}
