/*
 * Client for a remote sync API that forwards each ISyncServer call to one of two Refit proxies
 * built over HttpClient. AddUserDocumentAsync, PullChanges and PushChanges go through
 * _quadaDorSyncUploadApi, whose client has no timeout in the base URL constructor, and all other
 * calls go through _quadaDorSyncApi. The proxies are built once from a base URL and token
 * function, or rebuilt from an IHttpClientProvider each time its ActiveClient property changes.
 * Upload streams are wrapped in a ProgressStream whose token is linked with the caller's token,
 * and token downloads are buffered fully in memory before being returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Refit;
using Snap.Core.Http;
using Snap.Core.WeakSubscription;

namespace Snap.Core.Sync.Impl
{
    public class QuadaDorSyncServer : ISyncServer, IDisposable
    {
        #region Writeable State

        /// <summary>
        /// Set only by the provider constructor and read by OnHttpClientChanged; it stays null when
        /// the base URL constructor is used.
        /// </summary>
        private readonly IHttpClientProvider _httpClientProvider;

        /// <summary>
        /// Subscription to the provider's ActiveClient changes; null with the base URL constructor
        /// and after Dispose.
        /// </summary>
        private IDisposable _httpClientSubscription;

        /// <summary>
        /// Both proxies are replaced whole by OnHttpClientChanged, so each call uses whichever
        /// proxy is current when it starts.
        /// </summary>
        private IQuadaDorSyncApi _quadaDorSyncApi;
        private IQuadaDorSyncUploadApi _quadaDorSyncUploadApi;

        #endregion

        #region Public Interface

        /// <summary>
        /// Constructs a <see cref="QuadaDorSyncServer" /> with a base URL and a token retrieval function.
        /// </summary>
        /// <param name="baseUrl">The base URL for the QuadaDor API (e.g. https://sync.example).</param>
        /// <param name="getToken">A function to retrieve an authentication token for the current user.</param>
        public QuadaDorSyncServer(string baseUrl, Func<CancellationToken, Task<string>> getToken)
        {
            var refitSettings = new RefitSettings(new NewtonsoftJsonContentSerializer());

            var httpClient = new HttpClient(new AuthenticatedHttpClientHandler(getToken))
            {
                BaseAddress = new Uri(baseUrl)
            };
            // Accept is cleared first so JSON is the only media type the requests advertise.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.DefaultRequestHeaders.Add("User-Agent", "com.zalreria.snap");
            // 15*1000 ms is 15 seconds; HttpClient cancels any request through _quadaDorSyncApi
            // that runs longer.
            httpClient.Timeout = TimeSpan.FromMilliseconds(15*1000);
            _quadaDorSyncApi = RestService.For<IQuadaDorSyncApi>(httpClient, refitSettings);

            // A second client is needed because HttpClient's timeout is set per client, and
            // document and change set transfers may outlast 15 seconds.
            var httpClientWithoutTimeout = new HttpClient(new AuthenticatedHttpClientHandler(getToken))
            {
                BaseAddress = new Uri(baseUrl)
            };
            httpClientWithoutTimeout.DefaultRequestHeaders.Accept.Clear();
            httpClientWithoutTimeout.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClientWithoutTimeout.DefaultRequestHeaders.Add("User-Agent", "com.zalreria.snap");
            // With an infinite timeout, these transfers stop early only through the tokens passed
            // to each call.
            httpClientWithoutTimeout.Timeout = Timeout.InfiniteTimeSpan;
            _quadaDorSyncUploadApi = RestService.For<IQuadaDorSyncUploadApi>(httpClientWithoutTimeout, refitSettings);
        }

        /// <summary>
        /// Constructs a <see cref="QuadaDorSyncServer" /> with an <see cref="IHttpClientProvider"/>.
        /// Use this constructor when the bearer token will need to change at times.
        /// </summary>
        public QuadaDorSyncServer(IHttpClientProvider httpClientProvider)
        {
            _httpClientProvider = httpClientProvider;
            // The handler rebuilds both proxies whenever the provider's ActiveClient property
            // changes.
            _httpClientSubscription = _httpClientProvider.SafeWeakSubscribe<HttpClient>(nameof(IHttpClientProvider.ActiveClient), OnHttpClientChanged);
            // Called once directly so both proxies exist before any change event; the handler
            // ignores its arguments, so nulls are fine.
            OnHttpClientChanged(null, null);
        }

        public void Dispose()
        {
            // Ends only the provider subscription; the null check and reset let Dispose run more
            // than once.
            _httpClientSubscription?.Dispose();
            _httpClientSubscription = null;
        }

        public async Task AddUserDocumentAsync(string userId, string documentType, Func<Stream> documentStreamProvider, CancellationToken cancellationToken = default)
        {
            // The stream provider is invoked per call, and the using blocks dispose the linked
            // source, progress stream and document stream in reverse order once the upload
            // finishes or fails.
            using (var documentStream = documentStreamProvider.Invoke())
            using (var progressStream = new ProgressStream(documentStream, out var progressToken))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(progressToken, cancellationToken))
            {
                // The linked token cancels the upload when either the ProgressStream token or the
                // caller's token is cancelled; the body goes as the multipart part named
                // documentBytes.
                await _quadaDorSyncUploadApi.AddUserDocumentAsync(documentType, new StreamPart(progressStream, "documentBytes"), linkedCts.Token);
            }
        }
        
        public Task DeleteUserDocumentAsync(string documentId, CancellationToken ct = default)
        {
            return _quadaDorSyncApi.DeleteUserDocumentAsync(documentId, ct);
        }

        public Task<string> GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default)
        {
            return _quadaDorSyncApi.GetChangeSetMetadataAsync(targetDocumentId, fromSyncValue, toSyncValue, cancellationToken);
        }

        public async Task<byte[]> GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken ct = default)
        {
            using (var stream = new MemoryStream())
            {
                // The whole response body is copied into memory and ToArray returns a copy of it.
                await HttpUtilities.HandleDownloadResponse(
                    await _quadaDorSyncApi.GetChangeSetTokensAsync(targetDocumentId, fromSyncValue, toSyncValue, ct), stream, 0, ct);
                return stream.ToArray();
            }
        }

        public Task<string> GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default)
        {
            return _quadaDorSyncApi.GetDocumentCurrentMetadataAsync(documentId, expectedSyncValue, cancellationToken);
        }
        
        public async Task<string> GetDocumentCurrentSyncValueAsync(string documentId, CancellationToken cancellationToken = default)
        {
            var syncValue = await _quadaDorSyncApi.GetDocumentCurrentSyncValueAsync(documentId, cancellationToken);
            // An empty sync value becomes null so callers only need to test for null.
            return string.IsNullOrEmpty(syncValue) ? null : syncValue;
        }

        public async Task<byte[]> GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, CancellationToken ct = default)
        {
            using (var stream = new MemoryStream())
            {
                await HttpUtilities.HandleDownloadResponse(
                    await _quadaDorSyncApi.GetDocumentCurrentTokensAsync(documentId, expectedSyncValue, ct), stream, 0, ct);
                return stream.ToArray();
            }
        }

        public Task<IReadOnlyList<Tuple<string, string>>> GetDocumentSyncHistoryAsync(string documentId, CancellationToken cancellationToken = default)
        {
            return _quadaDorSyncApi.GetDocumentSyncHistoryAsync(documentId, cancellationToken);
        }

        public async Task PullChanges(string documentId, string expectedSyncValue, byte[] tokenBytes, string fromSyncValue, Func<Stream> destinationStreamProvider, CancellationToken ct = default)
        {
            // The token bytes go as the multipart part named tokenBytes, and the response body is
            // streamed into the caller's stream, which is disposed afterwards.
            using (var uploadTokenStream = new MemoryStream(tokenBytes))
            using (var downloadStream = destinationStreamProvider.Invoke())
            {
                // Uses the upload proxy, so with the base URL constructor this request has no
                // client timeout.
                await HttpUtilities.HandleDownloadResponse(
                    await _quadaDorSyncUploadApi.PullChanges(documentId, expectedSyncValue, new StreamPart(uploadTokenStream, "tokenBytes"), fromSyncValue, ct),
                    downloadStream, 0, ct);
            }
        }

        public async Task PushChanges(string documentId, string expectedSyncValue, Func<Stream> changeSetStreamProvider, CancellationToken ct = default)
        {
            // Same stream, progress and cancellation handling as AddUserDocumentAsync, with the
            // change set sent as the part named changeSetBytes.
            using (var changeSetStream = changeSetStreamProvider.Invoke())
            using (var progressStream = new ProgressStream(changeSetStream, out var progressToken))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(progressToken, ct))
            {
                await _quadaDorSyncUploadApi.PushChanges(documentId, expectedSyncValue, new StreamPart(progressStream, "changeSetBytes"), linkedCts.Token);
            }
        }
        
        public async Task<bool> CanSyncDocument(string schemaVersion, CancellationToken ct = default)
        {
            return await _quadaDorSyncApi.CanSyncDocument(schemaVersion, ct);
        }
        #endregion

        /// <summary>
        /// Rebuilds both proxies from the provider's current clients; sender and event arguments
        /// are not used.
        /// </summary>
        private void OnHttpClientChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var refitSettings = new RefitSettings(new NewtonsoftJsonContentSerializer());
            
            // Timeout, headers and authentication here come from the provider's clients, not from
            // settings in this class.
            _quadaDorSyncApi = RestService.For<IQuadaDorSyncApi>(_httpClientProvider.ActiveClient, refitSettings);
            _quadaDorSyncUploadApi = RestService.For<IQuadaDorSyncUploadApi>(_httpClientProvider.ActiveUploadClient, refitSettings);
        }
    }
}
