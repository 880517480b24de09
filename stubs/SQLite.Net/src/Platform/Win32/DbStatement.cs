// Replacement of SQLite.Net-PCL written for this build.
using SQLite.Net.Interop;
using SQLitePCL;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// A prepared sqlite3 statement.
    /// </summary>
    internal sealed class DbStatement : IDbStatement
    {
        internal DbStatement(sqlite3_stmt stmt)
        {
            InternalStmt = stmt;
        }

        internal sqlite3_stmt InternalStmt { get; }
    }
}
