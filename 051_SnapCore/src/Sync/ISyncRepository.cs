using Snap.Core.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Sync
{
    /// <summary>
    /// Defines operations on sync server data store.
    /// </summary>
    public interface ISyncRepository : IDisposable
    {
        /// <summary>
        /// Add a new user document to the sync repository.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="documentType">Type of the document.</param>
        /// <param name="documentInfo">The provider of the document info and data streams.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task AddUserDocumentAsync(string userId, string documentType,IDocumentInfo documentInfo, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete a user document from the sync repository.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task DeleteUserDocumentAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document current sync value.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the sync value</returns>
        Task<string> GetDocumentCurrentSyncValueAsync(string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document current list of sync tokens
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the sync document tokens</returns>
        Task<byte[]> GetDocumentCurrentTokensAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get's the document current data contents.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="destinationStreamProvider">Provides the destination stream to which the document data should be written.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task GetDocumentCurrentDataAsync(string documentId, string expectedSyncValue, Func<Stream> destinationStreamProvider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document current metadata.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        Task<string> GetDocumentCurrentMetadataAsync(string documentId, string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Perform an update to the current document.
        /// </summary>
        /// <param name="documentInfo">The documentInfo.</param>
        /// <param name="changeSetInfo">The update info.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        Task UpdateCurrentDocumentAsync(IDocumentInfo documentInfo, IChangeSetInfo changeSetInfo, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document sync history.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>a list of all the past changes</returns>
        Task<IReadOnlyList<Tuple<string, string>>> GetDocumentSyncHistoryAsync(
            string documentId,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the change set data.
        /// </summary>
        /// <param name="targetDocumentId">The target document identifier.</param>
        /// <param name="fromSyncValue">The change set from sync value.</param>
        /// <param name="toSyncValue">The change set to sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the data stream</returns>
        Task<Stream> GetChangeSetDataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the change set tokens.
        /// </summary>
        /// <param name="targetDocumentId">The target document identifier.</param>
        /// <param name="fromSyncValue">The change set from sync value.</param>
        /// <param name="toSyncValue">The change set to sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the tokens stream</returns>
        Task<byte[]> GetChangeSetTokensAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the change set metadata.
        /// </summary>
        /// <param name="targetDocumentId">The target document identifier.</param>
        /// <param name="fromSyncValue">The change set from sync value.</param>
        /// <param name="toSyncValue">The change set to sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        Task<string> GetChangeSetMetadataAsync(string targetDocumentId, string fromSyncValue, string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));
    }
}
