using System;
using System.IO;
using System.Collections.Generic;

namespace Snap.Core.Common
{
    /// <summary>
    /// Replace all color entries in Windows Metafiles, both WMF and EMF versions.
    /// </summary>
    public class MetafileColorReplacer : IDisposable
    {
        private readonly bool _ownStream;
        private readonly byte[] _buffer = new byte[8];

        private MetafileColorReplacer(byte[] metafileData, IReadOnlyDictionary<BritezaColor, BritezaColor> colors)
        {
            Stream = new MemoryStream(metafileData);
            _ownStream = true;
            Colors = colors;
        }

        public Stream Stream { get; private set; }
        public IReadOnlyDictionary<BritezaColor,BritezaColor> Colors { get; private set; }

        public enum ColorReplacementStatus
        {
            Replaced, Unchanged, UnknownFormat, Error
        }

        enum MetafileType { Unknown, Wmf, Emf }

        public static ColorReplacementStatus ReplaceColors(byte[] metafileData, IReadOnlyDictionary<BritezaColor,BritezaColor> colors)
        {
            try
            {
                using (var self = new MetafileColorReplacer(metafileData, colors))
                {
                    switch (self.ReadMetafileHeader())
                    {
                        case MetafileType.Wmf:
                            return self.ReplaceWmfColors() ? ColorReplacementStatus.Replaced : ColorReplacementStatus.Unchanged;
                        case MetafileType.Emf:
                            return self.ReplaceEmfColors() ? ColorReplacementStatus.Replaced : ColorReplacementStatus.Unchanged;
                        default:
                            break;
                    }
                }
                return ColorReplacementStatus.UnknownFormat;
            }
            catch (Exception)
            {
                return ColorReplacementStatus.Error;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_ownStream)
                {
                    Stream?.Dispose();
                }
                Stream = null;
            }
        }

        private ushort ReadUInt16()
        {
            if (2 != Stream.Read(_buffer, 0, 2))
                throw new ArgumentOutOfRangeException("Unexpected end of stream");
            return (ushort)(_buffer[0] | _buffer[1] << 8);
        }

        private uint ReadUInt32()
        {
            if (4 != Stream.Read(_buffer, 0, 4))
                throw new ArgumentOutOfRangeException("Unexpected end of stream");
            return _buffer[0] | ((uint)_buffer[1] << 8) | ((uint)_buffer[2] << 16) | ((uint)_buffer[3] << 24);
        }

        private BritezaColor ReadColor()
        {
            if (3 != Stream.Read(_buffer, 0, 3))
                throw new ArgumentOutOfRangeException("Unexpected end of stream");
            return new BritezaColor(_buffer[0], _buffer[1], _buffer[2], 255);
        }

        private void RewriteColor(BritezaColor color)
        {
            Stream.Seek(-3, SeekOrigin.Current);
            _buffer[0] = (byte)color.R;
            _buffer[1] = (byte)color.G;
            _buffer[2] = (byte)color.B;
            Stream.Write(_buffer, 0, 3);
        }

        // Offsets into each of the affected WMF records for the record's color value
        static IReadOnlyDictionary<ushort, uint> WmfTypeColorOffsetDict = new Dictionary<ushort, uint>
        {  // type    offset
            { 0x0209, 6 }, // settextcolor
            { 0x02FA, 12 }, // createpenindirect
            { 0x02FC, 8 }, // createbrushindirect
        };
        // We interpret these record types but don't do anything about them (useful for debugging)
        static HashSet<ushort> ConsideredWmfRecords = new HashSet<ushort>
        {
            0x012D, 0x01F0, 0x0538, 0x0106, 0x02FC, 0x02FA, 0x0325, 0x0103, 0x020B, 0x020C,
            0x0000, 0x0209, 0x0102, 0x012E, 0x0A32, 0x0F43, 0x001E, 0x0127, 0x02FB
        };

        // Offsets into each of the affected EMF records for the record's color value
        static IReadOnlyDictionary<uint, uint> EmfTypeColorOffsetDict = new Dictionary<uint, uint>
        {  // type  offset
            {   24, 8 }, // SETTEXTCOLOR
            {   25, 8 }, // SETBKCOLOR
            {   38, 24 }, // CREATEPEN
            {   39, 16 }, // CREATEBRUSHINDIRECT
            {   95, 40 }, // EXTCREATEPEN
        };
        // We interpret these record types but don't do anything about them (useful for debugging)
        static HashSet<uint> ConsideredEmfRecords = new HashSet<uint>
        {
            0x56, 0x2A, 0x25, 0x28, 0x13, 0x21, 0x22, 0x26, 0x18, 0x12, 0x27, 0x19, 0x09, 0x11, 0x0B, 0x0A,
            0x4B, 0x0E, 0x16, 0x14, 0x30, 0x5B, 0x57, 0x2B, 0x54, 0x1B, 0x52, 0x2D, 0x2C, 0x5D, 0x3B, 0x3D,
            0x3C, 0x3E, 0x58, 0x5A, 0x25, 0x3A, 0x0C, 0x3F, 0x40, 0x5F
        };

