using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Services;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// The server that keeps product tokens: the licences of a product for a device (serial number).
    /// </summary>
    public interface IProductTokenServer
    {
        Task<IReadOnlyList<ProductToken>> GetProductTokensAsync(string product, string serialNumber,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<IReadOnlyList<ProductToken>> GetPerpetualProductTokensAsync(string product, string serialNumber,
            CancellationToken cancellationToken = default(CancellationToken));

        Task ClaimProductTokenAsync(string product, int tokenId, string serialNumber,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Tells the server which device and accessories the product is used on.
        /// </summary>
        Task AttachDeviceAsync(string product, string serialNumber, string legacySerialNumber, string deviceType,
            string deviceName, IEnumerable<HardwareAccessoryInfo> accessories,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
