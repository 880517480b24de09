namespace Snap.Core.Common {
  using System;
  using SQLite.Net.Interop;
  using Snap.Core.Ioc;

  /// <summary>
  /// Utilities for dealing with databases backed by SQLite3.
  /// </summary>
  public static class SQLiteUtilities {
    /// <summary>
    /// Performs an integrity check on the database file using "PRAGMA quick_check(1)"
    /// </summary>
    /// <param name="dbFilePath">The full path to the database file to check.</param>
    /// <returns>Returns <c>true</c> if the file pass the integrity check, otherwise returns <c>false</c>.  Failures during
    /// the check are indicative that the file is corrupted.</returns>
    public static bool QuickIntegrityCheck(string dbFilePath) {
      try {
        // Opened read-only so the check cannot change the file. Any exception, such as a file that
        // is not a database, counts as failure.
        using (var connection = new SQLite.Net.SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), dbFilePath, SQLiteOpenFlags.ReadOnly, true)) {
          // The argument 1 stops SQLite after the first problem found; a sound file returns a
          // single "ok" row.
          const string quickCheck = "PRAGMA quick_check(1)";
          var check = connection.Platform.SQLiteApi.Prepare2(connection.Handle, quickCheck);
          if (check != null) {
            try {
              Result step;
              while ((step = connection.Platform.SQLiteApi.Step(check)) == Result.Row) {
                var text = connection.Platform.SQLiteApi.ColumnText16(check, 0);
                if (!string.Equals(text, "ok", StringComparison.OrdinalIgnoreCase)) {
                  return false;
                }
              }
              if (step != Result.Done) {
                return false;
              }
            } finally {
              // Runs on the early return too, so the statement is always released before the
              // connection closes.
              connection.Platform.SQLiteApi.Finalize(check);
            }
          }
        }
      }
      catch {
        return false;
      }

      return true;
    }
  }
}
