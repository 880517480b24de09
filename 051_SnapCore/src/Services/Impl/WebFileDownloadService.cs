/*
 * Streams an HTTP GET into a file through the injected file store. It can resume a partial file
 * with a Range request, report progress, and abort a read that stalls. DownloadFile resolves the
 * store, asks GetByteOffset where to resume, checks the response status and length, then copies
 * the body in blocks from that offset. Progress is reported at a spacing set by the callback's
 * frequency ratio. A caller's cancellation returns false with no error; otherwise the result is
 * true only when no exception was recorded, and the finally block reports completion to the
 * callback.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.IO;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Downloads files over HTTP with resume, timeout and progress support.
    /// </summary>
    public class WebFileDownloadService : IWebFileDownloadService
    {
        // Size of the buffer used when reading the response stream.
        private const int DownloadBufferSize = 4096;

        // This is the amount of time before downloads will timeout and abort.
        private const int DefaultTimeoutInMs = 5000;

        private static HttpClient _httpClient;

        /// <summary>
        /// Created lazily on first use and, being static, shared by every instance of the service.
        /// </summary>
        private static HttpClient HttpClient
        {
            get { return _httpClient ?? (_httpClient = new HttpClient()); }
        }

        /// <inheritdoc />
        public async Task<bool> DownloadFile(string url, string destinationFilePath, CancellationToken cancellationToken,
            bool resumeIfFileExists = true, IOperationProgressCallback progressCallback = null, ILogger log = null)
        {
            var exception = default(Exception);

            try
            {
                var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
                // Zero unless resuming is requested and the destination file already exists.
                var byteOffset = GetByteOffset(destinationFilePath, resumeIfFileExists, fileStore);

                var requestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
                // A range from the offset with no end asks for the rest of the file, e.g.
                // bytes=8192-; with offset zero it asks for the whole file.
                requestMessage.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(byteOffset, null);

                // ResponseHeadersRead - to start reading the response stream as soon as the headers are read
                // and send status updates to the user.
                var httpResponse = await HttpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK &&
                    httpResponse.StatusCode != System.Net.HttpStatusCode.PartialContent)
                {
                    throw new InvalidDataException("HTTP request failed: " + httpResponse.ReasonPhrase);
                }

                // A 200 means the server sent the whole file rather than the requested range, so
                // writing restarts at zero; a 206 keeps the offset.
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    byteOffset = 0;

                if (httpResponse.Content?.Headers?.ContentLength == null)
                {
                    // Without a length, neither progress totals nor a resume total can be
                    // computed, so the download is refused when either is wanted. Because resume
                    // defaults to true, the plain copy below runs only when the caller turns
                    // resume off and passes no callback.
                    if (progressCallback != null || resumeIfFileExists)
                    {
                        log?.LogWarning(
                            "Unable to download file with progress reporting or resume functionality: No Content-Length header received.");
                        // Recorded before returning so the finally block passes this failure to
                        // the callback.
                        exception = new InvalidDataException("No Content-Length header received.");
                        return false;
                    }

                    var stream = await httpResponse.Content.ReadAsStreamAsync();

                    fileStore.CopyStreamToFile(() => stream, destinationFilePath, cancellationToken, null);

                    return true;
                }
                else
                {
                    var length = httpResponse.Content.Headers.ContentLength.Value;
                    // For a 206 response, Content-Length counts only the remaining bytes, so the
                    // total is that plus the offset: 5000 remaining after an 8192 offset gives
                    // 13192.
                    var bytesToDownload = length + byteOffset;
                    var stream = await httpResponse.Content.ReadAsStreamAsync();

                    using (stream)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        using (var streamWithOffset = fileStore.OpenWrite(destinationFilePath))
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            // Seeking and then truncating drops every byte past the offset, so the
                            // file grows only from the resume point.
                            streamWithOffset.Seek(byteOffset, SeekOrigin.Begin);
                            streamWithOffset.SetLength(byteOffset);

                            progressCallback?.OnProgressChanged(byteOffset, bytesToDownload);

                            var buffer = new byte[DownloadBufferSize];

                            var dataTransferred = byteOffset;
                            var frequency = 0L;
                            var analyticsSpacing = 0L;
                            if (progressCallback != null && progressCallback.ProgressFrequencyRatio >= 0 &&
                                progressCallback.ProgressFrequencyRatio <= 1)
                            {
                                // Bytes between progress reports: a ratio of 0.1 on 1,000,000
                                // bytes gives 100,000. A ratio outside 0 to 1 leaves this at 0, so
                                // every read triggers a report.
                                frequency =
                                    (long) Math.Floor(progressCallback.ProgressFrequencyRatio * bytesToDownload);
                            }

                            // Continue downloading until the response stream ends
                            while (true)
                            {
                                var readTask = stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                                // Each read races its own five-second delay, so the timeout
                                // applies to a single stalled read, not to the whole download.
                                var task = await Task.WhenAny(readTask, Task.Delay(DefaultTimeoutInMs));
                                if (task != readTask)
                                {
                                    // A stall that coincides with cancellation is reported as a
                                    // cancellation rather than as a timeout.
                                    cancellationToken.ThrowIfCancellationRequested();
                                    throw new TimeoutException(
                                        "The download service timed out. The connection may have been lost.");
                                }

                                var bytesRead = await readTask;

                                if (bytesRead == 0) break; // Download completed.

                                cancellationToken.ThrowIfCancellationRequested();
                                streamWithOffset.Write(buffer, 0, bytesRead);
                                cancellationToken.ThrowIfCancellationRequested();

                                dataTransferred += bytesRead;
                                analyticsSpacing += bytesRead;

                                // The counter resets after each report, so reports come roughly
                                // once per frequency bytes rather than on exact multiples.
                                if (progressCallback != null && analyticsSpacing >= frequency)
                                {
                                    progressCallback.OnProgressChanged(dataTransferred, bytesToDownload);
                                    analyticsSpacing = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Only a cancel on the caller's own token counts as a quiet cancellation returning
                // false; any other OperationCanceledException is recorded as a failure.
                if (cancellationToken.IsCancellationRequested)
                {
                    log?.LogInformation("File download was cancelled");
                    // The exception stays null here, so the finally block reports a cancel with no
                    // error.
                    return false;
                }
                else
                {
                    exception = ex;
                    log?.LogError(ex, "OperationCanceledException came from somewhere unknown");
                }
            }
            catch (TimeoutException ex)
            {
                exception = ex;
                log?.LogWarning(ex, "Download read stream timed out. Probably lost connection.");
            }
            catch (Exception ex)
            {
                exception = ex;
                log?.LogError(ex, "Unexpected error occurred during file download");
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so the callback
                // gets one completion call.
                progressCallback?.OnOperationCompleted(cancellationToken.IsCancellationRequested, exception);
            }

            return exception == null;
        }

        /// <summary>
        /// Rounds the existing file size down to a multiple of the buffer size. A 10000-byte
        /// partial file gives 2 × 4096 = 8192, and the bytes above that are fetched again.
        /// </summary>
        private static long GetByteOffset(string filePath, bool resumeIfFileExists, IFileStore fileStore)
        {
            var byteOffset = 0L;
            if (resumeIfFileExists && fileStore.Exists(filePath))
            {
                using (var fileStream = fileStore.OpenRead(filePath))
                    byteOffset = fileStream.Length / DownloadBufferSize * DownloadBufferSize;
            }

            return byteOffset;
        }
    }
}
