// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Interop
{
    /// <summary>
    /// Flags for sqlite3_open_v2.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 0x1,
        ReadWrite = 0x2,
        Create = 0x4
    }
}
