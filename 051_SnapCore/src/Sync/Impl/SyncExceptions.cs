/*
 * Defines the sync exception hierarchy: a SyncException base, plus subclasses that carry only a
 * message or that build their message from a document id and a reason enum. Each type and
 * constructor is marked for Newtonsoft.Json, whose JsonConstructor attribute selects the
 * constructor that deserialization uses, matching JSON properties to parameter names.
 */
using System;
using Newtonsoft.Json;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// SyncEngine catches SyncException while applying a pulled change set, so any subclass thrown
    /// there is turned into a SyncError_Unknown result.
    /// </summary>
    [JsonObject]
    public class SyncException : Exception
    {
        [JsonConstructor]
        public SyncException(string message)
            : base(message)
        {
        }
    }

    [JsonObject]
    public class SyncConcurrencyException : SyncException
    {
        [JsonConstructor]
        public SyncConcurrencyException(string message)
            : base(message)
        {
        }
    }

    [JsonObject]
    public class SyncOutdatedClientException : SyncException
    {
        [JsonConstructor]
        public SyncOutdatedClientException(string message)
            : base(message)
        {
        }
    }

    [JsonObject]
    public class SyncDocumentException : SyncException
    {
        /// <summary>
        /// The message is the id and the reason joined by one space, for example id "abc" and
        /// reason R give "abc R"; the properties also keep both values separately.
        /// </summary>
        [JsonConstructor]
        public SyncDocumentException(string documentId, SyncDocumentExceptionReason reason)
            : base($"{documentId} {reason}")
        {
            this.DocumentId = documentId;
            this.Reason = reason;
        }

        public string DocumentId { get; }

        public SyncDocumentExceptionReason Reason { get; }
    }

    [JsonObject]
    public class SyncChangesetException : SyncException
    {
        [JsonConstructor]
        public SyncChangesetException(string documentId, SyncChangesetExceptionReason reason)
            : base($"{documentId} {reason}")
        {
            this.DocumentId = documentId;
            this.Reason = reason;
        }

        public string DocumentId { get; }

        public SyncChangesetExceptionReason Reason { get; }
    }

    [JsonObject]
    public class SyncMiscException : SyncException
    {
        /// <summary>
        /// The message is just the reason's enum name, because no document id is involved.
        /// </summary>
        [JsonConstructor]
        public SyncMiscException(SyncMiscExceptionReason reason)
            : base($"{reason}")
        {
            this.Reason = reason;
        }

        public SyncMiscExceptionReason Reason { get; }
    }
}
