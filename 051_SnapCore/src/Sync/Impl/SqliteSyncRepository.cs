/*
 * Stores synced documents in a SQLite database across three tables. Each document has one
 * UserDocument row naming its root and current sync values, LocalDocumentInfo rows holding data,
 * tokens and metadata per sync value, and LocalChangeSetInfo rows recording each applied step from
 * one sync value to the next. The static Create, Open and OpenOrCreate methods decide from whether
 * the file exists, and Create builds the tables for a new file. Each Async method runs its
 * synchronous counterpart as a task on the default scheduler. Add, delete and update take a
 * one-slot semaphore around their writes. Reads of the current version throw a concurrency
 * exception unless the caller's expected sync value is still the stored current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Snap.Core.Common;
using System.IO;
using SQLite.Net;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using SQLite.Net.Attributes;
using Snap.Core.IO;
using System.IO.Compression;
using SQLite.Net.Interop;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Instances come only from the static factory methods. All work goes through the one
    /// connection in _db, so a single instance is what the semaphore coordinates.
    /// </summary>
    public class SqliteSyncRepository : ISyncRepository, IDisposable
    {
        #region Instance Fields

        /// <summary>
        /// Shared by every method, synchronous and async. It is opened with DateTime values stored
        /// as ticks.
        /// </summary>
        private readonly SQLiteConnection _db;

        /// <summary>
        /// Never assigned in the shown constructor, so it keeps the default value,
        /// TaskCreationOptions.None, for every task started here.
        /// </summary>
        private readonly TaskCreationOptions _taskCreationOptions;

        /// <summary>
        /// The default scheduler runs the Async wrappers' work on thread-pool threads rather than
        /// the caller's thread.
        /// </summary>
        private readonly TaskScheduler _taskScheduler = TaskScheduler.Default;

        #endregion

        #region Constructors

        /// <summary>
        /// Resolves the SQLite platform from CoreIoc and opens or creates the file at path; it
        /// builds no tables itself.
        /// </summary>
        private SqliteSyncRepository(string path)
        {
            _db = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), path, storeDateTimeAsTicks: true);
            // SQLite enforces foreign keys only when they are switched on for each connection.
            // Without this, the cascades and references declared in CreateTables would be ignored.
            SQLiteConnectionExtensions.SetForeignKeysEnabled(_db, true);
        }

        #endregion

        /// <summary>
        /// Allows one holder at a time (initial count 1, maximum 1). It serialises the write
        /// transactions in AddUserDocument, DeleteUserDocument and UpdateCurrentDocument on this
        /// instance.
        /// </summary>
        private readonly SemaphoreSlim _updateDocumentTransSem = new SemaphoreSlim(1, 1);

        #region Interfaces

        #region IDisposable

        /// <summary>
        /// Closes the database connection through Dispose(true), and stops any finalizer from
        /// running afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ISyncRepository

        /// <summary>
        /// Pattern shared by every Async method: the token is passed to StartNew, so a cancellation
        /// before the task starts cancels it unrun. It is checked once more on entry, but the
        /// synchronous call that follows cannot be interrupted.
        /// </summary>
        public Task AddUserDocumentAsync(string userId, string documentType, IDocumentInfo documentInfo, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                AddUserDocument(userId, documentType, documentInfo);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task DeleteUserDocumentAsync(string documentId, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                DeleteUserDocument(documentId);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task<string> GetDocumentCurrentSyncValueAsync(string documentId, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return GetDocumentCurrentSyncValue(documentId);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task<byte[]> GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return GetDocumentCurrentTokens(documentId, expectedSyncValue);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task GetDocumentCurrentDataAsync(string documentId, string expectedSyncValue, Func<Stream> destinationStreamProvider, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                GetDocumentCurrentData(documentId, expectedSyncValue, destinationStreamProvider);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task<string> GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return GetDocumentCurrentMetadata(documentId, expectedSyncValue);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task UpdateCurrentDocumentAsync(IDocumentInfo documentInfo, IChangeSetInfo changeSetInfo, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                UpdateCurrentDocument(documentInfo, changeSetInfo);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task<IReadOnlyList<Tuple<string, string>>> GetDocumentSyncHistoryAsync(string documentId, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return GetDocumentSyncHistory(documentId);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        /// <summary>
        /// The change set bytes are read fully into memory first; the returned MemoryStream only
        /// wraps that array.
        /// </summary>
        public Task<Stream> GetChangeSetDataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew<Stream>(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return new MemoryStream(GetChangeSetData(targetDocumentId, fromSyncValue, toSyncValue));
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task<byte[]> GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return GetChangeSetTokens(targetDocumentId, fromSyncValue, toSyncValue);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        public Task<string> GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default)
        {
            return Task.Factory.StartNew(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                return GetChangeSetMetadata(targetDocumentId, fromSyncValue, toSyncValue);
            }, cancellationToken, _taskCreationOptions, _taskScheduler);
        }

        #endregion

        #endregion

        #region Instance Methods

        /// <summary>
        /// UserDocument and LocalDocumentInfo reference each other, and all foreign keys are
        /// DEFERRABLE INITIALLY DEFERRED, so they are checked at commit rather than per statement.
        /// That lets a transaction insert a UserDocument before the LocalDocumentInfo rows it
        /// points at.
        /// </summary>
        static void CreateTables(SQLiteConnection db)
        {
            // The two composite keys require both the root and the current sync value of a
            // document to exist as LocalDocumentInfo rows at commit. RESTRICT blocks deleting a
            // version that either key still points to.
            db.Execute(@"CREATE TABLE UserDocument (
                DocumentId VARCHAR NOT NULL, 
                DocumentType VARCHAR NOT NULL, 
                UserId VARCHAR NOT NULL, 
                RootDocumentSyncValue VARCHAR NOT NULL, 
                CurrentDocumentSyncValue VARCHAR NOT NULL,
                PRIMARY KEY(DocumentId),
                FOREIGN KEY(DocumentId, RootDocumentSyncValue) REFERENCES LocalDocumentInfo (DocumentId, SyncValue) ON DELETE RESTRICT DEFERRABLE INITIALLY DEFERRED,
                FOREIGN KEY(DocumentId, CurrentDocumentSyncValue) REFERENCES LocalDocumentInfo (DocumentId, SyncValue) ON DELETE RESTRICT DEFERRABLE INITIALLY DEFERRED
            )");

            // The key (DocumentId, SyncValue) stores at most one version per sync value. Deleting
            // the owning UserDocument cascades to these rows.
            db.Execute(@"CREATE TABLE LocalDocumentInfo (
                DocumentId VARCHAR NOT NULL, 
                SyncValue VARCHAR NOT NULL, 
                Data BLOB NOT NULL,
                Tokens BLOB NOT NULL,
                Metadata VARCHAR,
                PRIMARY KEY(DocumentId, SyncValue),
                FOREIGN KEY(DocumentId) REFERENCES UserDocument (DocumentId) ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED
            )");

            // The key (TargetDocumentId, FromSyncValue) allows only one change set leaving a given
            // sync value per document, so a second insert from the same value fails.
            db.Execute(@"CREATE TABLE LocalChangeSetInfo (
                TargetDocumentId VARCHAR NOT NULL, 
                FromSyncValue VARCHAR NOT NULL, 
                ToSyncValue VARCHAR NOT NULL, 
                Data BLOB NOT NULL,
                Tokens BLOB NOT NULL,
                Metadata VARCHAR,
                PRIMARY KEY(TargetDocumentId, FromSyncValue),
                FOREIGN KEY(TargetDocumentId) REFERENCES UserDocument (DocumentId) ON DELETE CASCADE DEFERRABLE INITIALLY DEFERRED
            )");
        }

        /// <summary>
        /// Returns null instead of opening when the file already exists. Otherwise the connection
        /// creates the file and the three tables are added.
        /// </summary>
        public static SqliteSyncRepository Create(string path)
        {
            bool exists = CoreIoc.Provider.Resolve<IFileStore>().Exists(path);
            if (exists)
            {
                return null;
            }

            var repository = new SqliteSyncRepository(path);
            CreateTables(repository._db);

            return repository;
        }

        /// <summary>
        /// Returns null when the file is missing. The schema is not checked, so the file is assumed
        /// to have been built by Create.
        /// </summary>
        public static SqliteSyncRepository Open(string path)
        {
            bool exists = CoreIoc.Provider.Resolve<IFileStore>().Exists(path);
            if (!exists)
            {
                return null;
            }

            var repository = new SqliteSyncRepository(path);

            return repository;
        }

        /// <summary>
        /// Create and Open repeat the existence check, so if the file appears or vanishes between
        /// the two checks the result is null.
        /// </summary>
        public static SqliteSyncRepository OpenOrCreate(string path)
        {
            bool exists = CoreIoc.Provider.Resolve<IFileStore>().Exists(path);
            if (!exists)
            {
                return Create(path);
            }

            return Open(path);
        }

        /// <summary>
        /// Only the managed connection is released, and only on the explicit Dispose path
        /// (disposing true).
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _db.Dispose();
            }
        }

        /// <summary>
        /// Registers a new document. Root and current sync values both start at
        /// documentInfo.SyncValue, and that first version is stored as its LocalDocumentInfo.
        /// </summary>
        public void AddUserDocument(string userId, string documentType, IDocumentInfo documentInfo)
        {
            // A null or empty userId is rejected before any lock or transaction is taken.
            if (string.IsNullOrEmpty(userId))
            {
                throw new SyncMiscException(SyncMiscExceptionReason.UserNotFound);
            }

            // Taken before the transaction and released in finally, so a failed insert still frees
            // the slot for other writers.
            _updateDocumentTransSem.Wait();
            try
            {
                // If an insert throws, for example a duplicate DocumentId hitting the primary key,
                // RunInTransaction rolls back both inserts and rethrows.
                _db.RunInTransaction(() =>
                {
                    var userDocument = new UserDocument
                    {
                        DocumentId = documentInfo.DocumentId,
                        DocumentType = documentType,
                        UserId = userId,
                        RootDocumentSyncValue = documentInfo.SyncValue,
                        CurrentDocumentSyncValue = documentInfo.SyncValue
                    };

                    // Inserted before its LocalDocumentInfo row; this only works because its
                    // foreign keys are deferred until commit.
                    _db.Insert(userDocument);
                    // The LocalDocumentInfo constructor reads the whole data stream into memory,
                    // inside the transaction and while the semaphore is held.
                    _db.Insert(new LocalDocumentInfo(documentInfo));
                });
            }
            finally
            {
                _updateDocumentTransSem.Release();
            }
        }

        /// <summary>
        /// Deletes only the UserDocument row. With foreign keys on, the cascade removes its
        /// LocalDocumentInfo and LocalChangeSetInfo rows. An unknown id deletes nothing and raises
        /// no error.
        /// </summary>
        public void DeleteUserDocument(string documentId)
        {
            string sql = @"DELETE FROM UserDocument WHERE DocumentId = ?";
            _updateDocumentTransSem.Wait();
            try
            {
                _db.ExecuteScalar<string>(sql, documentId);
            }
            finally
            {
                _updateDocumentTransSem.Release();
            }
        }

        /// <summary>
        /// Runs without the semaphore. For an unknown document, ExecuteScalar finds no row and null
        /// is returned.
        /// </summary>
        public string GetDocumentCurrentSyncValue(string documentId)
        {
            string sql = @"SELECT CurrentDocumentSyncValue FROM UserDocument WHERE DocumentId = ?";
            string currentSyncValue = _db.ExecuteScalar<string>(sql, documentId);
            return currentSyncValue;
        }

        /// <summary>
        /// The join, together with the second parameter, returns the tokens only while
        /// expectedSyncValue is still current. Example: stored current is B and the caller passes
        /// A, so no row matches, null comes back and a concurrency exception is thrown.
        /// </summary>
        public byte[] GetDocumentCurrentTokens(string documentId, string expectedSyncValue)
        {
            string sql = @"SELECT LocalDocumentInfo.Tokens
                FROM UserDocument
                INNER JOIN LocalDocumentInfo ON LocalDocumentInfo.DocumentId = UserDocument.DocumentId AND LocalDocumentInfo.SyncValue = UserDocument.CurrentDocumentSyncValue
                WHERE UserDocument.DocumentId = ? AND UserDocument.CurrentDocumentSyncValue = ?";

            byte[] tokens = _db.ExecuteScalar<byte[]>(sql, documentId, expectedSyncValue);
            if (tokens == null)
            {
                throw new SyncConcurrencyException($"The document was not found. It may have been deleted or {nameof(UserDocument.CurrentDocumentSyncValue)} may have been changed by another process.");
            }

            return tokens;
        }

        /// <summary>
        /// Applies the same expected-value check as GetDocumentCurrentTokens. The destination
        /// stream is requested only after the data is found, and is disposed after writing, so this
        /// method owns whatever the provider returns.
        /// </summary>
        public void GetDocumentCurrentData(string documentId, string expectedSyncValue, Func<Stream> destinationStreamProvider)
        {
            string sql = @"SELECT LocalDocumentInfo.Data
                FROM UserDocument
                INNER JOIN LocalDocumentInfo ON LocalDocumentInfo.DocumentId = UserDocument.DocumentId AND LocalDocumentInfo.SyncValue = UserDocument.CurrentDocumentSyncValue
                WHERE UserDocument.DocumentId = ? AND UserDocument.CurrentDocumentSyncValue = ?";

            byte[] data = _db.ExecuteScalar<byte[]>(sql, documentId, expectedSyncValue);
            if (data == null)
            {
                throw new SyncConcurrencyException($"The document was not found. It may have been deleted or {nameof(UserDocument.CurrentDocumentSyncValue)} may have been changed by another process.");
            }

            using (var destinationStream = destinationStreamProvider())
            {
                destinationStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Metadata is a nullable column, so a current version stored with null metadata throws the
        /// same exception as a sync value mismatch.
        /// </summary>
        public string GetDocumentCurrentMetadata(string documentId, string expectedSyncValue)
        {
            string sql = @"SELECT LocalDocumentInfo.Metadata
                FROM UserDocument
                INNER JOIN LocalDocumentInfo ON LocalDocumentInfo.DocumentId = UserDocument.DocumentId AND LocalDocumentInfo.SyncValue = UserDocument.CurrentDocumentSyncValue
                WHERE UserDocument.DocumentId = ? AND UserDocument.CurrentDocumentSyncValue = ?";

            string metadata = _db.ExecuteScalar<string>(sql, documentId, expectedSyncValue);
            if (metadata == null)
            {
                throw new SyncConcurrencyException($"Metadata for the document was not found. It may have been deleted or {nameof(UserDocument.CurrentDocumentSyncValue)} may have been changed by another process.");
            }

            return metadata;
        }

        /// <summary>
        /// Moves a document from its current version to documentInfo and records changeSetInfo as
        /// the step. The checks run first, outside the semaphore. The transaction then re-checks
        /// the current value in its UPDATE, so a writer that commits in between is still detected.
        /// </summary>
        public void UpdateCurrentDocument(IDocumentInfo documentInfo, IChangeSetInfo changeSetInfo)
        {
            // For an unknown document the current value is null, so Equals returns false and a
            // concurrency exception is thrown before anything else.
            if (!changeSetInfo.FromSyncValue.Equals(GetDocumentCurrentSyncValue(documentInfo.DocumentId)))
            {
                throw new SyncConcurrencyException($"Change set from sync value does not equal document info current sync value");
            }

            if (!changeSetInfo.ToSyncValue.Equals(documentInfo.SyncValue))
            {
                throw new SyncConcurrencyException($"Change set to sync value does not equal the document info sync value");
            }

            if (!documentInfo.DocumentId.Equals(changeSetInfo.TargetDocumentId))
            {
                throw new SyncChangesetException(documentInfo.DocumentId, SyncChangesetExceptionReason.ChangesetDocumentIdMismatch);
            }

            var userDocument = _db.Get<UserDocument>(ud => ud.DocumentId == documentInfo.DocumentId);

            // validate that the change set info from value matches current syncValue in db.
            string currentSyncValueInDb = GetDocumentCurrentSyncValue(documentInfo.DocumentId);
            if (!changeSetInfo.FromSyncValue.Equals(currentSyncValueInDb))
            {
                throw new SyncConcurrencyException($"Change set from sync value does not equal document info current sync value");
            }

            // Once a document has moved past its root, its current version must be the ToSyncValue
            // of some stored change set. Example: root R, current C and a stored change set R to
            // C, so a new change set C to D passes.
            if (userDocument.RootDocumentSyncValue != userDocument.CurrentDocumentSyncValue)
            {
                if (_db.ExecuteScalar<int>("SELECT EXISTS (SELECT 1 FROM LocalChangeSetInfo WHERE TargetDocumentId = ? AND ToSyncValue = ? )", userDocument.DocumentId, changeSetInfo.FromSyncValue) == 0)
                {
                    throw new SyncConcurrencyException($"Change set stages off deleted change set (another change set was likely applied by another process)");
                }
            }

            try
            {
                _updateDocumentTransSem.Wait();

                _db.RunInTransaction(() =>
                {
                    // Any failure here becomes a concurrency exception, whether a duplicate
                    // (DocumentId, SyncValue) key or an error while the constructor reads the data
                    // stream. Throwing inside RunInTransaction rolls back the whole update.
                    bool insertLocalDocumentInfo = false;
                    try
                    {
                        _db.Insert(new LocalDocumentInfo(documentInfo));
                        insertLocalDocumentInfo = true;
                    }
                    catch (Exception)
                    {
                    }

                    if (!insertLocalDocumentInfo)
                    {
                        throw new SyncConcurrencyException($"Failed to insert to sqlite db due to constraint issues");
                    }

                    // The previous current value serves both as the optimistic-concurrency guard
                    // in the UPDATE and as the version to delete afterwards.
                    string deleteLocalDocInfoSyncValue = userDocument.CurrentDocumentSyncValue;

                    // The WHERE clause on the old current value makes this a compare-and-set: if
                    // another writer already moved it, zero rows change.
                    int rowsUpdated = _db.Execute("UPDATE UserDocument SET CurrentDocumentSyncValue = ? WHERE DocumentId = ? AND CurrentDocumentSyncValue = ?",
                        documentInfo.SyncValue, documentInfo.DocumentId, deleteLocalDocInfoSyncValue);

                    if (rowsUpdated != 1)
                    {
                        throw new SyncConcurrencyException($"Unable to update document because {nameof(UserDocument.CurrentDocumentSyncValue)} was changed by another process");
                    }

                    userDocument.CurrentDocumentSyncValue = documentInfo.SyncValue;

                    // Every version but the root and the current one is discarded. Example: root
                    // R, current C, new D, so C's row is deleted and R's kept; when the current
                    // value was R, nothing is deleted. The delete follows the UPDATE, so by commit
                    // no UserDocument key still points to the removed row.
                    if (userDocument.RootDocumentSyncValue != deleteLocalDocInfoSyncValue)
                    {
                        _db.Execute("DELETE FROM LocalDocumentInfo WHERE DocumentId = ? AND SyncValue = ?",
                            documentInfo.DocumentId, deleteLocalDocInfoSyncValue);
                    }

                    // A change set leaving the same FromSyncValue already stored breaks the
                    // (TargetDocumentId, FromSyncValue) key. That failure also becomes a
                    // concurrency exception and undoes the steps above.
                    bool insertLocalChangeSetInfo = false;
                    try
                    {
                        _db.Insert(new LocalChangeSetInfo(changeSetInfo));
                        insertLocalChangeSetInfo = true;
                    }
                    catch (Exception)
                    {
                    }

                    if (!insertLocalChangeSetInfo)
                    {
                        throw new SyncConcurrencyException($"Failed to insert to sqlite db due to constraint issues");
                    }
                });
            }
            finally
            {
                _updateDocumentTransSem.Release();
            }
        }

        /// <summary>
        /// Returns (FromSyncValue, ToSyncValue) pairs in rowid order; the selected Metadata is
        /// dropped. An unknown document gives an empty list.
        /// </summary>
        public IReadOnlyList<Tuple<string, string>> GetDocumentSyncHistory(string documentId)
        {
            string sql = @"SELECT LocalChangeSetInfo.FromSyncValue, LocalChangeSetInfo.ToSyncValue, LocalChangeSetInfo.Metadata
                FROM UserDocument
                INNER JOIN LocalChangeSetInfo ON LocalChangeSetInfo.TargetDocumentId = UserDocument.DocumentId
                WHERE UserDocument.DocumentId = ?
                ORDER BY LocalChangeSetInfo.rowid";

            // Rows are built through the parameterless LocalChangeSetInfo constructor, so
            // PopulateData does not run and no data stream is needed.
            var results = _db.Query<LocalChangeSetInfo>(sql, documentId)
                .Select(changeSetInfo => new Tuple<string, string>(changeSetInfo.FromSyncValue, changeSetInfo.ToSyncValue))
                .ToList();

            return results;
        }

        /// <summary>
        /// All three keys must match one stored change set. No match gives null and a
        /// ChangesetNullData exception.
        /// </summary>
        public byte[] GetChangeSetData(string targetDocumentId, string fromSyncValue, string toSyncValue)
        {
            string sql = "SELECT Data FROM LocalChangeSetInfo WHERE TargetDocumentId = ? AND FromSyncValue = ? AND ToSyncValue = ?";
            byte[] data = _db.ExecuteScalar<byte[]>(sql, targetDocumentId, fromSyncValue, toSyncValue);
            if (data == null)
            {
                throw new SyncChangesetException(targetDocumentId, SyncChangesetExceptionReason.ChangesetNullData);
            }

            return data;
        }

        public byte[] GetChangeSetTokens(string targetDocumentId, string fromSyncValue, string toSyncValue)
        {
            string sql = "SELECT Tokens FROM LocalChangeSetInfo WHERE TargetDocumentId = ? AND FromSyncValue = ? AND ToSyncValue = ?";
            byte[] data = _db.ExecuteScalar<byte[]>(sql, targetDocumentId, fromSyncValue, toSyncValue);
            if (data == null)
            {
                throw new SyncChangesetException(targetDocumentId, SyncChangesetExceptionReason.ChangesetNullData);
            }

            return data;
        }

        /// <summary>
        /// Only a null result throws, whether from a missing row or null metadata; an empty string
        /// is returned as it is.
        /// </summary>
        public string GetChangeSetMetadata(string targetDocumentId, string fromSyncValue, string toSyncValue)
        {
            string sql = "SELECT Metadata FROM LocalChangeSetInfo WHERE TargetDocumentId = ? AND FromSyncValue = ? AND ToSyncValue = ?";
            string data = _db.ExecuteScalar<string>(sql, targetDocumentId, fromSyncValue, toSyncValue);
            if (data == null)
            {
                throw new SyncChangesetException(targetDocumentId, SyncChangesetExceptionReason.ChangesetMetadataNullOrEmpty);
            }

            return data;
        }

        #endregion

        #region Nested Interfaces

        /// <summary>
        /// Row type for the UserDocument table. AddUserDocument sets RootDocumentSyncValue once;
        /// UpdateCurrentDocument advances CurrentDocumentSyncValue.
        /// </summary>
        class UserDocument
        {
            #region Constructors

            public UserDocument() { }

            #endregion

            #region Instance Properties

            public string DocumentId { get; set; }

            public string DocumentType { get; set; }

            public string UserId { get; set; }

            public string RootDocumentSyncValue { get; set; }

            public string CurrentDocumentSyncValue { get; set; }

            #endregion
        }

        /// <summary>
        /// Row type for LocalDocumentInfo. The copy constructor turns the caller's stream into
        /// stored bytes; the parameterless one is used when rows are read back, leaving
        /// DataStreamProvider unset.
        /// </summary>
        public class LocalDocumentInfo : IDocumentInfo
        {
            #region Constructors

            public LocalDocumentInfo() { }

            public LocalDocumentInfo(IDocumentInfo documentInfo)
            {
                DocumentId = documentInfo.DocumentId;
                SyncValue = documentInfo.SyncValue;
                DataStreamProvider = documentInfo.DataStreamProvider;
                Tokens = documentInfo.Tokens;
                Metadata = documentInfo.Metadata;

                PopulateData();
            }

            #endregion

            #region IDocumentInfo

            public byte[] Data { get; set; }

            public string DocumentId { get; set; }

            public string SyncValue { get; set; }

            public byte[] Tokens { get; set; }

            public string Metadata { get; set; }

            /// <summary>
            /// Excluded from the table by [Ignore]; the stored content lives in Data instead.
            /// </summary>
            [Ignore]
            public Func<Stream> DataStreamProvider { get; set; }

            /// <summary>
            /// Calls the provider once, buffers the entire stream into Data and disposes the stream
            /// it was given.
            /// </summary>
            public void PopulateData()
            {
                using (var dataStream = DataStreamProvider())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        dataStream.CopyTo(memoryStream);
                        Data = memoryStream.ToArray();
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Row type for LocalChangeSetInfo. Like LocalDocumentInfo, the copy constructor reads the
        /// change set's stream fully into Data.
        /// </summary>
        public class LocalChangeSetInfo : IChangeSetInfo
        {
            #region Constructors

            public LocalChangeSetInfo()
            {
            }

            public LocalChangeSetInfo(IChangeSetInfo changeSetInfo)
            {
                TargetDocumentId = changeSetInfo.TargetDocumentId;
                FromSyncValue = changeSetInfo.FromSyncValue;
                ToSyncValue = changeSetInfo.ToSyncValue;
                DataStreamProvider = changeSetInfo.DataStreamProvider;
                Tokens = changeSetInfo.Tokens;
                Metadata = changeSetInfo.Metadata;

                PopulateData();
            }

            #endregion

            #region IChangeSetInfo

            public byte[] Data { get; set; }

            public string TargetDocumentId { get; set; }

            public string FromSyncValue { get; set; }

            public string ToSyncValue { get; set; }

            public byte[] Tokens { get; set; }

            public string Metadata { get; set; }

            [Ignore]
            public Func<Stream> DataStreamProvider { get; set; }

            /// <summary>
            /// Calls the provider once, buffers the whole stream in memory and disposes it
            /// afterwards.
            /// </summary>
            public void PopulateData()
            {
                using (var dataStream = DataStreamProvider())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        dataStream.CopyTo(memoryStream);
                        Data = memoryStream.ToArray();
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
