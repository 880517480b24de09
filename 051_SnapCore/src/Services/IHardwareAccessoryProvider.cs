namespace Snap.Core.Services
{
    /// <summary>
    /// A hardware accessory that tells who it is (null while none is connected).
    /// </summary>
    public interface IHardwareAccessoryProvider
    {
        HardwareAccessoryInfo HardwareAccessoryInfo { get; }
    }
}
