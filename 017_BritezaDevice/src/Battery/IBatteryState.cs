/*
 * Read-only battery snapshot: charge percentage, status, and nullable remaining minutes.
 */
namespace Briteza.Device.Battery
{
    public interface IBatteryState
    {
        float BatteryPercentage { get; }
        int? BatteryRemainingMinutes { get; }
        BatteryStatus Status { get; }
    }
}
