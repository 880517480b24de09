/*
 * Base for audio file wrappers that read data through a stream-opening delegate, opening a fresh
 * stream for each read and disposing it afterwards. The format is detected from the first 32 bytes
 * by comparing fixed byte signatures, and the detected format and the raw bytes are cached after
 * the first read. Format info, duration, WAV byte count and bytes per frame come from the abstract
 * ParseAudioBytesAsync, which the getters run whenever _duration is still negative; they then
 * return whatever the fields hold.
 */
using Snap.Core.Services;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Snap.Core.Utilities
{
    public abstract class AudioFileBase : IAudioFile
    {
        public const int MinBytes = 32; // based on file extension constants we should never need more than this amount

        protected readonly Func<Task<Stream>> _getStreamProviderAsync;
        protected AudioDataType? _audioDataType;
        protected AudioFormatInfo _audioFormatInfo;
        protected byte[] _bytes;
        /// <summary>
        /// A negative duration marks metadata as not yet parsed, and the getters use it as their
        /// trigger for ParseAudioBytesAsync.
        /// </summary>
        protected TimeSpan _duration = TimeSpan.FromSeconds(-1);
        /// <summary>
        /// -1 means not yet known; GetWavByteCountAsync returns the field directly once it is zero
        /// or more.
        /// </summary>
        protected long _wavByteCount = -1;

        public AudioFileBase(Func<Task<Stream>> getStreamProviderAsync)
        {
            _getStreamProviderAsync = getStreamProviderAsync;
        }

        public async Task<AudioDataType> GetAudioDataTypeAsync()
        {
            // Cached after the first call, so the stream is opened only once for detection.
            if (_audioDataType != null) return _audioDataType.Value;

            int offset = 0;
            int count = AudioFileBase.MinBytes;
            byte[] bytes = new byte[count];

            using (Stream stream = await _getStreamProviderAsync())
            {
                // Read may return fewer bytes than requested, so this loops until 32 bytes are
                // filled or the stream ends. On a short stream the rest stay zero, and the array
                // is always 32 long, so GetAudioDataType's length check passes.
                while (offset < count)
                {
                    int numRead = stream.Read(bytes, offset, count - offset);
                    if (numRead == 0) break;
                    offset += numRead;
                }
            }

            // Call to non-async helper method here
            _audioDataType = GetAudioDataType(bytes);

            return _audioDataType.Value;
        }

        public async Task<AudioFormatInfo> GetAudioFormatInfoAsync()
        {
            // Make sure metadata has been parsed
            if (_duration.TotalMilliseconds < 0) await ParseAudioBytesAsync();

            return _audioFormatInfo;
        }
        
        public abstract Task<Stream> GetWavStreamAsync();

        public async Task<byte[]> GetBytesAsync()
        {
            // The whole stream is copied into memory once, and the same array is returned on later
            // calls.
            if (_bytes != null) return _bytes;

            using (Stream reader = await _getStreamProviderAsync())
            using (MemoryStream stream = new MemoryStream())
            {
                reader.CopyTo(stream);
                _bytes = stream.ToArray();
            }

            return _bytes;
        }
        
        public async Task<long> GetWavByteCountAsync()
        {
            if (_wavByteCount >= 0) return _wavByteCount;

            // Make sure metadata has been parsed
            if (_duration.TotalMilliseconds < 0) await ParseAudioBytesAsync();

            return _wavByteCount;
        }

        public async Task<int> GetBytesPerFrameAsync()
        {
            // Make sure metadata has been parsed
            if (_duration.TotalMilliseconds < 0) await ParseAudioBytesAsync();

            // Example: 16 bits per sample and 2 channels give 16 * 2 / 8 = 4 bytes per frame;
            // integer division truncates.
            return (_audioFormatInfo.BitsPerSample * _audioFormatInfo.Channels) / 8;
        }
        public async Task<TimeSpan> GetDurationAsync()
        {
            // Make sure metadata has been parsed
            if (_duration.TotalMilliseconds < 0) await ParseAudioBytesAsync();
            return _duration;
        }

        public async Task<long> GetSizeAsync()
        {
            // Not cached: each call opens a new stream and reports its Length.
            using (var stream = await this._getStreamProviderAsync())
            {
                return stream.Length;
            }
        }

        protected abstract Task ParseAudioBytesAsync();

        public Func<Task<Stream>> GetStreamProviderAsync()
        {
            return _getStreamProviderAsync;
        }

        private static readonly byte[] FORM = new byte[] { 0x46, 0x4F, 0x52, 0x4D };
        private static readonly byte[] AAC = new byte[] { 255, 241 };
        private static readonly byte[] AAC_2 = new byte[] { 255, 249 };
        private static readonly byte[] AIF = new byte[] { 0x41, 0x49, 0x46, 0x46 };
        private static readonly byte[] M4A = new byte[] { 0x66, 0x74, 0x79, 0x70, 0x4D, 0x34, 0x41, 0x20 };
        private static readonly byte[] MP3 = new byte[] { 255, 251 };
        private static readonly byte[] MP3_2 = new byte[] { 255, 243 };
        private static readonly byte[] MP3_3 = new byte[] { 255, 242 };
        private static readonly byte[] MP3_4 = new byte[] { 0x49, 0x44, 0x33 };
        private static readonly byte[] RIFF = new byte[] { 0x52, 0x49, 0x46, 0x46 };
        private static readonly byte[] WAVE = new byte[] { 0x57, 0x41, 0x56, 0x45 };
        private static readonly byte[] ASF_WMV_WMA = new byte[] { 0x30, 0x26, 0xB2, 0x75, 0x8E, 0x66, 0xCF, 0x11, 0xA6, 0xD9, 0x00, 0xAA, 0x00, 0x62, 0xCE, 0x6C };

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Aif and Wav need a signature at
        /// offset 0 and a second at offset 8, M4a is matched at offset 4, and no match returns
        /// Unknown.
        /// </summary>
        public static AudioDataType GetAudioDataType(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            // The 16-byte signature at offset 0 ends at byte 16 and all others end at 12 or
            // earlier, so 32 bytes cover every comparison.
            if (bytes.Length < AudioFileBase.MinBytes)
            {
                throw new ArgumentException("Not enough length", "bytes");
            }

            AudioDataType retValue = AudioDataType.Unknown;
            if (AudioFileBase.ByteArrayCompare(bytes, AAC, 0) || AudioFileBase.ByteArrayCompare(bytes, AAC_2, 0))
            {
                retValue = AudioDataType.Aac;
            }
            else if (AudioFileBase.ByteArrayCompare(bytes, FORM, 0) && AudioFileBase.ByteArrayCompare(bytes, AIF, 8))
            {
                retValue = AudioDataType.Aif;
            }
            else if (AudioFileBase.ByteArrayCompare(bytes, MP3, 0) || AudioFileBase.ByteArrayCompare(bytes, MP3_2, 0) ||
                AudioFileBase.ByteArrayCompare(bytes, MP3_3, 0) || AudioFileBase.ByteArrayCompare(bytes, MP3_4, 0))
            {
                retValue = AudioDataType.Mp3;

            }
            else if (AudioFileBase.ByteArrayCompare(bytes, RIFF, 0) && AudioFileBase.ByteArrayCompare(bytes, WAVE, 8))
            {
                retValue = AudioDataType.Wav;
            }
            else if (AudioFileBase.ByteArrayCompare(bytes, ASF_WMV_WMA, 0))
            {
                retValue = AudioDataType.Wma;
            }
            else if (AudioFileBase.ByteArrayCompare(bytes, M4A, 4))
            {
                retValue = AudioDataType.M4a;
            }

            return retValue;
        }

        /// <summary>
        /// Precondition: offset plus bytes2.Length must not exceed bytes.Length, otherwise indexing
        /// throws; the 32-byte minimum in GetAudioDataType ensures this.
        /// </summary>
        private static bool ByteArrayCompare(byte[] bytes, byte[] bytes2, int offset = 0)
        {
            bool retValue = true;
            int count = bytes2.Length;
            for (int i = 0; i < count; i++)
            {
                if (bytes[i + offset] != bytes2[i])
                {
                    retValue = false;
                    break;
                }
            }

            return retValue;
        }
    }
}
