// Replacement of MsgPack.Cli written for this build: writes values in the MessagePack format.
using System;
using System.IO;
using System.Text;

namespace MsgPack
{
    public sealed class Packer
    {
        private readonly Stream _stream;

        private Packer(Stream stream)
        {
            _stream = stream;
        }

        public static Packer Create(Stream stream) => new Packer(stream);

        public Packer PackArrayHeader(int count)
        {
            if (count < 16) WriteByte(0x90 | count);
            else if (count <= ushort.MaxValue) { WriteByte(0xdc); WriteBigEndian((ulong)count, 2); }
            else { WriteByte(0xdd); WriteBigEndian((ulong)count, 4); }
            return this;
        }

        public Packer PackMapHeader(int count)
        {
            if (count < 16) WriteByte(0x80 | count);
            else if (count <= ushort.MaxValue) { WriteByte(0xde); WriteBigEndian((ulong)count, 2); }
            else { WriteByte(0xdf); WriteBigEndian((ulong)count, 4); }
            return this;
        }

        public Packer PackNull()
        {
            WriteByte(0xc0);
            return this;
        }

        public Packer Pack(bool value)
        {
            WriteByte(value ? 0xc3 : 0xc2);
            return this;
        }

        public Packer Pack(int value) => Pack((long)value);

        public Packer Pack(long value)
        {
            // Values outside fixint always take int32 or int64 here. MsgPack.Cli picks the
            // smallest form, so the bytes differ, though both read back the same.
            if (value >= 0 && value < 128) WriteByte((int)value);
            else if (value < 0 && value >= -32) WriteByte((int)(value & 0xff));
            else if (value >= int.MinValue && value <= int.MaxValue) { WriteByte(0xd2); WriteBigEndian((ulong)(uint)(int)value, 4); }
            else { WriteByte(0xd3); WriteBigEndian((ulong)value, 8); }
            return this;
        }

        public Packer Pack(string value)
        {
            if (value == null) return PackNull();
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length < 32) WriteByte(0xa0 | bytes.Length);
            else if (bytes.Length <= byte.MaxValue) { WriteByte(0xd9); WriteByte(bytes.Length); }
            else if (bytes.Length <= ushort.MaxValue) { WriteByte(0xda); WriteBigEndian((ulong)bytes.Length, 2); }
            else { WriteByte(0xdb); WriteBigEndian((ulong)bytes.Length, 4); }
            _stream.Write(bytes, 0, bytes.Length);
            return this;
        }

        public Packer PackBinary(byte[] value)
        {
            if (value == null) return PackNull();
            if (value.Length <= byte.MaxValue) { WriteByte(0xc4); WriteByte(value.Length); }
            else if (value.Length <= ushort.MaxValue) { WriteByte(0xc5); WriteBigEndian((ulong)value.Length, 2); }
            else { WriteByte(0xc6); WriteBigEndian((ulong)value.Length, 4); }
            _stream.Write(value, 0, value.Length);
            return this;
        }

        private void WriteByte(int value) => _stream.WriteByte((byte)value);

        private void WriteBigEndian(ulong value, int size)
        {
            for (var shift = (size - 1) * 8; shift >= 0; shift -= 8)
            {
                WriteByte((int)((value >> shift) & 0xff));
            }
        }
    }
}
