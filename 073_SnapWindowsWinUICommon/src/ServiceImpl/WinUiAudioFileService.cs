/*
 * Creates audio files whose bytes come from a caller-supplied async stream provider and decodes
 * them with NAudio's Media Foundation reader. AudioFileBase supplies the bytes through
 * GetBytesAsync. ParseAudioBytesAsync caches duration, format and decoded length from a reader it
 * disposes, while GetWavStreamAsync hands a fresh decoding reader to the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NAudio.Wave;
using Snap.Core.Services;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAudioFileService : IAudioFileService
    {
        public IAudioFile CreateAudioFile(Func<Task<Stream>> getStreamProviderAsync)
        {
            // A null provider is rejected here rather than when the bytes are first read.
            if (getStreamProviderAsync == null)
                throw new ArgumentNullException(nameof(getStreamProviderAsync));

            return new WinUiAudioFile(getStreamProviderAsync);
        }

        private class WinUiAudioFile : AudioFileBase
        {
            public WinUiAudioFile(Func<Task<Stream>> getStreamProviderAsync) : base(getStreamProviderAsync)
            {
            }

            protected override async Task ParseAudioBytesAsync()
            {
                var bytes = await GetBytesAsync();
                // Wraps the byte array read-only without copying it.
                var sourceStream = new MemoryStream(bytes, 0, bytes.Length, false, true);
                using var reader = new StreamMediaFoundationReader(sourceStream);
                CacheInfo(reader);
            }

            private void CacheInfo(MediaFoundationReader reader)
            {
                _duration = reader.TotalTime;

                var format = reader.WaveFormat;
                _audioFormatInfo = new AudioFormatInfo(format.SampleRate, format.BitsPerSample, format.Channels);
                // This is the byte length of the decoded output, not the size of the source bytes.
                _wavByteCount = reader.Length;
            }

            public override async Task<Stream> GetWavStreamAsync()
            {
                var bytes = await GetBytesAsync();
                var sourceStream = new MemoryStream(bytes, 0, bytes.Length, false, true);
                // The reader is returned undisposed; the caller owns it and the buffer it wraps.
                var targetStream = new StreamMediaFoundationReader(sourceStream);
                return targetStream;
            }
        }
    }
}
