namespace Snap.Core.Sqlite
{
    using SQLite.Net.Platform.Win32;

    /// <summary>
    /// The SQLite platform on iOS, where the native library is linked into the app executable, so
    /// no library folder is named (the SQLitePCLRaw bundle behind SQLite.Net serves every OS).
    /// </summary>
    public class SqlitePlatformIos : SQLitePlatformWin32
    {
    }
}
