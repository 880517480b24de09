using System;
using System.IO;

namespace Snap.Core.Sync
{
    /// <summary>
    /// Provides document info and various streams.
    /// </summary>
    public interface IDocumentInfo
    {
        /// <summary>
        /// Gets the document identifier.
        /// </summary>
        string DocumentId { get; }

        /// <summary>
        /// Gets the document sync value.
        /// Acts as a concurrency token... the update must fail if this doesn't match the data on the server.
        /// </summary>
        string SyncValue { get; }

        /// <summary>
        /// Provider of the data stream from which the document data is to be read.
        /// </summary>
        Func<Stream> DataStreamProvider { get; }

        /// <summary>
        /// Gets the sync tokens for this change set update.
        /// </summary>
        byte[] Tokens { get; }

        /// <summary>
        /// Gets the metadata summary of the document.
        /// </summary>
        string Metadata { get; }
    }
}
