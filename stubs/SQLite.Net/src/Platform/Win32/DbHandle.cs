// Replacement of SQLite.Net-PCL written for this build.
using System;
using SQLite.Net.Interop;
using SQLitePCL;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// An open sqlite3 connection. DbPtr is the native sqlite3* for code that calls native
    /// extensions on the connection.
    /// </summary>
    internal sealed class DbHandle : IDbHandle
    {
        internal DbHandle(sqlite3 db)
        {
            InternalDbHandle = db;
        }

        internal sqlite3 InternalDbHandle { get; }

        public IntPtr DbPtr => InternalDbHandle.DangerousGetHandle();
    }
}
