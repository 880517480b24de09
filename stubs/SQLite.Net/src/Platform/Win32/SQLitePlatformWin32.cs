// Replacement of SQLite.Net-PCL written for this build.
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// The platform for desktop processes. The native library comes from the SQLitePCLRaw bundle
    /// (e_sqlite3 for the running OS and processor), on Windows and Linux alike.
    /// </summary>
    public class SQLitePlatformWin32 : ISQLitePlatform
    {
        /// <summary>
        /// nativeInteropSearchPath names the folder the original build loaded sqlite3 from; here the
        /// bundle resolves the native library itself, so the folder is not used.
        /// </summary>
        public SQLitePlatformWin32(string nativeInteropSearchPath = null)
        {
            SQLiteApi = new SQLiteApiWin32();
            StopwatchFactory = new StopwatchFactoryWin32();
            ReflectionService = new ReflectionServiceWin32();
            VolatileService = new VolatileServiceWin32();
        }

        public ISQLiteApi SQLiteApi { get; }

        public IStopwatchFactory StopwatchFactory { get; }

        public IReflectionService ReflectionService { get; }

        public IVolatileService VolatileService { get; }
    }
}
