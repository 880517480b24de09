using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// The QuadaDor product token API, called through Refit (Refit/Implementation/Generated.cs).
    /// Its routes are not in the sources, so the methods carry no HTTP attributes.
    /// </summary>
    public interface IQuadaDorProductTokenApi
    {
        Task<IReadOnlyList<ProductToken>> GetProductTokensAsync(string product, string serialNumber, CancellationToken cancellationToken);

        Task<IReadOnlyList<ProductToken>> GetPerpetualProductTokensAsync(string product, string serialNumber, CancellationToken cancellationToken);

        Task ClaimProductTokenAsync(string product, int tokenId, Dictionary<string, object> data, CancellationToken cancellationToken);

        Task AttachDeviceAsync(string product, QuadaDorProductDeviceAttachBody requestBody, CancellationToken cancellationToken);
    }
}
