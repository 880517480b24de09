using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// The QuadaDor product token API, called through Refit (Refit/Implementation/Generated.cs).
    /// Its routes are not in the first commit: they take the form of IQuadaDorApi's (the api version
    /// header, the product's resources under /api/products/{product}, the user's bearer token).
    /// </summary>
    [Headers("api-version: 1.0")]
    public interface IQuadaDorProductTokenApi
    {
        [Get("/api/products/{product}/tokens?serialnumber={serialNumber}")]
        [Headers("Authorization: Bearer")]
        Task<IReadOnlyList<ProductToken>> GetProductTokensAsync(string product, string serialNumber, CancellationToken cancellationToken);

        [Get("/api/products/{product}/perpetualtokens?serialnumber={serialNumber}")]
        Task<IReadOnlyList<ProductToken>> GetPerpetualProductTokensAsync(string product, string serialNumber, CancellationToken cancellationToken);

        [Post("/api/products/{product}/tokens/{tokenId}")]
        [Headers("Authorization: Bearer")]
        Task ClaimProductTokenAsync(string product, int tokenId, [Body(true)] Dictionary<string, object> data, CancellationToken cancellationToken);

        [Post("/api/products/{product}/devices")]
        [Headers("Authorization: Bearer")]
        Task AttachDeviceAsync(string product, [Body(true)] QuadaDorProductDeviceAttachBody requestBody, CancellationToken cancellationToken);
    }
}
