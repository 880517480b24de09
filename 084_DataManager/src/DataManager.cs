// Stand-in for the Atlas project file store, in a plain form of this build's own (the real file layout is not in the first commit): only files this build wrote can be opened.
using System;
using System.IO;
using System.Text;

namespace DataManager
{
    /// <summary>
    /// A store of records. Subclasses make the record classes of their own object type IDs.
    /// The store is read whole when opened and written whole by Save, as a tree of records from
    /// its root folder (the file layout is shown nowhere; this is a plain BinaryWriter form: a
    /// signature, then per record its type ID, record ID, name, alt streams as stored and, for a
    /// folder, its records).
    /// </summary>
    public class DataManager
    {
        private const string FileSignature = "DataManager";
        private const int FileVersion = 1;

        private Stream _stream;
        private bool _ownsStream;
        private FileAccess _access;
        private int _nextRecordID = 1;

        /// <summary>
        /// The top folder of the open store; null while none is open.
        /// </summary>
        public DataFolder RootFolder { get; private set; }

        /// <summary>
        /// The file the store was opened from; null for a store opened on a stream.
        /// </summary>
        public string FullPath { get; private set; }

        public bool IsOpen => _stream != null;

        /// <summary>
        /// Opens the store in the file. A missing or empty file opened for writing starts a new
        /// store, whose root is named after the file. False when the file cannot be opened or
        /// holds no store.
        /// </summary>
        public bool Open(string fileName, FileAccess access)
        {
            Close();
            FileStream stream;
            try
            {
                stream = new FileStream(fileName, (access & FileAccess.Write) != 0 ? FileMode.OpenOrCreate : FileMode.Open, access,
                    (access & FileAccess.Write) != 0 ? FileShare.Read : FileShare.ReadWrite);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            if (!Open(stream, access, Path.GetFileNameWithoutExtension(fileName)))
            {
                stream.Dispose();
                return false;
            }

            _ownsStream = true;
            FullPath = Path.GetFullPath(fileName);
            return true;
        }

        /// <summary>
        /// Opens the store the stream holds; the stream stays the caller's and is written back by
        /// Save when the access allows writing. An empty stream opened for writing starts a new
        /// store. False when the stream holds no store.
        /// </summary>
        public bool Open(Stream stream, FileAccess access)
        {
            Close();
            return Open(stream, access, string.Empty);
        }

        private bool Open(Stream stream, FileAccess access, string rootName)
        {
            if (stream == null)
                return false;

            _nextRecordID = 1;
            DataFolder root;
            if (stream.Length == 0)
            {
                if ((access & FileAccess.Write) == 0)
                    return false;
                root = CreateRootFolder(rootName);
                Attach(root);
            }
            else
            {
                try
                {
                    stream.Position = 0;
                    using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true))
                    {
                        if (reader.ReadString() != FileSignature || reader.ReadInt32() > FileVersion)
                            return false;
                        root = ReadRecord(reader) as DataFolder;
                    }
                }
                catch (EndOfStreamException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }

                if (root == null)
                    return false;
            }

            RootFolder = root;
            _stream = stream;
            _access = access;
            return true;
        }

        /// <summary>
        /// Lets go of the store and its file; unsaved changes are dropped.
        /// </summary>
        public void Close()
        {
            if (_ownsStream)
                _stream?.Dispose();
            _stream = null;
            _ownsStream = false;
            RootFolder = null;
            FullPath = null;
        }

        /// <summary>
        /// Writes the whole store back to its file or stream. False when none is open or it was
        /// opened for reading only.
        /// </summary>
        public bool Save()
        {
            if (_stream == null || (_access & FileAccess.Write) == 0)
                return false;

            _stream.Position = 0;
            _stream.SetLength(0);
            using (BinaryWriter writer = new BinaryWriter(_stream, Encoding.UTF8, true))
            {
                writer.Write(FileSignature);
                writer.Write(FileVersion);
                WriteRecord(writer, RootFolder);
            }
            _stream.Flush();
            return true;
        }

        /// <summary>
        /// Puts the record in the folder under a new record ID, and returns that ID.
        /// </summary>
        public int AddRecord(DataFolder folder, DataRecord record)
        {
            record.RecordID = _nextRecordID;
            Attach(record);
            folder.Add(record);
            return record.RecordID;
        }

        /// <summary>
        /// The record of the ID anywhere in the store, or null.
        /// </summary>
        public DataRecord GetRecord(int recordID)
        {
            return FindRecord(RootFolder, recordID);
        }

        /// <summary>
        /// The record for an object type ID; IDs the store does not know give a plain record, and
        /// the folder ID a plain folder.
        /// </summary>
        protected virtual DataRecord CreateRecord(int objectType)
        {
            if (objectType == DataFolder.FolderObjectTypeID)
                return new DataFolder();
            return new DataRecord();
        }

        /// <summary>
        /// The top folder of a new store.
        /// </summary>
        protected virtual DataFolder CreateRootFolder(string name)
        {
            return new DataFolder(name);
        }

        private void Attach(DataRecord record)
        {
            record.DataManager = this;
            if (record.RecordID >= _nextRecordID)
                _nextRecordID = record.RecordID + 1;
            else if (record.RecordID == 0)
                record.RecordID = _nextRecordID++;
        }

        private static DataRecord FindRecord(DataFolder folder, int recordID)
        {
            if (folder == null)
                return null;
            if (folder.RecordID == recordID)
                return folder;
            foreach (DataRecord record in folder)
            {
                if (record.RecordID == recordID)
                    return record;
                DataRecord found = FindRecord(record as DataFolder, recordID);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static void WriteRecord(BinaryWriter writer, DataRecord record)
        {
            writer.Write(record.ObjectTypeID);
            writer.Write(record.RecordID);
            writer.Write(record.Name ?? string.Empty);
            writer.Write(record.AltStreamCount);
            foreach (DataRecord.AltStream stream in record.AltStreams)
            {
                writer.Write((byte)stream.Compression);
                writer.Write(stream.StoredData.Length);
                writer.Write(stream.StoredData);
            }

            DataFolder folder = record as DataFolder;
            writer.Write(folder != null);
            if (folder != null)
            {
                writer.Write(folder.Records.Count);
                foreach (DataRecord child in folder)
                    WriteRecord(writer, child);
            }
        }

        /// <summary>
        /// A folder's records are read even where the type ID gives no folder, and then dropped.
        /// </summary>
        private DataRecord ReadRecord(BinaryReader reader)
        {
            DataRecord record = CreateRecord(reader.ReadInt32());
            record.RecordID = reader.ReadInt32();
            record.Name = reader.ReadString();
            int streamCount = reader.ReadInt32();
            for (int i = 0; i < streamCount; i++)
            {
                RecordCompressionEnum compression = (RecordCompressionEnum)reader.ReadByte();
                byte[] data = reader.ReadBytes(reader.ReadInt32());
                DataRecord.AltStream stream = new DataRecord.AltStream(data, compression);
                stream.RecordID = record.RecordID;
                stream.DataLocation = i;
                record.AltStreams.Add(stream);
            }
            Attach(record);

            if (reader.ReadBoolean())
            {
                DataFolder folder = record as DataFolder;
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    DataRecord child = ReadRecord(reader);
                    folder?.Add(child);
                }
            }
            return record;
        }
    }
}
