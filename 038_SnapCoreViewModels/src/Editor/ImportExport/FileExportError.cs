namespace Snap.Core.ViewModels.Editor.ImportExport
{
    /// <summary>
    /// Why an export to a local file could not go ahead. None (0) means no error.
    /// </summary>
    public enum FileExportError
    {
        None,
        NoHandler,
        NoSelection,
        InvalidFileName,
        InvalidFilePath,
        AccessDenied,
        InsufficientDiskSpace,
        Unknown
    }
}
