namespace Snap.Core.Sync.Impl
{
    /// <summary>
    /// Defines the other miscellaneous reasons for errors
    /// </summary>
    public enum SyncMiscExceptionReason
    {

        /// <summary>
        /// The user was not found in the system
        /// </summary>
        UserNotFound,

        /// <summary>
        /// Was not able to parse SyncValue
        /// </summary>
        SyncValueParse,

        /// <summary>
        /// Was not able to parse SyncIdentifier
        /// </summary>
        IdentifierParse,

        /// <summary>
        /// Something went wrong with serializing
        /// </summary>
        Serialization
    }
}
