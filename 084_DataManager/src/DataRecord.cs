using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace DataManager
{
    /// <summary>
    /// One named record of a data manager's store. Each record class reports its own
    /// ObjectTypeID, by which the manager re-creates it.
    /// </summary>
    public class DataRecord
    {
        public DataRecord()
        {
        }

        public DataRecord(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public int RecordID { get; set; }

        public virtual int ObjectTypeID => 0;

        /// <summary>
        /// True for a record that holds other records.
        /// </summary>
        public virtual bool IsFolder => false;

        /// <summary>
        /// The store the record was read from or added to; null for a record of no store.
        /// </summary>
        public DataManager DataManager { get; internal set; }

        /// <summary>
        /// The record's extra data streams (a symbol's image frames, a lemma, ...), in order.
        /// </summary>
        public List<AltStream> AltStreams { get; } = new List<AltStream>();

        public int AltStreamCount => AltStreams.Count;

        /// <summary>
        /// Appends a stream and returns its index, or -1 for a null stream.
        /// </summary>
        public virtual int AddAltStream(AltStream stream)
        {
            if (stream == null)
                return -1;
            stream.RecordID = RecordID;
            stream.DataLocation = AltStreams.Count;
            AltStreams.Add(stream);
            return AltStreams.Count - 1;
        }

        /// <summary>
        /// The stream at the index, or null when there is none.
        /// </summary>
        public AltStream GetAltStream(int index)
        {
            return index >= 0 && index < AltStreams.Count ? AltStreams[index] : null;
        }

        /// <summary>
        /// Writes the stream at the index (replacing it, or appending it when the index is the
        /// next free one) through the saver, compressed as asked. Returns false when the saver
        /// does, or for an index past the next free one.
        /// </summary>
        public bool SaveSpecificAltStream(int index, Func<BinaryWriter, object, bool> saver, object tag, RecordCompressionEnum compression)
        {
            if (index < 0 || index > AltStreams.Count)
                return false;
            using (MemoryStream memory = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memory, Encoding.UTF8, true))
                {
                    if (!saver(writer, tag))
                        return false;
                }
                AltStream stream = new AltStream(AltStream.Compress(memory.ToArray(), compression), compression);
                stream.RecordID = RecordID;
                stream.DataLocation = index;
                if (index < AltStreams.Count)
                    AltStreams[index] = stream;
                else
                    AltStreams.Add(stream);
            }
            return true;
        }

        /// <summary>
        /// One data stream of a record, held in memory as stored (compressed or not).
        /// </summary>
        public class AltStream
        {
            private readonly byte[] _data;

            public AltStream(byte[] data, RecordCompressionEnum compression)
            {
                _data = data;
                Compression = compression;
            }

            public RecordCompressionEnum Compression { get; }

            /// <summary>
            /// The id of the record that holds the stream.
            /// </summary>
            public int RecordID { get; internal set; }

            /// <summary>
            /// Where the stream lies in its record: its index among the record's streams.
            /// </summary>
            public long DataLocation { get; internal set; }

            /// <summary>
            /// The length of the data as stored.
            /// </summary>
            public long DataLength => _data.Length;

            /// <summary>
            /// The data as stored, for the manager to write.
            /// </summary>
            internal byte[] StoredData => _data;

            /// <summary>
            /// Writes the stream's data, unpacked, to the file; false when the file cannot be
            /// written.
            /// </summary>
            public bool Export(string fileName)
            {
                try
                {
                    File.WriteAllBytes(fileName, GetData());
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }

            /// <summary>
            /// Hands the loader a reader over the stream's data, unpacked; returns what it returns.
            /// </summary>
            public bool Load(Func<BinaryReader, object, bool> loader, object tag)
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(GetData())))
                    return loader(reader, tag);
            }

            /// <summary>
            /// The stream's data, unpacked.
            /// </summary>
            public byte[] GetData()
            {
                return Compression == RecordCompressionEnum.ZipLib ? Decompress(_data) : _data;
            }

            internal static byte[] Compress(byte[] data, RecordCompressionEnum compression)
            {
                if (compression != RecordCompressionEnum.ZipLib)
                    return data;
                using (MemoryStream packed = new MemoryStream())
                {
                    using (DeflaterOutputStream deflater = new DeflaterOutputStream(packed))
                        deflater.Write(data, 0, data.Length);
                    return packed.ToArray();
                }
            }

            private static byte[] Decompress(byte[] data)
            {
                using (InflaterInputStream inflater = new InflaterInputStream(new MemoryStream(data)))
                using (MemoryStream unpacked = new MemoryStream())
                {
                    inflater.CopyTo(unpacked);
                    return unpacked.ToArray();
                }
            }
        }

        /// <summary>
        /// Takes over the source's name. A clone (bCopy false) also takes its RecordID; a copy
        /// keeps its own.
        /// </summary>
        public virtual bool CopyOrClone(DataRecord srcRecord, bool bCopy)
        {
            Name = srcRecord.Name;
            if (!bCopy)
                RecordID = srcRecord.RecordID;
            return true;
        }
    }
}
