/*
 * Extends the hardware accessory provider contract with a firmware version string.
 */
namespace Snap.Core.Services
{
    public interface IMidasHardwareAccessory : IHardwareAccessoryProvider
    {
        string FirmwareVersion { get; }
    }
}
