using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Converts recorded audio between formats.
    /// </summary>
    public interface IAudioTranscodingService
    {
        byte[] TranscodeIntoWavByte(byte[] bytes);

        /// <summary>
        /// Encodes the audio as M4A; the bytes are handed to the callback when done.
        /// </summary>
        Task TranscodeIntoM4aAsync(IAudioFile audioFile, IOperationProgressCallback<byte[]> progressCallback, CancellationToken ct);
    }
}
