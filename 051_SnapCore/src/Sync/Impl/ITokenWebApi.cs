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

    /// <summary>
    /// Types returned by the token api.
    /// </summary>
    public static class TokenApi
    {
        /// <summary>
        /// Strongly-typted access token response from web.
        /// </summary>
        public class AccessToken
        {
            /// <summary>
            /// The constructor and every setter are internal, so code outside this assembly can
            /// read a token but cannot create or alter one. Property names use underscores, such as
            /// Access_Token and Expires_In, to line up with the snake_case fields of an OAuth 2.0
            /// token response, where expires_in is a count of seconds.
            /// </summary>
            internal AccessToken()
            {
            }
            /// <summary>
            /// Gets the access token.
            /// </summary>
            public string Access_Token { get; internal set; }

            /// <summary>
            /// Gets the expires time.
            /// </summary>
            public int Expires_In { get; internal set; }

            /// <summary>
            /// Gets the token_type
            /// </summary>
            public string Token_Type { get; internal set; }

            /// <summary>
            /// Gets the refresh token.
            /// </summary>
            public string Refresh_Token { get; internal set; }

            /// <summary>
            /// Gets the issued timestamp.
            /// </summary>
            public string Issued { get; internal set; }

            /// <summary>
            /// Gets the expirationd date.
            /// </summary>
            public string Expires { get; internal set; }
        }
    }
}
