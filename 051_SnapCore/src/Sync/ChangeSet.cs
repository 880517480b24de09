using Snap.Core.Logging;
using Snap.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace Snap.Core.Sync
{
    /// <summary>
    /// Defines a set of changes to be applied to a target document and the identifiers/sync values of the first and last sync points applicable to the target document
    /// </summary>
    /// <typeparam name="TDocument">The type of the target document to which the change set applies.</typeparam>
    public interface IChangeSet<TDocument> : ISyncableItemCollection
        where TDocument : ISyncableDocument
    {
        /// <summary>
        /// Gets the title of a change set.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the author of a change set.
        /// </summary>
        string Author { get; }

        /// <summary>
        /// Gets the device of a change set.
        /// </summary>
        string Device { get; }

        /// <summary>
        /// Gets the identifier of the target document to which this change set applies
        /// </summary>
        SyncIdentifier TargetIdentifier { get; }

        /// <summary>
        /// Gets the sync value of the target document to which this change set applies (or just the 1st change set from which to update)
        /// </summary>
        SyncValue FromSyncValue { get; }

        /// <summary>
        /// Gets the sync value of the target document after applying all changes in this change set at once (or just the last change set from which to update)
        /// </summary>
        SyncValue ToSyncValue { get; }

        /// <summary>
        /// Applies the set of changes defined by this change set to the specified target document observing any conflicts which may exist
        /// </summary>
        /// <param name="document">The document to which the change set must be applied.</param>
        void ApplyTo(TDocument document);

        /// <summary>
        /// The sync-able items included in this change set.
        /// </summary>
        /// <returns>the sync-able items expected to be added or updated during this change set update</returns>
        IReadOnlyList<SyncableItemToken> GetChangeSetSyncableItemTokens();
    }

    /// <summary>
    /// Change info
    /// </summary>
    public interface IChangeSetInfo
    {
        /// <summary>
        /// Gets the document id to which this change set applies.
        /// </summary>
        string TargetDocumentId { get; }

        /// <summary>
        /// Gets the sync value of the target document to which this change set applies. 
        /// Acts as a concurrency token... the update must fail if this doesn't match the data on the server.
        /// </summary>
        string FromSyncValue { get; }

        /// <summary>
        /// Gets the sync value of the target document once the changeset is pushed.
        /// </summary>
        string ToSyncValue { get; }

        /// <summary>
        /// Provides a data stream provider to read the serialized changeset.
        /// </summary>
        Func<Stream> DataStreamProvider { get; }

        /// <summary>
        /// Gets the serialized token bytes of the changeset update.
        /// </summary>
        byte[] Tokens { get; }

        /// <summary>
        /// Gets the metadata summary of the changeset update.
        /// </summary>
        string Metadata { get; }
    }

}
