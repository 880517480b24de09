/*
 * Picks the SQLite.Net Win32 platform for the running process architecture: on first access to any
 * member it reads the app root directory from the IoC container and passes the matching subfolder
 * to the library's SQLitePlatformWin32, which all four members then forward to.
 */
namespace Snap.Core.Sqlite
{
    using System;
    using System.Runtime.InteropServices;

    using SQLite.Net.Interop;
    using SQLite.Net.Platform.Win32;

    using Ioc;
    using Services;

    public class SqlitePlatformWin32 : ISQLitePlatform
    {
        ISQLitePlatform _impl;
        /// <summary>
        /// Lazy, so the container only needs to resolve IAppPaths at first use.
        /// </summary>
        ISQLitePlatform Impl 
            => _impl ?? (_impl = FactorySqlitePlatformWin32());

        public ISQLiteApi SQLiteApi 
            => Impl.SQLiteApi;
        public IStopwatchFactory StopwatchFactory
            => Impl.StopwatchFactory;
        public IReflectionService ReflectionService
            => Impl.ReflectionService;

        public IVolatileService VolatileService
            => Impl.VolatileService;

        static ISQLitePlatform FactorySqlitePlatformWin32()
        {
            var appDir = CoreIoc.Provider.Resolve<IAppPaths>().AppRootDir;

            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X86:
                    // This is the library's SQLitePlatformWin32, which differs from this class's
                    // name only in letter case.
                    return new SQLitePlatformWin32(System.IO.Path.Combine(appDir, "x86"));
                case Architecture.X64:
                    return new SQLitePlatformWin32(System.IO.Path.Combine(appDir, "x64"));
                case Architecture.Arm:
                    return new SQLitePlatformWin32(System.IO.Path.Combine(appDir, "ARM"));
                case Architecture.Arm64:
                    return new SQLitePlatformWin32(System.IO.Path.Combine(appDir, "ARM64"));
            }

            // Any other architecture throws here, at first member access rather than at
            // construction.
            throw new PlatformNotSupportedException();
        }
    }
}
