/*
 * Finds the three color bytes inside EMF and WMF record streams, then either collects them or
 * overwrites them. Both scanning entry points first call ReadMetafileHeader, which rewinds,
 * identifies the format and leaves the stream at the first record. The matching Scan method then
 * walks the records one by one and passes each color, with its absolute byte position, to a
 * callback. One small buffer is shared as scratch space by the little-endian readers. A callback
 * must leave the stream just after the three color bytes, because the walk continues from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Emf
{
    public static class EmfWmfColorScanner
    {
        // WMF handling based on [MS-WMF]: Windows Metafile Format (03/02/2021) => https://docs.microsoft.com/en-us/openspecs/windows_protocols/ms-wmf/webapphelp/%5bmc-wmf%5d.htm#Section_0d0b91298c9b4c49b982221a741f5fa2
        // and that page: https://stackoverflow.com/questions/29814968/any-formal-definition-for-wmf-format
        private static readonly IReadOnlyDictionary<ushort, uint> WmfTypeColorOffsetDict = new Dictionary<ushort, uint>
        {
            {0x209, 6},
            {0x2fa, 12},
            {0x2fc, 8}
        };

        /// <summary>
        /// https://docs.microsoft.com/en-us/openspecs/windows_protocols/ms-wmf/0d0b91298c9b4c49b982221a741f5fa2
        /// </summary>
        private static readonly HashSet<ushort> ConsideredWmfRecords = new HashSet<ushort>
        {
            0x012D, 0x01F0, 0x0538, 0x0106, 0x02FC, 0x02FA, 0x0325, 0x0103, 0x020B, 0x020C, 0x000, 0x209, 0x0102, 0x012E, 0x0A32, 0x0F43, 0x001E, 0x0127, 0x02FB
        };

        /// <summary>
        /// Maps an EMF record type to the byte offset of its color. The offset counts from the
        /// start of the record, including its 8-byte type-and-size header.
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, uint> EmfTypeColorOffsetDict = new Dictionary<uint, uint>
        {
            {24, 8}, // EMR_SETTEXTCOLOR
            {25, 8}, // EMR_SETBKCOLOR
            {38, 24}, // EMR_CREATEPEN
            {39, 16}, // EMR_CREATEBRUSHINDIRECT
            {95, 40} // EMR_EXTCREATEPEN
        };


        /// <summary>
        /// https://docs.microsoft.com/en-us/windows/win32/gdi/windows-gdi-data-types
        /// </summary>
        private static readonly HashSet<uint> ConsideredEmfRecords = new HashSet<uint>
        {
            86, 42, 37, 40, 19, 33, 34, 38, 24, 18, 39, 25, 9, 17, 11, 10, 75, 14, 22, 20, 48, 91, 87, 43, 84, 27, 82, 45, 44, 93, 59, 61, 60, 62, 88, 90, 37, 58, 12, 63, 64, 95
        };

        /// <summary>
        /// If the header matches neither format, the result is an empty list. With unique false,
        /// every occurrence is kept with its own position; with unique true, only the first
        /// position of each distinct color is kept.
        /// </summary>
        public static IReadOnlyList<ISymbolColorData> FindColors(Stream readStream, bool unique)
        {
            var records = new List<ISymbolColorData>();
            var uniqueColors = new HashSet<SymbolColor>();
            var buffer = new byte[8];
            // Does not touch the stream, so the walk resumes right after the color bytes.
            void CollectColor(SymbolColor color, Stream stream, long position)
            {
                if(unique && uniqueColors.Contains(color))
                    return;
                uniqueColors.Add(color);
                records.Add(new EmfWmfColorRecord(color, position));
            }

            switch (ReadMetafileHeader(readStream, buffer))
            {
                case MetafileType.Wmf:
                    ScanWmfColors(readStream, buffer, CollectColor);
                    break;
                case MetafileType.Emf:
                    ScanEmfColors(readStream, buffer, CollectColor);
                    break;
            }

            return records;
        }

        /// <summary>
        /// Bytes of colors not in the dictionary are left alone. Each match is written over the
        /// three bytes it was read from, so the stream must be both writable and seekable.
        /// </summary>
        public static void ReplaceColors(Stream stream, IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors)
        {
            var buffer = new byte[8];
            void ReplaceColor(SymbolColor key, Stream colorStream, long position)
            {
                if (replacementColors.TryGetValue(key, out var color))
                {
                    // Seeking back to the color start and writing three bytes ends at the same
                    // position the read left, which keeps the record walk aligned.
                    colorStream.Seek(position, SeekOrigin.Begin);
                    WriteColor(colorStream, color);
                }
            }

            switch (ReadMetafileHeader(stream, buffer))
            {
                case MetafileType.Wmf:
                    ScanWmfColors(stream, buffer, ReplaceColor);
                    break;
                case MetafileType.Emf:
                    ScanEmfColors(stream, buffer, ReplaceColor);
                    break;
            }
        }

        public static bool IsWindowsMetafile(byte[] data)
        {
            return IsWindowsMetafile( new MemoryStream(data, 0, data.Length, false, true));
        }

        /// <summary>
        /// Streams shorter than 4 bytes return false before any read. Longer streams that end
        /// inside the header checks still raise the readers' end-of-stream exception. The original
        /// position is restored only on a normal return.
        /// </summary>
        public static bool IsWindowsMetafile(Stream stream)
        {
            if (stream.Length < 4)
                return false;
            var initPosition = stream.Position;
            var buffer = new byte[8];
            var format = ReadMetafileHeader(stream, buffer);
            stream.Seek(initPosition, SeekOrigin.Begin);
            switch (format)
            {
                case MetafileType.Emf:
                case MetafileType.Wmf:
                    return true;
                default:
                    return false;
            }
        }

        private enum MetafileType
        {
            Unknown, Wmf, Emf
        }

        /// <summary>
        /// https://devblogs.microsoft.com/oldnewthing/20090220-00/?p=19233
        /// </summary>
        private static MetafileType ReadMetafileHeader(Stream stream, byte[] buffer)
        {
            // Always starts from offset 0, so the caller's position does not matter.
            stream.Seek(0, SeekOrigin.Begin);
            var key = ReadUInt32(stream, buffer);

            if (key == 0x9AC6CDD7) // WMF
            {
                // The type field sits at 0x16, after a 22-byte prefix that begins with this key.
                // Type, header size and version follow as consecutive 16-bit values.
                stream.Seek(0x16, SeekOrigin.Begin);
                var type = ReadUInt16(stream, buffer);
                if ((type != 1) && (type != 2)) // check the type, is it wmf?
                    return MetafileType.Unknown;
                var size = ReadUInt16(stream, buffer);
                if (size != 9) // check header size is 18 bytes
                    return MetafileType.Unknown;
                var version = ReadUInt16(stream, buffer);
                if ((version != 0x300) && (version != 0x100))
                    return MetafileType.Unknown;
                // 0x16 plus the 18-byte header gives 0x28, where the first record starts.
                stream.Seek(0x28, SeekOrigin.Begin);
                return MetafileType.Wmf;
            }


            if (key == 1) // EMF
            {
                // Here the leading value is the first record's type, and the next field is that
                // record's size in bytes.
                var minSize = ReadUInt32(stream, buffer);
                if(minSize < 88) //actual valid minimum
                    return MetafileType.Unknown;
                stream.Seek(0x28, SeekOrigin.Begin);
                var signature = ReadUInt32(stream, buffer);
                if(signature != 0x464D4520) //check signature
                    return MetafileType.Unknown;
                // Records begin right after the header, whose length is the size just read; for
                // example, a size of 108 puts the first record at byte 108.
                stream.Seek(minSize, SeekOrigin.Begin); //go to the minimum end of a valid header
                return MetafileType.Emf;
            }


            return MetafileType.Unknown;
        }

        private static ushort ReadUInt16(Stream stream, byte[] buffer)
        {
            if(2 != stream.Read(buffer, 0, 2))
                throw new ArgumentOutOfRangeException("Unexpected end of stream");
            // Little-endian: the low byte comes first.
            return (ushort)(buffer[0] | ((uint)buffer[1] << 8));
        }

        private static uint ReadUInt32(Stream stream, byte[] buffer)
        {
            if(4 != stream.Read(buffer, 0, 4))
                throw new ArgumentOutOfRangeException("Unexpected end of stream");
            return (uint) (buffer[0] | ((uint)buffer[1] << 8) | ((uint)buffer[2] << 16) | ((uint)buffer[3] << 24));
        }

        private static SymbolColor ReadColor(Stream stream, byte[] buffer)
        {
            if(3 != stream.Read(buffer, 0, 3))
                throw new ArgumentOutOfRangeException("Unexpected end of stream");
            // Only three bytes are read. The fourth byte of the stored color value is skipped
            // later by the remaining-length seek.
            return new SymbolColor(buffer[0], buffer[1], buffer[2]);
        }

        private static void WriteColor(Stream stream, SymbolColor color)
        {
            var buffer = new []{color.Red, color.Green, color.Blue};
            stream.Write(buffer, 0, 3);
        }

        private delegate void ColorCallback(SymbolColor color, Stream stream, long colorPositionInStream);

        private static void ScanEmfColors(Stream stream, byte[] buffer, ColorCallback callback)
        {
            // The loop stops at the end-of-file record type. A stream that runs out before
            // reaching it raises ArgumentOutOfRangeException from PeekEmfRecord.
            while(PeekEmfRecord(stream, buffer, out var type, out var length))
            {
                if(EmfTypeColorOffsetDict.TryGetValue(type, out var offset))
                {
                    // The peek left the stream 8 bytes into the record, so offset - 8 reaches the
                    // color, and Seek returns its absolute position for the callback. Example:
                    // EMR_CREATEBRUSHINDIRECT, offset 16, length 24, seeks 8 bytes, reads bytes
                    // 16-18, then skips 24 - 19 = 5 bytes to land on the next record.
                    var position = stream.Seek(offset - 8, SeekOrigin.Current);
                    var color = ReadColor(stream, buffer);
                    callback(color, stream, position);
                    var remaining = length - (offset + 3);
                    stream.Seek(remaining, SeekOrigin.Current);
                }
                else
                {
                    // Records without a listed color are skipped whole; their 8 header bytes are
                    // already consumed.
                    stream.Seek(length - 8, SeekOrigin.Current);
                }
            }
        }

        /// <summary>
        /// EMR_EOF = 14
        /// https://docs.microsoft.com/en-us/openspecs/windows_protocols/ms-emf/dca653ae-6f64-432a-b605-743c27a83cbc
        /// </summary>
        private static bool PeekEmfRecord(Stream stream, byte[] buffer, out uint type, out uint length)
        {
            // The whole 8-byte type-and-size header must be present before reading.
            if(stream.Length - stream.Position < 8)
                throw new ArgumentOutOfRangeException("Unexpected end of EMF stream");
            type = ReadUInt32(stream, buffer);
            length = ReadUInt32(stream, buffer);
            return type != 0x0e;
        }

        private static void ScanWmfColors(Stream stream, byte[] buffer, ColorCallback callback)
        {
            while(PeekWmfRecord(stream, buffer, out var type, out var length))
            {
                if (WmfTypeColorOffsetDict.TryGetValue(type, out var offset))
                {
                    // The WMF header read by the peek is 6 bytes: a 32-bit size and a 16-bit type.
                    // Example: type 0x2fc, offset 8, size of 7 words (14 bytes), seeks 2 bytes,
                    // reads bytes 8-10, then skips 14 - 11 = 3 bytes.
                    var position = stream.Seek(offset - 6, SeekOrigin.Current);
                    var color = ReadColor(stream, buffer);
                    callback(color, stream, position);
                    var remaining = length - (offset + 3);
                    stream.Seek(remaining, SeekOrigin.Current);
                }
                else
                {
                    stream.Seek(length - 6, SeekOrigin.Current);
                }
            }
        }

        private static bool PeekWmfRecord(Stream stream, byte[] buffer, out ushort type, out uint length)
        {
            if(stream.Length - stream.Position < 6)
                throw new ArgumentOutOfRangeException("Unexpected end of WMF stream");
            length = ReadUInt32(stream, buffer) * 2; //the length is stored in 16-bit words https://grokbase.com/t/gg/unipath/1429669wwc/wmf-metafilerecord-size-bytes-or-words
            type = ReadUInt16(stream, buffer);
            // Type 0 ends the scan. Its size has been read but is not skipped.
            return type != 0;
        }

    }
}
