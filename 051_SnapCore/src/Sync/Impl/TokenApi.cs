using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Models the TokenApi interface.
    /// </summary>
    public class TokenApi
    {
        /// <summary>
        /// Model data representing an Azure Active Directory access token.
        /// </summary>
        public class AccessToken
        {
            /// <summary>
            /// Gets or sets the access_token.
            /// </summary>
            [JsonProperty( PropertyName = "access_token" )]
            public string TokenString { get; set; }

            /// <summary>
            /// Gets or sets the token_type.
            /// </summary>
            [JsonProperty( PropertyName = "token_type" )]
            public string TokenType { get; set; }

            /// <summary>
            /// Gets or sets the expires_in.
            /// </summary>
            [JsonProperty( PropertyName = "expires_in" )]
            public long ExpiresIn { get; set; }

            /// <summary>
            /// Gets or sets the .issued details.
            /// </summary>
            [JsonProperty( PropertyName = ".issued" )]
            public DateTime Issued { get; set; }

            /// <summary>
            /// Gets or sets the .expires details.
            /// </summary>
            [JsonProperty( PropertyName = ".expires" )]
            public DateTime Expires { get; set; }
        }

        /// <summary>
        /// Get the access token string for the specified user credentials.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static async Task<string> GetAccessTokenString( string url, string username, string password )
        {
            var accessToken = await GetAccessToken( url, username, password );
            // Only the token string is kept; its type and expiry details are discarded.
            return accessToken.TokenString;
        }

        /// <summary>
        /// Authenticates against a particular Polaris tenant and gets back an <see cref="AccessToken"/>
        /// of data about the logged on session.
        /// </summary>
        /// <param name="url">The tenant specific token URL.</param>
        /// <param name="username">The local tenant username, this is typically an email address.</param>
        /// <param name="password">The password for the user in the specified tenant.</param>
        /// <param name="ct">A cancellation token. (Optional)</param>
        public static Task<AccessToken> GetAccessToken( string url, string username, string password, CancellationToken ct = default(CancellationToken) )
        {
            // These are the fields of the OAuth 2.0 resource owner password grant. The password is
            // sent to the token endpoint as given.
            var properties = new Dictionary<string, object>
            {
                { "username", username },
                { "password", password },
                { "grant_type", "password" }
            };

            // The Newtonsoft serializer is what honours the JsonProperty names on AccessToken,
            // such as "access_token" and ".expires".
            var settings = new RefitSettings( new NewtonsoftJsonContentSerializer() );

            // A new client is built for each call, with the tenant token URL as its base address.
            var tokenWebApi = RestService.For<ITokenWebApi>(url, settings);
            // The Refit task is returned without awaiting, so request and deserialization errors
            // only surface when the caller awaits it.
            return tokenWebApi.GetToken( properties, ct ); 
        }
    }
}
