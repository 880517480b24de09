/*
 * Produces a playable WAV file in three steps: the constructor writes a 44-byte header whose size
 * fields hold zero, WriteSamples appends samples and tallies their byte count, and Close appends
 * the optional LIST chunk and patches both sizes. SetMetaData only stores strings, so it can be
 * called any time before Close. Close must come last, since it closes the stream.
 */
using System;
using System.IO;
using System.Text;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Writes 16-bit mono PCM samples to a WAV file at the voice's sample rate. The RIFF and data
    /// sizes are filled in by Close. SetMetaData adds a LIST/INFO chunk after the audio with the
    /// name as INAM and the text (e.g. the events as JSON) as ICMT.
    /// </summary>
    public class AudioFileWriter
    {
        /// <summary>
        /// 12 bytes of RIFF header, 24 of fmt chunk and 8 of data chunk header.
        /// </summary>
        private const int HeaderSize = 44;
        private const short BitsPerSample = 16;
        private const short Channels = 1;

        private readonly BinaryWriter _writer;
        private long _dataBytes;
        private string _name;
        private string _comment;

        public AudioFileWriter(string filename, int frequency)
        {
            _writer = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));
            // One channel of 16 bits gives 2 bytes per frame, so 22050 Hz yields a byte rate of
            // 44100.
            var blockAlign = (short)(Channels * BitsPerSample / 8);
            _writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            _writer.Write(0);
            _writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            _writer.Write(Encoding.ASCII.GetBytes("fmt "));
            _writer.Write(16);
            _writer.Write((short)1);
            _writer.Write(Channels);
            _writer.Write(frequency);
            _writer.Write(frequency * blockAlign);
            _writer.Write(blockAlign);
            _writer.Write(BitsPerSample);
            _writer.Write(Encoding.ASCII.GetBytes("data"));
            _writer.Write(0);
        }

        public void WriteSamples(short[] samples, int offset, int count)
        {
            // offset + count must stay within samples, or indexing throws partway after earlier
            // samples were written.
            for (var i = offset; i < offset + count; i++)
            {
                _writer.Write(samples[i]);
            }
            // Each sample is 2 bytes, so the data size is always even and the data chunk needs no
            // pad byte.
            _dataBytes += count * 2L;
        }

        public void SetMetaData(string name, string comment)
        {
            _name = name;
            _comment = comment;
        }

        public void Close()
        {
            var infoBytes = BuildInfoChunk();
            _writer.Write(infoBytes);
            _writer.Seek(4, SeekOrigin.Begin);
            // The RIFF size covers everything after its own 8 bytes: with 2000 data bytes and no
            // metadata this is 36 + 2000 = 2036.
            _writer.Write((int)(HeaderSize - 8 + _dataBytes + infoBytes.Length));
            _writer.Seek(40, SeekOrigin.Begin);
            // Offset 40 is the data chunk's size, which excludes the trailing LIST chunk.
            _writer.Write((int)_dataBytes);
            _writer.Close();
        }

        /// <summary>
        /// Empty when no metadata was set. Each text is zero-terminated and padded to an even size.
        /// </summary>
        private byte[] BuildInfoChunk()
        {
            if (_name == null && _comment == null)
            {
                return Array.Empty<byte>();
            }
            using var body = new MemoryStream();
            using var bodyWriter = new BinaryWriter(body);
            bodyWriter.Write(Encoding.ASCII.GetBytes("INFO"));
            WriteInfoText(bodyWriter, "INAM", _name);
            WriteInfoText(bodyWriter, "ICMT", _comment);
            bodyWriter.Flush();
            using var chunk = new MemoryStream();
            using var chunkWriter = new BinaryWriter(chunk);
            chunkWriter.Write(Encoding.ASCII.GetBytes("LIST"));
            // The LIST size covers the "INFO" tag plus every subchunk.
            chunkWriter.Write((int)body.Length);
            chunkWriter.Write(body.ToArray());
            chunkWriter.Flush();
            return chunk.ToArray();
        }

        private static void WriteInfoText(BinaryWriter writer, string id, string text)
        {
            if (text == null)
            {
                return;
            }
            // The terminator is counted in the size, but the pad byte is not: "ab" gives size 3
            // plus one pad byte, while "abc" gives 4 and no pad.
            var bytes = Encoding.UTF8.GetBytes(text + "\0");
            writer.Write(Encoding.ASCII.GetBytes(id));
            writer.Write(bytes.Length);
            writer.Write(bytes);
            if (bytes.Length % 2 == 1)
            {
                writer.Write((byte)0);
            }
        }
    }
}
