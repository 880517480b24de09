// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Interop
{
    /// <summary>
    /// The native SQLite calls, one member per sqlite3 function. Text goes in and out as .NET
    /// strings; statement and column indexes follow SQLite (bind 1-based, column 0-based).
    /// </summary>
    public interface ISQLiteApi
    {
        Result Open(string filename, out IDbHandle db, int flags, IntPtr zVfs);
        Result Close(IDbHandle db);
        Result BusyTimeout(IDbHandle db, int milliseconds);
        int Changes(IDbHandle db);
        long LastInsertRowid(IDbHandle db);
        string Errmsg16(IDbHandle db);

        IDbStatement Prepare2(IDbHandle db, string query);
        Result Step(IDbStatement stmt);
        Result Reset(IDbStatement stmt);
        Result Finalize(IDbStatement stmt);

        int BindNull(IDbStatement stmt, int index);
        int BindInt(IDbStatement stmt, int index, int val);
        int BindInt64(IDbStatement stmt, int index, long val);
        int BindDouble(IDbStatement stmt, int index, double val);
        int BindText16(IDbStatement stmt, int index, string val, int n, IntPtr free);
        int BindBlob(IDbStatement stmt, int index, byte[] val, int n, IntPtr free);

        int ColumnCount(IDbStatement stmt);
        string ColumnName16(IDbStatement stmt, int index);
        ColType ColumnType(IDbStatement stmt, int index);
        int ColumnInt(IDbStatement stmt, int index);
        long ColumnInt64(IDbStatement stmt, int index);
        double ColumnDouble(IDbStatement stmt, int index);
        string ColumnText16(IDbStatement stmt, int index);
        byte[] ColumnByteArray(IDbStatement stmt, int index);

        Result Config(ConfigOption option);
        Result Initialize();
        Result Shutdown();
        int LibVersionNumber();
    }
}
