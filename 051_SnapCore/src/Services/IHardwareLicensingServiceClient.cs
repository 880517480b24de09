using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Asks the device's licensing service which options the hardware is licensed for.
    /// </summary>
    public interface IHardwareLicensingServiceClient
    {
        Task<bool> IsServiceInstalledAsync();

        /// <summary>
        /// The licensed options; none when the service cannot be reached.
        /// </summary>
        Task<SnapHardwareLicensedOptions> GetLicensedOptionsAsync();
    }
}
