namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Defines the type of sync pull/push/pull-push operations
    /// </summary>
    public enum SyncOperationType
    {
        /// <summary>
        /// No operation.
        /// </summary>
        None,

        /// <summary>
        /// The operation defines a new document to be Posted from a client to the server
        /// </summary>
        NewDocument,

        /// <summary>
        /// The operation only includes a client-to-server Post of change set data
        /// </summary>
        Push,

        /// <summary>
        /// The operation only includes a server-to-client Get of change set data
        /// </summary>
        Pull,


        /// <summary>
        /// The operation defines a server-to-client Get of change set data followed by a client-to-server Post of the change set to the server in sequence
        /// </summary>
        PushPull
    }


}
