// Replacement of MsgPack.Cli written for this build: reads values in the MessagePack format.
using System;
using System.IO;
using System.Text;

namespace MsgPack
{
    public sealed class Unpacker
    {
        private readonly Stream _stream;

        private Unpacker(Stream stream)
        {
            _stream = stream;
        }

        public static Unpacker Create(Stream stream) => new Unpacker(stream);

        /// <summary>True when the last header read was an array header; ItemsCount then holds its length.</summary>
        public bool IsArrayHeader { get; private set; }

        /// <summary>True when the last header read was a map header; ItemsCount then holds its entry count.</summary>
        public bool IsMapHeader { get; private set; }

        public long ItemsCount { get; private set; }

        /// <summary>Reads the next value's header, so that IsArrayHeader, IsMapHeader and ItemsCount describe it.</summary>
        public bool Read()
        {
            var code = _stream.ReadByte();
            if (code < 0) return false;
            IsArrayHeader = (code & 0xf0) == 0x90 || code == 0xdc || code == 0xdd;
            IsMapHeader = (code & 0xf0) == 0x80 || code == 0xde || code == 0xdf;
            if ((code & 0xf0) == 0x90 || (code & 0xf0) == 0x80) ItemsCount = code & 0x0f;
            else if (code == 0xdc || code == 0xde) ItemsCount = (long)ReadBigEndian(2);
            else if (code == 0xdd || code == 0xdf) ItemsCount = (long)ReadBigEndian(4);
            else
            {
                ItemsCount = 0;
                // In this stub a value that is not an array or map header is not fully read: only
                // its type byte is taken, and it is kept for the next typed read such as ReadInt64
                // or ReadString, which reads the rest. MsgPack.Cli instead reads the whole value
                // during Read and exposes it as LastReadData.
                _pending = code;
            }

            return true;
        }

        private int _pending = -1;

        public bool ReadBoolean(out bool value)
        {
            var code = NextCode();
            value = code == 0xc3;
            return code == 0xc2 || code == 0xc3;
        }

        public bool ReadInt32(out int value)
        {
            var ok = ReadInt64(out var longValue) && longValue >= int.MinValue && longValue <= int.MaxValue;
            value = ok ? (int)longValue : 0;
            return ok;
        }

        public bool ReadInt64(out long value)
        {
            var code = NextCode();
            value = 0;
            if (code < 0) return false;
            if (code <= 0x7f) value = code;
            else if (code >= 0xe0) value = (sbyte)(byte)code;
            else if (code == 0xcc) value = (long)ReadBigEndian(1);
            else if (code == 0xcd) value = (long)ReadBigEndian(2);
            else if (code == 0xce) value = (long)ReadBigEndian(4);
            else if (code == 0xcf) value = (long)ReadBigEndian(8);
            else if (code == 0xd0) value = (sbyte)ReadBigEndian(1);
            else if (code == 0xd1) value = (short)ReadBigEndian(2);
            else if (code == 0xd2) value = (int)ReadBigEndian(4);
            else if (code == 0xd3) value = (long)ReadBigEndian(8);
            else return false;
            return true;
        }

        public bool ReadString(out string value)
        {
            var code = NextCode();
            value = null;
            int length;
            if ((code & 0xe0) == 0xa0) length = code & 0x1f;
            else if (code == 0xd9) length = (int)ReadBigEndian(1);
            else if (code == 0xda) length = (int)ReadBigEndian(2);
            else if (code == 0xdb) length = (int)ReadBigEndian(4);
            else return code == 0xc0;
            value = Encoding.UTF8.GetString(ReadBytes(length));
            return true;
        }

        public bool ReadBinary(out byte[] value)
        {
            var code = NextCode();
            value = null;
            int length;
            if (code == 0xc4) length = (int)ReadBigEndian(1);
            else if (code == 0xc5) length = (int)ReadBigEndian(2);
            else if (code == 0xc6) length = (int)ReadBigEndian(4);
            else return code == 0xc0;
            value = ReadBytes(length);
            return true;
        }

        private int NextCode()
        {
            IsArrayHeader = IsMapHeader = false;
            if (_pending >= 0)
            {
                var pending = _pending;
                _pending = -1;
                return pending;
            }

            return _stream.ReadByte();
        }

        private byte[] ReadBytes(int length)
        {
            var bytes = new byte[length];
            var read = 0;
            while (read < length)
            {
                var n = _stream.Read(bytes, read, length - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }

            return bytes;
        }

        private ulong ReadBigEndian(int size)
        {
            ulong value = 0;
            foreach (var b in ReadBytes(size))
            {
                value = (value << 8) | b;
            }

            return value;
        }
    }
}
