using Snap.Core.Models;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Defines the reasons for any changeset exception
    /// </summary>
    public enum SyncChangesetExceptionReason
    {
        /// <summary>
        /// Changeset of certain sync value not found.
        /// </summary>
        ChangesetNotFound,

        /// <summary>
        /// Supplied change set document ID doesn't match target document ID.
        /// </summary>
        ChangesetDocumentIdMismatch,

        /// <summary>
        /// The passed in change set pull token is null.
        /// </summary>
        ChangesetNullPullTokenContent,

        /// <summary>
        /// The passed in change set push token content is null.
        /// </summary>
        ChangesetNullPushTokenContent,

        /// <summary>
        /// The passed in change set data content is null.
        /// </summary>
        ChangesetNullData,

        /// <summary>
        /// The passed in change set metadata content is null.
        /// </summary>
        ChangesetMetadataNullOrEmpty,

        /// <summary>
        /// There are no known document tokens.
        /// </summary>
        ChangesetDocumentMissingTokens,

        /// <summary>
        /// Change set contains multiple page set properties tokens.
        /// </summary>
        ChangesetMultiplePageSetProperties,

        /// <summary>
        /// An unrecognized identifier token exists in the sync token list.
        /// </summary>
        ChangesetUnrecognizedIdentifier,

        /// <summary>
        /// Changeset contained an invalid item sync token.
        /// </summary>
        ChangesetInvalidItemToken,

        /// <summary>
        /// Page-set properties cannot be deleted as part of a changeset.
        /// </summary>
        ChangesetDeletingPageSetProperties,

        /// <summary>
        /// Performed on a changeset containing version data items not linked by Navigation
        /// </summary>
        ChangesetSortUnlinked
    }
}
