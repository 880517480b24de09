/*
 * Names the battery's charge state; zero, the default value, is Unknown.
 */
namespace Briteza.Device.Battery
{
    public enum BatteryStatus
    {
        Unknown = 0,
        NoBattery = 1,
        Idle = 2,
        Charging = 3,
        Discharging = 4
    }
}
