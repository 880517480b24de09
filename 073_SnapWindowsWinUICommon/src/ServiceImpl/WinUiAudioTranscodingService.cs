/*
 * Converts audio between formats. One method decodes an in-memory buffer with NAudio's Media
 * Foundation reader and returns the bytes read from it. The other re-encodes an audio file's
 * stream to M4A with the Windows Runtime media transcoder. The M4A path reports progress and a
 * single completion through the caller's callback instead of returning data or throwing. Both
 * paths end in StreamToByteArray, which copies a stream out from its start.
 */
using NAudio.Wave;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Media.MediaProperties;
using Windows.Media.Transcoding;
using Windows.Storage.Streams;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAudioTranscodingService : IAudioTranscodingService
    {
        /// <summary>
        /// The buffer is wrapped read-only without copying. Reading the reader from position zero
        /// yields its decoded output, which StreamToByteArray collects.
        /// </summary>
        public byte[] TranscodeIntoWavByte(byte[] bytes)
        {
            var inputStream = new MemoryStream(bytes, 0, bytes.Length, false, true);
            using var reader = new StreamMediaFoundationReader(inputStream);
            return StreamToByteArray(reader);
        }

        public Task TranscodeIntoM4aAsync(IAudioFile audioFile, IOperationProgressCallback<byte[]> progressCallback, CancellationToken ct)
        {
            return LocalTask();

            async Task LocalTask()
            {
                // GetStreamProviderAsync returns a delegate that is invoked to open the stream.
                // The nested using blocks keep the input and output streams alive until the
                // encoded bytes have been copied out.
                using (var stream = await audioFile.GetStreamProviderAsync()())
                {
                    using (var inputStream = WindowsRuntimeStreamExtensions.AsRandomAccessStream(stream))
                    {
                        using (var outputStream = new InMemoryRandomAccessStream())
                        {
                            MediaEncodingProfile mediaEncodingProfile =
                                MediaEncodingProfile.CreateM4a(AudioEncodingQuality.Medium);
                            MediaTranscoder mediaTranscoder = new MediaTranscoder();
                            PrepareTranscodeResult prepareTranscodeResult =
                                await mediaTranscoder.PrepareStreamTranscodeAsync(inputStream, outputStream,
                                    mediaEncodingProfile);
                            // Failure to prepare is reported through the callback with an
                            // exception rather than thrown.
                            if (prepareTranscodeResult.CanTranscode == false)
                            {
                                progressCallback.OnOperationCompleted(false,
                                    new InvalidOperationException("Cannot perform the specified transcoding"), null);
                                return;
                            }

                            // Cancellation before the transcode starts is reported with true as
                            // the first argument and no data, the same as a later cancellation.
                            if (ct.IsCancellationRequested)
                            {
                                progressCallback.OnOperationCompleted(true, null, null);
                                return;
                            }

                            var asyncAction = prepareTranscodeResult.TranscodeAsync();
                            try
                            {
                                // AsTask links ct to the operation and forwards progress to the
                                // adapter. Any exception is swallowed so that the final status
                                // decides which completion is reported.
                                await asyncAction
                                    .AsTask(ct, new ProgressAdapter<byte[]>(progressCallback));
                            }
                            catch (Exception)
                            {
                                // The outcome is read from the operation's status and the token below.
                            }

                            // Cancellation is checked first, so a token cancelled as the operation
                            // finishes is reported as cancelled and returns no bytes. Only a
                            // Completed status returns the encoded output; any other status passes
                            // the operation's ErrorCode.
                            if (asyncAction.Status == global::Windows.Foundation.AsyncStatus.Canceled || ct.IsCancellationRequested)
                            {
                                progressCallback.OnOperationCompleted(true, null, null);
                            }
                            else if (asyncAction.Status == global::Windows.Foundation.AsyncStatus.Completed)
                            {
                                progressCallback.OnOperationCompleted(false, null, ToByteArray(outputStream));
                            }
                            else
                            {
                                progressCallback.OnOperationCompleted(false, asyncAction.ErrorCode, null);
                            }
                        }
                    }
                }
            }
        }

        private class ProgressAdapter<T> : IProgress<double>
        {
            private readonly IOperationProgressCallback<T> _progressCallback;

            public ProgressAdapter(IOperationProgressCallback<T> callback)
            {
                _progressCallback = callback;
            }

            public void Report(double value)
            {
                // The value is treated as a percentage and truncated, so 42.9 is reported as 42 of
                // 100.
                _progressCallback?.OnProgressChanged((int)value, 100);
            }
        }

        private static byte[] StreamToByteArray(Stream stream)
        {
            // Must reset position into the stream, all calls will occur when the stream has been completely written to.
            // Thanks to http://stackoverflow.com/questions/1080442/how-to-convert-an-stream-into-a-byte-in-c for this simple way to convert a stream to a byte array
            stream.Position = 0;
            using (var memStream = new MemoryStream())
            {
                stream.CopyTo(memStream);
                return memStream.ToArray();
            }
        }

        private static byte[] ToByteArray(IRandomAccessStream randomAccessStream)
        {
            // Wraps the Windows Runtime stream as a .NET Stream so the shared copy routine can
            // read the encoded output.
            using (var stream = randomAccessStream.AsStream())
            {
                return StreamToByteArray(stream);
            }
        }
    }
}
