using System;

namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Describes where changes exist relative to the server.
    /// </summary>
    [Flags]
    public enum SyncChangeStatus
    {
        /// <summary>
        /// The status is not known.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// There are local changes.
        /// </summary>
        LocalChanges = 1,

        /// <summary>
        /// There are remote changes.
        /// </summary>
        RemoteChanges = 2,

        /// <summary>
        /// The document is up to date.
        /// </summary>
        UpToDate = 4,

        /// <summary>
        /// There are both local and remote changes.
        /// </summary>
        KingMeRequired = LocalChanges | RemoteChanges
    }
}