        private bool PeekWmfRecord(out ushort type, out uint length)
        {
            if (Stream.Length - Stream.Position < 6)
                throw new ArgumentOutOfRangeException("Unexpected end of WMF stream");
            length = ReadUInt32() * 2;
            type = ReadUInt16();
            return type != 0;
        }

        private bool PeekEmfRecord(out uint type, out uint length)
        {
            if (Stream.Length - Stream.Position < 8)
                throw new ArgumentOutOfRangeException("Unexpected end of EMF stream");
            type = ReadUInt32();
            length = ReadUInt32();
            return type != 0x0E;
        }

        private MetafileType ReadMetafileHeader()
        {
            Stream.Seek(0, SeekOrigin.Begin);
            var word = ReadUInt32();
            if (word == 0x9AC6CDD7) // WMF type
            {
                Stream.Seek(22, SeekOrigin.Begin);
                var fileType = ReadUInt16();
                if (1 != fileType && 2 != fileType) return MetafileType.Unknown;
                if (9 != ReadUInt16()) return MetafileType.Unknown;
                var version = ReadUInt16();
                if (0x300 != version && 0x100 != version) return MetafileType.Unknown;
                Stream.Seek(40, SeekOrigin.Begin);
                return MetafileType.Wmf;
            }
            if (word == 1) // EMF type
            {
                var length = ReadUInt32();
                if (88 > length) return MetafileType.Unknown;
                Stream.Seek(40, SeekOrigin.Begin);
                if (0x464D4520 != ReadUInt32()) return MetafileType.Unknown;
                Stream.Seek(length, SeekOrigin.Begin);
                return MetafileType.Emf;
            }
            return MetafileType.Unknown;
        }

        private bool ReplaceWmfColors()
        {
            bool replaced = false;
            while (PeekWmfRecord(out var type, out var length))
            {
                if (WmfTypeColorOffsetDict.TryGetValue(type, out var offset))
                {
                    Stream.Seek((long)offset - 6, SeekOrigin.Current); // go to color field
                    BritezaColor color = ReadColor();
                    if (Colors.TryGetValue(color, out var newColor))
                    {
                        RewriteColor(newColor);
                        replaced = true;
#if DEBUG
                        System.Diagnostics.Debug.WriteLine($"WMF type {type:x4} replacing {color} with {newColor}.");
#endif
                    }
                    length -= offset + 3; // account for how we computed offset
                    Stream.Seek((long)length, SeekOrigin.Current); // skip to end of this record
                }
                else // we don't handle this type of record, just skip to the end
                {
#if DEBUG
                    if (!ConsideredWmfRecords.Contains(type))
                        System.Diagnostics.Debug.WriteLine($"Encountered unconsidered WMF record type {type:x4}");
#endif
                    Stream.Seek((long)(length - 6), SeekOrigin.Current);
                }
            }
            return replaced;
        }

        private bool ReplaceEmfColors()
        {
            bool replaced = false;
            while (PeekEmfRecord(out var type, out var length))
            {
                if (EmfTypeColorOffsetDict.TryGetValue(type, out var offset))
                {
                    Stream.Seek((long)offset - 8, SeekOrigin.Current); // go to color field
                    BritezaColor color = ReadColor();
                    if (Colors.TryGetValue(color, out var newColor))
                    {
                        RewriteColor(newColor);
                        replaced = true;
#if DEBUG
                        System.Diagnostics.Debug.WriteLine($"EMF type {type:x2} replacing {color} with {newColor}.");
#endif
                    }
                    length -= offset + 3; // account for how we computed offset
                    Stream.Seek((long)length, SeekOrigin.Current); // skip to end of this record
                }
                else // we don't handle this type of record, just skip to the end
                {
#if DEBUG
                    if (!ConsideredEmfRecords.Contains(type))
                        System.Diagnostics.Debug.WriteLine($"Encountered unconsidered EMF record type {type:x2}");
#endif
                    Stream.Seek((long)(length - 8), SeekOrigin.Current);
                }
            }
            return replaced;
        }
    }
}
