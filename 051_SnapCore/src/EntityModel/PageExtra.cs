/*
 * Keeps a side table with one row per saved page, keyed by the page's Id, that records when the
 * page was last accessed, stored as UTC ticks. FactoryTable creates the table once, with a foreign
 * key that cascades deletes from the page table. UpdateAccessedAt writes the current time for a
 * page.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using SQLite.Net;
using System;
using System.Linq.Expressions;

namespace Snap.Core.EntityModel
{
	public static class PageExtra
	{
		public static readonly string TableName = "PageExtra";
		/// <summary>
		/// The key column takes its name from Page's Id column, so both tables use the same column
		/// name.
		/// </summary>
		private static readonly TableColumn PageTableIdColumn = TableColumn.Factory((Page page) => page.Id);
		public static readonly string IdColumn = PageTableIdColumn.ColumnName;
		public static readonly string AccessedAtColumn = "AccessedAt";
		private static readonly string CreateQuery = "CREATE TABLE " + TableName + " ( " +
				IdColumn + " INTEGER PRIMARY KEY, " +
				AccessedAtColumn + " BIGINT, " +
				"FOREIGN KEY(" + IdColumn + ") REFERENCES " + PageTableIdColumn.TableName + "(" + PageTableIdColumn.ColumnName + ") ON DELETE CASCADE)";
		/// <summary>
		/// The first access inserts a row. Later accesses replace the row that has the same page
		/// Id.
		/// </summary>
		private static readonly string UpdateAccessedAtQuery =
			"INSERT OR REPLACE INTO " + TableName + " (" + IdColumn + ", " + AccessedAtColumn + ") VALUES (?, ?)";

		public static bool FactoryTable(IConnectionOwner<SQLiteConnection> connectionOwner)
		{
			return connectionOwner.Execute(db =>
			{
				var api = db.Platform.SQLiteApi;
				var handle = db.Handle;

				var stmt = api.Prepare2(handle, CreateQuery);
				if (stmt == null)
					return false;
				var rc = api.Step(stmt);
				api.Finalize(stmt);

				return rc == SQLite.Net.Interop.Result.Done;
			});
		}

		public static void UpdateAccessedAt(this Page page)
		{
			// A page with Id 0 has no row to reference yet, so nothing is written.
			if (page == null || page.Id == 0) return;

			page.PageSet.Execute(db =>
			{
				var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, UpdateAccessedAtQuery);
				if (stmt != null)
				{
					db.Platform.SQLiteApi.BindInt(stmt, 1, page.Id);
					// Ticks are 100-nanosecond units, which fit the BIGINT column.
					db.Platform.SQLiteApi.BindInt64(stmt, 2, DateTime.UtcNow.Ticks);
					db.Platform.SQLiteApi.Step(stmt);
					db.Platform.SQLiteApi.Finalize(stmt);
				}
			});
		}
	}
}
