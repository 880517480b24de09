/*
 * Carries out server-side document sync over an ISyncRepository: the read-only queries pass
 * straight through to the repository, while adding, pulling and pushing a document work on local
 * temporary files. Each of those three operations resolves the file store and temp directory from
 * CoreIoc, picks random temp paths, inflates compressed data into a local page set file and opens
 * it as a PageSet. The temp files are deleted in a finally block whether the operation succeeds or
 * fails. Schema versions are checked against SnapVersions.PageSetSchemaVersion, and sync value
 * strings act as optimistic concurrency stamps between client and repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Implements ISyncServer on top of one repository, which the server owns and disposes.
    /// </summary>
    public class SnapSyncServer : ISyncServer
    {
        /// <summary>
        /// Shared by every method and released only by Dispose(bool disposing), so the server must
        /// not be used after Dispose.
        /// </summary>
        private readonly ISyncRepository _syncRepository;

        public SnapSyncServer(ISyncRepository syncRepository)
        {
            _syncRepository = syncRepository;
        }

        /// <summary>
        /// Standard dispose pattern: the managed cleanup runs in Dispose(true), and finalization is
        /// suppressed afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public Task<string> GetDocumentCurrentSyncValueAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _syncRepository.GetDocumentCurrentSyncValueAsync(documentId, cancellationToken);
        }

        /// <summary>
        /// Uploads a new document: inflates the client's compressed page set, checks its schema,
        /// captures tokens and metadata, clears sync data, recompresses the file and hands it to
        /// the repository as a DocumentInfo.
        /// </summary>
        public async Task AddUserDocumentAsync(string userId, string documentType, Func<Stream> documentStreamProvider, CancellationToken cancellationToken = default(CancellationToken))
        {
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var tempDir = CoreIoc.Provider.Resolve<IAppPaths>().TempDir;

            // Random names keep concurrent calls from colliding in the shared temp directory; both
            // paths are deleted in the finally block even if they were never created.
            var pageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());
            var compressedPageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());

            try
            {
                // The provider is invoked once here, and its stream is disposed as soon as it has
                // been inflated to disk.
                using (var dataStream = documentStreamProvider.Invoke())
                {
                    SyncUtilities.InflateFile(dataStream, pageSetPath);
                }

                var pageSetDescriptor = new LocalPageSetDescriptor(pageSetPath);

                // CanSyncDocument requires an exact version match, so a page set whose schema is
                // older or newer than the server's is rejected before it is opened as a PageSet.
                if (!(await CanSyncDocument(pageSetDescriptor.SchemaVersion.ToString(), cancellationToken)))
                    throw new SyncOutdatedClientException("The client is using an outdated version of the schema and must update before syncing");

                var documentInfo = new DocumentInfo();

                using (var pageSet = new PageSet(pageSetPath, null, null))
                {
                    // Tokens, sync value and metadata are all read before SyncData.Clear runs, so
                    // they describe the page set as the client sent it.
                    var tokens = pageSet.GetSyncableItemTokens().ToArray();
                    var serializedTokens = SyncableItemTokenSerialization.SerializeTokens(tokens);
                    var deflatedTokens = SyncableItemTokenSerialization.Deflate(serializedTokens);

                    documentInfo.DocumentId = pageSet.UniqueId.ToString();
                    documentInfo.SyncValue = pageSet.SyncValue.ToString();
                    documentInfo.Tokens = deflatedTokens;
                    documentInfo.Metadata = GetSerializedMetadata(pageSet);

                    pageSet.Execute(SyncData.Clear);

                    // Make sure the db has fully closed before deflating the page set file in preparation to add the document to the repository
                    // Otherwise the process could fail with access violations
                    pageSet.ExecuteClosed(() => { });
                }

                // This runs after the using block has disposed the PageSet, so the file is no
                // longer held open while it is compressed.
                SyncUtilities.DeflateFile(pageSetPath, compressedPageSetPath, false);

                // The provider opens the compressed file only when the repository asks for it; the
                // file still exists then because the repository call is awaited before the finally
                // block deletes it.
                documentInfo.DataStreamProvider = () => new FileStream(compressedPageSetPath, FileMode.Open);

                await _syncRepository.AddUserDocumentAsync(userId, documentType, documentInfo, cancellationToken);
            }
            finally
            {
                fileStore.TryDeleteFile(compressedPageSetPath);
                fileStore.TryDeleteFile(pageSetPath);
            }
        }

        public async Task DeleteUserDocumentAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken))
        {
            await _syncRepository.DeleteUserDocumentAsync(documentId, cancellationToken);
        }

        /// <summary>
        /// Pass-through; the repository receives the expected sync value alongside the document id.
        /// </summary>
        public Task<byte[]> GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _syncRepository.GetDocumentCurrentTokensAsync(documentId, expectedSyncValue, cancellationToken);
        }

        public Task<string> GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _syncRepository.GetDocumentCurrentMetadataAsync(documentId, expectedSyncValue, cancellationToken);
        }

        public Task<IReadOnlyList<Tuple<string, string>>> GetDocumentSyncHistoryAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _syncRepository.GetDocumentSyncHistoryAsync(documentId, cancellationToken);
        }

        public Task<byte[]> GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _syncRepository.GetChangeSetTokensAsync(targetDocumentId, fromSyncValue, toSyncValue, cancellationToken);
        }

        public Task<string> GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken))
        {
            return _syncRepository.GetChangeSetMetadataAsync(targetDocumentId, fromSyncValue, toSyncValue, cancellationToken);
        }

        /// <summary>
        /// Builds a change set for a client: it downloads the current document, verifies the
        /// expected sync value, diffs the client's tokens from fromSyncValueString up to the
        /// document's current sync value, and writes the result, compressed, into the destination
        /// stream.
        /// </summary>
        public async Task PullChanges(string documentId, string expectedDocumentSyncValue, byte[] tokenBytes, string fromSyncValueString, Func<Stream> destinationStreamProvider, CancellationToken cancellationToken = default(CancellationToken))
        {
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var tempDir = CoreIoc.Provider.Resolve<IAppPaths>().TempDir;

            var compressedPageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());
            var pageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());
            var changeSetPath = Path.Combine(tempDir, Path.GetRandomFileName());

            try
            {
                // FileMode.CreateNew throws if the path already exists; the random file name makes
                // that a collision case only.
                await _syncRepository.GetDocumentCurrentDataAsync(documentId, expectedDocumentSyncValue, () => new FileStream(compressedPageSetPath, FileMode.CreateNew), cancellationToken);

                // Cancellation is checked between each expensive step, and the finally block still
                // removes whatever temp files exist.
                cancellationToken.ThrowIfCancellationRequested();

                SyncUtilities.InflateFile(compressedPageSetPath, pageSetPath);

                cancellationToken.ThrowIfCancellationRequested();

                var pageSetDescriptor = new LocalPageSetDescriptor(pageSetPath);

                // Only a newer stored schema is rejected here; an older stored page set is still
                // allowed to be read for a pull.
                if (pageSetDescriptor.SchemaVersion > SnapVersions.PageSetSchemaVersion)
                    throw new SyncOutdatedClientException("The page set from the repository has a higher schema version than the client and server");

                using (var pageSet = new PageSet(pageSetPath, null, null))
                {
                    // Ordinal string comparison of the stored sync value with the client's
                    // expectation; any difference, even one in formatting, raises a concurrency
                    // error.
                    if (!pageSet.SyncValue.ToString().Equals(expectedDocumentSyncValue))
                        throw new SyncConcurrencyException("Pull: Document sync value does not equal expected sync value");

                    // A client from-value that cannot be parsed is reported as a parse failure
                    // rather than a concurrency error.
                    if (!SyncValue.TryParse(fromSyncValueString, out SyncValue fromSyncValue))
                        throw new SyncMiscException(SyncMiscExceptionReason.SyncValueParse);

                    // Reverses the Serialize-then-Deflate encoding used when tokens are stored, so
                    // tokenBytes must be in that same format.
                    var serializedTokens = SyncableItemTokenSerialization.Inflate(tokenBytes);
                    var tokens = SyncableItemTokenSerialization.DeserializeTokens(serializedTokens);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Writes the change set to changeSetPath. Its range runs from the client's
                    // value to the page set's current sync value, and the three trailing string
                    // arguments are passed empty.
                    PageSet.ChangeSet.Factory(changeSetPath, pageSet, tokens, fromSyncValue, pageSet.SyncValue, string.Empty, string.Empty, string.Empty);

                    cancellationToken.ThrowIfCancellationRequested();

                    // The destination stream is obtained and disposed here, so the caller's
                    // provider must hand back a new, writable stream.
                    using (var stream = destinationStreamProvider())
                    {
                        SyncUtilities.DeflateFile(changeSetPath, stream, true);
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // Make sure the db has fully closed before deleting the page set file in preparation to pull deltas
                    // Otherwise the process could fail with access violations
                    pageSet.ExecuteClosed(() => { });
                }
            }
            finally
            {
                fileStore.TryDeleteFile(compressedPageSetPath);
                fileStore.TryDeleteFile(pageSetPath);
                fileStore.TryDeleteFile(changeSetPath);
            }
        }

        /// <summary>
        /// Applies a client change set to the stored document: it downloads and inflates both
        /// files, checks schema, sync value and document id, applies the changes, then stores the
        /// updated document together with the change set in a single repository call.
        /// </summary>
        public async Task PushChanges(string documentId, string expectedDocumentSyncValue, Func<Stream> changeSetStreamProvider, CancellationToken cancellationToken = default(CancellationToken))
        {
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var tempDir = CoreIoc.Provider.Resolve<IAppPaths>().TempDir;

            var pageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());
            var changeSetPath = Path.Combine(tempDir, Path.GetRandomFileName());
            // Two compressed paths are used: one for the page set as downloaded and one for the
            // recompressed page set after the changes are applied.
            var initialCompressedPageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());
            var compressedPageSetPath = Path.Combine(tempDir, Path.GetRandomFileName());

            try
            {
                await _syncRepository.GetDocumentCurrentDataAsync(documentId, expectedDocumentSyncValue, () => new FileStream(initialCompressedPageSetPath, FileMode.CreateNew), cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                SyncUtilities.InflateFile(initialCompressedPageSetPath, pageSetPath);

                cancellationToken.ThrowIfCancellationRequested();

                // The provider is invoked here and again later by the repository through
                // ChangeSetInfo.DataStreamProvider, so it must be able to supply the stream more
                // than once.
                using (var stream = changeSetStreamProvider.Invoke())
                {
                    SyncUtilities.InflateFile(stream, changeSetPath);
                }

                cancellationToken.ThrowIfCancellationRequested();

                var changeSetDescriptor = new LocalPageSetDescriptor(changeSetPath);

                // The incoming change set must match the server schema exactly, while the stored
                // page set only needs to be no newer than it.
                if (!(await CanSyncDocument(changeSetDescriptor.SchemaVersion.ToString(), cancellationToken)))
                    throw new SyncOutdatedClientException("The client is using an outdated version of the schema and must update before syncing");

                var pageSetDescriptor = new LocalPageSetDescriptor(pageSetPath);

                if (pageSetDescriptor.SchemaVersion > SnapVersions.PageSetSchemaVersion)
                    throw new SyncOutdatedClientException("The page set from the repository has a higher schema version than the client and server");

                // When the stored page set has an older schema, it is opened once on its own,
                // stamped with the expected sync value, and fully closed before the main open
                // below.
                if (pageSetDescriptor.SchemaVersion < SnapVersions.PageSetSchemaVersion)
                {
                    using (var tempPageSet = new PageSet(pageSetPath, null, null))
                    {
                        SyncValue.TryParse(expectedDocumentSyncValue, out SyncValue curSyncValue);

                        tempPageSet.UpdateSyncValue(curSyncValue);

                        tempPageSet.ExecuteClosed(() => { });
                    }
                }

                using (var changeSet = PageSet.ChangeSet.Open(changeSetPath))
                using (var pageSet = new PageSet(pageSetPath, null, null))
                {
                    // Optimistic concurrency check: the change set must have been built from
                    // exactly the sync value the document holds now.
                    if (!changeSet.FromSyncValue.Equals(pageSet.SyncValue))
                        throw new SyncConcurrencyException("The change set from sync value does not equal the current page set sync value");

                    // Guid.Parse throws a FormatException if the change set's target id is not a
                    // GUID; otherwise ids from other documents are rejected.
                    if (!Guid.Parse(changeSet.TargetIdentifier.UniqueId).Equals(pageSet.UniqueId))
                        throw new SyncChangesetException(documentId, SyncChangesetExceptionReason.ChangesetDocumentIdMismatch);

                    cancellationToken.ThrowIfCancellationRequested();

                    // The order matters: the changes are applied, sync data is cleared, and only
                    // then are tokens taken, so the stored tokens reflect the updated document.
                    changeSet.ApplyTo(pageSet);

                    cancellationToken.ThrowIfCancellationRequested();

                    pageSet.Execute(SyncData.Clear);

                    cancellationToken.ThrowIfCancellationRequested();

                    var pageSetTokens = pageSet.GetSyncableItemTokens().ToArray();
                    var serializedTokens = SyncableItemTokenSerialization.SerializeTokens(pageSetTokens);
                    var deflatedTokens = SyncableItemTokenSerialization.Deflate(serializedTokens);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Make sure the db has fully closed before deflating the page set file in preparation to update the repository
                    // Otherwise the process could fail with access violations
                    pageSet.ExecuteClosed(() =>
                    {
                        SyncUtilities.DeflateFile(pageSetPath, compressedPageSetPath, false);
                    });

                    cancellationToken.ThrowIfCancellationRequested();

                    // Metadata is read from the still-live PageSet object after the closed-state
                    // run.
                    var documentSerializedMetadata = GetSerializedMetadata(pageSet);

                    var changeSetTokens = changeSet.GetChangeSetSyncableItemTokens().ToArray();
                    var serializedChangeSetTokens = SyncableItemTokenSerialization.SerializeTokens(changeSetTokens);
                    var deflatedChangeSetTokens = SyncableItemTokenSerialization.Deflate(serializedChangeSetTokens);

                    cancellationToken.ThrowIfCancellationRequested();

                    // Uses the change set overload, whose name differs from the page set overload
                    // only in a capital D.
                    var changeSetSerializedMetadata = GetSerializedMetaData(changeSet);

                    var documentInfo = new DocumentInfo
                    {
                        DocumentId = pageSet.UniqueId.ToString(),
                        SyncValue = pageSet.SyncValue.ToString(),
                        DataStreamProvider = () => new FileStream(compressedPageSetPath, FileMode.Open),
                        Tokens = deflatedTokens,
                        Metadata = documentSerializedMetadata
                    };

                    // DataStreamProvider is the caller's original compressed upload, not the
                    // inflated change set file on disk.
                    var changeSetInfo = new ChangeSetInfo
                    {
                        TargetDocumentId = changeSet.TargetIdentifier.UniqueId,
                        FromSyncValue = changeSet.FromSyncValue.ToString(),
                        ToSyncValue = changeSet.ToSyncValue.ToString(),
                        DataStreamProvider = changeSetStreamProvider,
                        Tokens = deflatedChangeSetTokens,
                        Metadata = changeSetSerializedMetadata
                    };

                    // The document and change set are stored together; the document's provider
                    // still points at compressedPageSetPath, which exists until the finally block
                    // runs.
                    await _syncRepository.UpdateCurrentDocumentAsync(documentInfo, changeSetInfo, cancellationToken);

                    // Make sure the db has fully closed before deleting the page set and changeset files
                    // Otherwise the process could fail with access violations
                    pageSet.ExecuteClosed(() => { });
                    changeSet.ExecuteClosed(() => { });
                }
            }
            finally
            {
                fileStore.TryDeleteFile(initialCompressedPageSetPath);
                fileStore.TryDeleteFile(compressedPageSetPath);
                fileStore.TryDeleteFile(pageSetPath);
                fileStore.TryDeleteFile(changeSetPath);
            }
        }

        /// <summary>
        /// new Version throws on null or malformed input, and Version equality compares every
        /// component, so "1.2" does not equal "1.2.0": the build field is -1 in the first and 0 in
        /// the second. Task.FromResult means the result is already complete, so the await adds no
        /// delay.
        /// </summary>
        public async Task<bool> CanSyncDocument(string documentVersion, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();

            return await Task.FromResult(new Version(documentVersion) == SnapVersions.PageSetSchemaVersion);
        }

        /// <summary>
        /// Only managed disposal happens here; the repository is disposed when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _syncRepository.Dispose();
            }
        }

        /// <summary>
        /// Serializes the page set's content identifier, content version, friendly name and
        /// description as JSON.
        /// </summary>
        private static string GetSerializedMetadata(PageSet pageSet)
        {
            return JsonConvert.SerializeObject(new DocumentInfoMetadata(pageSet));
        }

        private static string GetSerializedMetaData(PageSet.ChangeSet changeSet)
        {
            return JsonConvert.SerializeObject(new ChangeSetMetadata(changeSet));
        }

        /// <summary>
        /// Mutable carrier passed to the repository; DataStreamProvider lets the repository open
        /// the document data when it needs it.
        /// </summary>
        private class DocumentInfo : IDocumentInfo
        {
            public string DocumentId { get; set; }
            public string SyncValue { get; set; }
            public Func<Stream> DataStreamProvider { get; set; }
            public byte[] Tokens { get; set; }
            public string Metadata { get; set; }
        }

        /// <summary>
        /// JSON shape of a document's metadata; the parameterless constructor lets it be built
        /// without a PageSet.
        /// </summary>
        private class DocumentInfoMetadata
        {
            public DocumentInfoMetadata() { }

            public DocumentInfoMetadata(PageSet pageSet)
            {
                ContentIdentifier = pageSet.ContentIdentifier;
                ContentVersion = pageSet.ContentVersion;
                // The page set's FriendlyName is stored under the name Title.
                Title = pageSet.FriendlyName;
                Description = pageSet.Description;
            }

            public string ContentIdentifier { get; set; }
            public string ContentVersion { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Describes one pushed change set: its target document, its from and to sync values, the
        /// compressed data, tokens and JSON metadata.
        /// </summary>
        private class ChangeSetInfo : IChangeSetInfo
        {
            public string TargetDocumentId { get; set; }
            public string FromSyncValue { get; set; }
            public string ToSyncValue { get; set; }
            public Func<Stream> DataStreamProvider { get; set; }
            public byte[] Tokens { get; set; }
            public string Metadata { get; set; }
        }

        /// <summary>
        /// JSON shape of a change set's title, author and device, serialized by
        /// GetSerializedMetaData.
        /// </summary>
        private class ChangeSetMetadata
        {
            public ChangeSetMetadata() { }

            public ChangeSetMetadata(PageSet.ChangeSet changeSet)
            {
                Title = changeSet.Title;
                Author = changeSet.Author;
                Device = changeSet.Device;
            }

            public string Title { get; set; }
            public string Author { get; set; }
            public string Device { get; set; }
        }
    }
}
