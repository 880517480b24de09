using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Snap.Core.Services;

namespace Snap.Core.Http
{
    /// <summary>
    /// Writing downloaded response bodies to streams, and fetching images by URL.
    /// </summary>
    public static class HttpUtilities
    {
        private const int DefaultBufferSize = 81920;

        /// <summary>
        /// Progress is reported at most this often, scaled by the callback's ProgressFrequencyRatio.
        /// </summary>
        private const int ProgressIntervalMs = 100;

        private static readonly HttpClient ImageClient = new HttpClient();

        /// <summary>
        /// Copies the body of a successful response into <paramref name="destination"/>; a failed
        /// status throws <see cref="HttpRequestException"/>. A <paramref name="bufferSize"/> of 0
        /// uses the default. The response is disposed.
        /// </summary>
        public static async Task HandleDownloadResponse(HttpResponseMessage response, Stream destination, int bufferSize, CancellationToken ct = default)
        {
            using (response)
            {
                response.EnsureSuccessStatusCode();
                using (var body = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
                {
                    await body.CopyToAsync(destination, bufferSize > 0 ? bufferSize : DefaultBufferSize, ct).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Copies the body of a successful response into the stream the provider opens (and closes
        /// it), reporting bytes received against the Content-Length (-1 when unknown). The outcome,
        /// including any failure, goes to <paramref name="progressCallback"/>'s OnOperationCompleted;
        /// nothing is thrown. The response is disposed.
        /// </summary>
        public static async Task HandleDownloadResponse(HttpResponseMessage response, Func<Stream> writeStreamProvider, CancellationToken ct = default, IOperationProgressCallback progressCallback = null)
        {
            try
            {
                using (response)
                {
                    response.EnsureSuccessStatusCode();
                    var total = response.Content.Headers.ContentLength ?? -1;
                    var interval = progressCallback == null ? 0 : (long)(ProgressIntervalMs * Math.Max(0f, progressCallback.ProgressFrequencyRatio));
                    var sinceLastReport = Stopwatch.StartNew();
                    long received = 0;

                    using (var body = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
                    using (var destination = writeStreamProvider())
                    {
                        var buffer = new byte[DefaultBufferSize];
                        int read;
                        while ((read = await body.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                        {
                            await destination.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                            received += read;
                            if (progressCallback != null && sinceLastReport.ElapsedMilliseconds >= interval)
                            {
                                progressCallback.OnProgressChanged(received, total);
                                sinceLastReport.Restart();
                            }
                        }
                    }

                    progressCallback?.OnProgressChanged(received, total);
                }

                progressCallback?.OnOperationCompleted(false, null);
            }
            catch (Exception ex)
            {
                progressCallback?.OnOperationCompleted(ct.IsCancellationRequested, ex);
            }
        }

        /// <summary>
        /// The image at the URL, decoded; null when the request fails or the data is not an image
        /// Skia can decode. Cancellation is thrown.
        /// </summary>
        public static async Task<SKImage> GetImageFromUrlAsync(string url, CancellationToken ct = default)
        {
            byte[] data;
            try
            {
                using (var response = await ImageClient.GetAsync(url, ct).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    data = await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }

            return data.Length == 0 ? null : SKImage.FromEncodedData(data);
        }
    }
}
