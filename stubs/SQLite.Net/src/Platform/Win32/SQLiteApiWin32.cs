// Replacement of SQLite.Net-PCL written for this build.
using System;
using SQLite.Net.Interop;
using SQLitePCL;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// Each member is the sqlite3 function of the same name, called through SQLitePCLRaw.
    /// Prepare2 throws SQLiteException when the SQL does not compile.
    /// </summary>
    internal class SQLiteApiWin32 : ISQLiteApi
    {
        static SQLiteApiWin32()
        {
            Batteries_V2.Init();
        }

        public Result Open(string filename, out IDbHandle db, int flags, IntPtr zVfs)
        {
            // zVfs is ignored and null is passed in its place, so SQLite always opens the database
            // with its default VFS, whatever the caller gives.
            var result = (Result)raw.sqlite3_open_v2(filename, out sqlite3 internalDb, flags, null);
            db = new DbHandle(internalDb);
            return result;
        }

        public Result Close(IDbHandle db)
        {
            return (Result)raw.sqlite3_close_v2(Db(db));
        }

        public Result BusyTimeout(IDbHandle db, int milliseconds)
        {
            return (Result)raw.sqlite3_busy_timeout(Db(db), milliseconds);
        }

        public int Changes(IDbHandle db)
        {
            return raw.sqlite3_changes(Db(db));
        }

        public long LastInsertRowid(IDbHandle db)
        {
            return raw.sqlite3_last_insert_rowid(Db(db));
        }

        public string Errmsg16(IDbHandle db)
        {
            return raw.sqlite3_errmsg(Db(db)).utf8_to_string();
        }

        public IDbStatement Prepare2(IDbHandle db, string query)
        {
            var result = (Result)raw.sqlite3_prepare_v2(Db(db), query, out sqlite3_stmt stmt);
            if (result != Result.OK)
            {
                stmt?.Dispose();
                throw SQLiteException.New(result, Errmsg16(db));
            }
            return new DbStatement(stmt);
        }

        public Result Step(IDbStatement stmt)
        {
            return (Result)raw.sqlite3_step(Stmt(stmt));
        }

        public Result Reset(IDbStatement stmt)
        {
            return (Result)raw.sqlite3_reset(Stmt(stmt));
        }

        public Result Finalize(IDbStatement stmt)
        {
            return (Result)raw.sqlite3_finalize(Stmt(stmt));
        }

        public int BindNull(IDbStatement stmt, int index)
        {
            return raw.sqlite3_bind_null(Stmt(stmt), index);
        }

        public int BindInt(IDbStatement stmt, int index, int val)
        {
            return raw.sqlite3_bind_int(Stmt(stmt), index, val);
        }

        public int BindInt64(IDbStatement stmt, int index, long val)
        {
            return raw.sqlite3_bind_int64(Stmt(stmt), index, val);
        }

        public int BindDouble(IDbStatement stmt, int index, double val)
        {
            return raw.sqlite3_bind_double(Stmt(stmt), index, val);
        }

        /// <summary>
        /// The text is always copied by SQLite (as with SQLITE_TRANSIENT); n below zero binds the
        /// whole string, otherwise its first n bytes of UTF-16 (n / 2 characters).
        /// </summary>
        public int BindText16(IDbStatement stmt, int index, string val, int n, IntPtr free)
        {
            if (val == null)
                return raw.sqlite3_bind_null(Stmt(stmt), index);
            if (n >= 0 && n / 2 < val.Length)
                val = val.Substring(0, n / 2);
            return raw.sqlite3_bind_text16(Stmt(stmt), index, val);
        }

        /// <summary>
        /// The bytes are always copied by SQLite; n below zero binds the whole array.
        /// </summary>
        public int BindBlob(IDbStatement stmt, int index, byte[] val, int n, IntPtr free)
        {
            if (val == null)
                return raw.sqlite3_bind_null(Stmt(stmt), index);
            var length = n < 0 || n > val.Length ? val.Length : n;
            return raw.sqlite3_bind_blob(Stmt(stmt), index, new ReadOnlySpan<byte>(val, 0, length));
        }

        public int ColumnCount(IDbStatement stmt)
        {
            return raw.sqlite3_column_count(Stmt(stmt));
        }

        public string ColumnName16(IDbStatement stmt, int index)
        {
            return raw.sqlite3_column_name(Stmt(stmt), index).utf8_to_string();
        }

        public ColType ColumnType(IDbStatement stmt, int index)
        {
            return (ColType)raw.sqlite3_column_type(Stmt(stmt), index);
        }

        public int ColumnInt(IDbStatement stmt, int index)
        {
            return raw.sqlite3_column_int(Stmt(stmt), index);
        }

        public long ColumnInt64(IDbStatement stmt, int index)
        {
            return raw.sqlite3_column_int64(Stmt(stmt), index);
        }

        public double ColumnDouble(IDbStatement stmt, int index)
        {
            return raw.sqlite3_column_double(Stmt(stmt), index);
        }

        /// <summary>
        /// Null for an SQL NULL.
        /// </summary>
        public string ColumnText16(IDbStatement stmt, int index)
        {
            var s = Stmt(stmt);
            if (raw.sqlite3_column_type(s, index) == raw.SQLITE_NULL)
                return null;
            return raw.sqlite3_column_text(s, index).utf8_to_string();
        }

        /// <summary>
        /// An empty array for an SQL NULL or an empty blob.
        /// </summary>
        public byte[] ColumnByteArray(IDbStatement stmt, int index)
        {
            return raw.sqlite3_column_blob(Stmt(stmt), index).ToArray();
        }

        public Result Config(ConfigOption option)
        {
            return (Result)raw.sqlite3_config((int)option);
        }

        public Result Initialize()
        {
            return (Result)raw.sqlite3_initialize();
        }

        public Result Shutdown()
        {
            return (Result)raw.sqlite3_shutdown();
        }

        public int LibVersionNumber()
        {
            return raw.sqlite3_libversion_number();
        }

        static sqlite3 Db(IDbHandle db)
        {
            return ((DbHandle)db).InternalDbHandle;
        }

        static sqlite3_stmt Stmt(IDbStatement stmt)
        {
            return ((DbStatement)stmt).InternalStmt;
        }
    }
}
