namespace Snap.Core.Services
{
    /// <summary>
    /// The folders the program works in; the platform supplies them (WinUiAppPaths on Windows).
    /// </summary>
    public interface IAppPaths
    {
        /// <summary>
        /// Data shipped with the program, read only.
        /// </summary>
        string ReadonlyAppDataDir { get; }

        string TempDir { get; }

        /// <summary>
        /// Where the users, their page sets and settings are kept.
        /// </summary>
        string UserDataDir { get; }

        string AppRootDir { get; }
    }
}
