namespace Snap.Core.Services
{
    /// <summary>
    /// The import state of a package.
    /// </summary>
    public enum PackageImportState
    {
        /// <summary>
        /// The package can be imported.
        /// </summary>
        ReadyToImport = 0,

        /// <summary>
        /// The package conflicts with existing content.
        /// </summary>
        Conflicted = 1
    }
}
