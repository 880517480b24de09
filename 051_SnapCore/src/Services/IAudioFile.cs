using System;
using System.IO;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Audio data read from a stream, with its format and duration.
    /// </summary>
    public interface IAudioFile
    {
        Task<AudioDataType> GetAudioDataTypeAsync();

        Task<AudioFormatInfo> GetAudioFormatInfoAsync();

        /// <summary>
        /// The audio as a WAV stream.
        /// </summary>
        Task<Stream> GetWavStreamAsync();

        Task<byte[]> GetBytesAsync();

        Task<long> GetWavByteCountAsync();

        Task<int> GetBytesPerFrameAsync();

        Task<TimeSpan> GetDurationAsync();

        Task<long> GetSizeAsync();

        Func<Task<Stream>> GetStreamProviderAsync();
    }
}
