/*
 * Outgoing HTTP requests that already carry an Authorization header have its parameter replaced by
 * a token fetched from the supplied delegate just before sending, and the header's original scheme
 * is kept. Requests without that header pass through untouched and trigger no token fetch.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Http
{
    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        /// <summary>
        /// Called once for every request that has an Authorization header and receives that
        /// request's cancellation token, so any caching or refreshing of tokens is left to the
        /// delegate.
        /// </summary>
        private readonly Func<CancellationToken, Task<string>> _getToken;

        public AuthenticatedHttpClientHandler(Func<CancellationToken, Task<string>> getToken)
        {
            if (getToken == null) throw new ArgumentNullException("getToken");
            _getToken = getToken;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var header = request.Headers.Authorization;

            if (header != null)
            {
                var token = await _getToken(cancellationToken).ConfigureAwait(false);
                request.Headers.Authorization = new AuthenticationHeaderValue(header.Scheme, token);
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
