using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Sync
{
    /// <summary>
    /// Defines the public sync server operations.
    /// </summary>
    public interface ISyncServer : IDisposable
    {
        /// <summary>
        /// Gets the document current sync value.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the sync value of the server copy</returns>
        Task<string> GetDocumentCurrentSyncValueAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Adds a new user document for syncing.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="documentType">Type of the document.</param>
        /// <param name="documentStreamProvider">Stream provider of the document data content.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task AddUserDocumentAsync(string userId, string documentType, Func<Stream> documentStreamProvider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes a user document from the sync server.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task DeleteUserDocumentAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document's current sync tokens.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected synchronize value of the document on the server.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the sync tokens</returns>
        Task<byte[]> GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document current metadata.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the metadata summary</returns>
        Task<string> GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document sync history of change-set metadata.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>history</returns>
        Task<IReadOnlyList<Tuple<string, string>>> GetDocumentSyncHistoryAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the sync tokens for a particular change set.
        /// </summary>
        /// <param name="targetDocumentId">The target document to which the change set applies.</param>
        /// <param name="fromSyncValue">From sync value.</param>
        /// <param name="toSyncValue">To sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the sync token blob</returns>
        Task<byte[]> GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the sync metadata for a particular change set.
        /// </summary>
        /// <param name="targetDocumentId">The target document to which the change set applies.</param>
        /// <param name="fromSyncValue">From sync value.</param>
        /// <param name="toSyncValue">To sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        Task<string> GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Pulls the document changes from the server.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="tokenBytes">The token bytes.</param>
        /// <param name="fromSyncValue">From sync value.</param>
        /// <param name="destinationStreamProvider">Destination stream provider to copy the change set data to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task PullChanges(string documentId, string expectedSyncValue, byte[] tokenBytes, string fromSyncValue, Func<Stream> destinationStreamProvider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Pushes the document changes to the server.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="changeSetStreamProvider">Stream provider of the change-set data to push to the server.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task PushChanges(string documentId, string expectedSyncValue, Func<Stream> changeSetStreamProvider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Checks with the server whether the given schema version is supported or not.
        /// </summary>
        /// <param name="documentSchemaVersion">The document schema version.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>true or false</returns>
        Task<bool> CanSyncDocument(string documentSchemaVersion, CancellationToken cancellationToken = default(CancellationToken));
    }
}
