namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Defines the reasons for any document exception
    /// </summary>
    public enum SyncDocumentExceptionReason
    {
        /// <summary>
        /// The referenced document already exists.
        /// </summary>
        DocumentAlreadyExists,

        /// <summary>
        /// The document server data was not found
        /// </summary>
        DocumentServerDataNotFound,

        /// <summary>
        /// Specified document is not found.
        /// </summary>
        DocumentNotFound,

        /// <summary>
        /// The provided document content is null.
        /// </summary>
        DocumentContentNull,


        /// <summary>
        /// The provided document metadata for some reason is zero-length or doesn't exist however the document supposedly does.
        /// </summary>
        DocumentMetadataNullOrEmpty,

        /// <summary>
        /// The target document is already currently being synced
        /// </summary>
        DocumentInUse,

        /// <summary>
        /// Access to the target document is forbidden
        /// </summary>
        DocumentForbidden
    }
}
