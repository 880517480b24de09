using Refit;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Defines get api methods to sync with QuadaDor server
    /// </summary>
    [Headers("Authorization: Bearer", "api-version: 1.0")]
    public interface IQuadaDorSyncApi
    {
        /// <summary>
        /// Gets the document current sync value.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>sync value string</returns>
        [Get("/api/document/{documentId}/syncvalue")]
        Task<string> GetDocumentCurrentSyncValueAsync([AliasAs("documentId")] string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document current token bytes.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>http response with document tokens binary attachment</returns>
        [Get("/api/document/{documentId}/tokens?expectedsyncvalue={expectedSyncValue}")]
        Task<HttpResponseMessage> GetDocumentCurrentTokensAsync([AliasAs("documentId")] string documentId,
            [AliasAs("expectedSyncValue")] string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the document current metadata summary.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>metadata string</returns>
        [Get("/api/document/{documentId}/metadata?expectedsyncvalue={expectedSyncValue}")]
        Task<string> GetDocumentCurrentMetadataAsync([AliasAs("documentId")] string documentId,
            [AliasAs("expectedSyncValue")] string expectedSyncValue, CancellationToken cancellationToken = default(CancellationToken));


        /// <summary>
        /// Gets the document sync history on the server.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>the sync history</returns>
        [Get("/api/document/{documentId}/synchistory")]
        Task<IReadOnlyList<System.Tuple<string, string>>> GetDocumentSyncHistoryAsync([AliasAs("documentId")] string documentId, CancellationToken cancellationToken = default(CancellationToken));



        /// <summary>
        /// Gets the change set current tokens.
        /// </summary>
        /// <param name="targetDocumentId">The target document identifier.</param>
        /// <param name="fromSyncValue">From sync value.</param>
        /// <param name="toSyncValue">To sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>http response with binary attachment</returns>
        [Get("/api/document/{targetDocumentId}/changeset/tokens?fromsyncvalue={fromSyncValue}&tosyncvalue={toSyncValue}")]
        Task<HttpResponseMessage> GetChangeSetTokensAsync([AliasAs("targetDocumentId")] string targetDocumentId,
            [AliasAs("fromSyncValue")]  string fromSyncValue,
            [AliasAs("toSyncValue")]  string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Gets the change set current metadata.
        /// </summary>
        /// <param name="targetDocumentId">The target document identifier.</param>
        /// <param name="fromSyncValue">From sync value.</param>
        /// <param name="toSyncValue">To sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>metadata string</returns>
        [Get("/api/document/{targetDocumentId}/changeset/metadata?fromsyncvalue={fromSyncValue}&tosyncvalue={toSyncValue}")]
        Task<string> GetChangeSetMetadataAsync([AliasAs("targetDocumentId")] string targetDocumentId,
            [AliasAs("fromSyncValue")]  string fromSyncValue,
            [AliasAs("toSyncValue")]  string toSyncValue, CancellationToken cancellationToken = default(CancellationToken));


        /// <summary>
        /// Deletes the user document from the server.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        [Delete("/api/document/{documentId}")]
        Task DeleteUserDocumentAsync([AliasAs("documentId")] string documentId, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Determines whether specific schema version can be synced by this server.
        /// </summary>
        /// <param name="schemaVersion">The schema version.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>true or false</returns>
        [Get("/api/document/schemaversion?documentSchemaVersion={schemaVersion}")]
        Task<bool> CanSyncDocument([AliasAs("schemaVersion")] string schemaVersion, CancellationToken cancellationToken = default(CancellationToken));
    }

    /// <summary>
    /// Defines the post api methods to sync with QuadaDor server
    /// </summary>
    [Headers("Authorization: Bearer", "api-version: 1.0")]
    public interface IQuadaDorSyncUploadApi
    {

        /// <summary>
        /// Adds the user document.
        /// </summary>
        /// <param name="documentType">Type of the document.</param>
        /// <param name="documentStream">The document stream to write to the server's back-store.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        [Multipart("----MyGreatBoundary")]
        [Post("/api/document/{documenttype}")]
        Task AddUserDocumentAsync([AliasAs("documenttype")] string documentType, [AliasAs("documentBytes")] StreamPart documentStream, CancellationToken cancellationToken = default(CancellationToken));


        /// <summary>
        /// Pulls the document changes.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="tokenStream">The token stream.</param>
        /// <param name="fromSyncValue">From sync value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        [Multipart("----MyGreatBoundary")]
        [Post("/api/document/{documentId}/changeset/pull?expectedSyncValue={expectedSyncValue}&fromSyncValue={fromSyncValue}")]
        Task<HttpResponseMessage> PullChanges(
            [AliasAs("documentId")] string documentId,
            [AliasAs("expectedSyncValue")] string expectedSyncValue,
            [AliasAs("tokenBytes")] StreamPart tokenStream,
            [AliasAs("fromSyncValue")] string fromSyncValue,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Pushes the document changes.
        /// </summary>
        /// <param name="documentId">The document identifier.</param>
        /// <param name="expectedSyncValue">The expected sync value.</param>
        /// <param name="changeSetStream">The change set stream.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>task</returns>
        [Multipart("----MyGreatBoundary")]
        [Post("/api/document/{documentId}/changeset/push?expectedSyncValue={expectedSyncValue}")]
        Task PushChanges(
            [AliasAs("documentId")] string documentId,
            [AliasAs("expectedSyncValue")] string expectedSyncValue,
            [AliasAs("changeSetBytes")] StreamPart changeSetStream,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
