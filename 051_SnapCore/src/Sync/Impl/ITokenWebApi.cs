using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Refit;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Defines the api to retrieve an access token (for syncing/ general use).
    /// </summary>
    public interface ITokenWebApi
    {
        /// <summary>
        /// Gets the access token
        /// </summary>
        /// <param name="formData">request data</param>
        /// <param name="ct">cancellation token</param>
        /// <returns>sync access token</returns>
        [Post("/token")] Task<TokenApi.AccessToken> GetToken([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> formData, CancellationToken ct = default(CancellationToken));
    }

}
