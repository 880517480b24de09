// Replacement of SQLite.Net-PCL written for this build.
using System;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// A failed SQLite call, with the result code SQLite gave.
    /// </summary>
    public class SQLiteException : Exception
    {
        protected SQLiteException(Result r, string message)
            : base(message)
        {
            Result = r;
        }

        public Result Result { get; }

        internal static SQLiteException New(Result r, string message)
        {
            return new SQLiteException(r, message);
        }
    }
}
