/*
 * Creates and maintains a link table that ties each button row to a page unique identifier, with a
 * foreign key to the button table that cascades deletes. FactoryTable runs the CREATE TABLE
 * statement once per database. UpdateLinks rewrites stored page identifiers in bulk inside one
 * transaction, reusing a single prepared UPDATE statement for every pair.
 */
using SQLite.Net;
using SQLite.Net.Interop;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
	public static class ButtonPageLink
	{
		public static readonly string TableName = "ButtonPageLink";
		public static readonly string IdColumn = "Id";
		public static readonly string ButtonIdColumn = "ButtonId";
		public static readonly string PageUniqueIdColumn = "PageUniqueId";
		public static readonly string PageUniqueIdFullColumn = TableName + "." + PageUniqueIdColumn;

		/// <summary>
		/// Shared by both text binds in UpdateLinks so each call passes the same destructor
		/// argument.
		/// </summary>
		private static IntPtr _negativePointer = new IntPtr(-1);
		/// <summary>
		/// The button Id column and the create statement are built on the first FactoryTable call
		/// and reused after that.
		/// </summary>
		private static TableColumn _buttonTableIdColumn;
		private static string _createStmt;

		/// <summary>
		/// Returns false if preparing fails or the step does not finish with Done, for example when
		/// the table already exists.
		/// </summary>
		public static bool FactoryTable(IConnectionOwner<SQLiteConnection> connectionOwner)
		{
			return connectionOwner.Execute(db =>
			{
				var api = db.Platform.SQLiteApi;
				var handle = db.Handle;

				_buttonTableIdColumn = _buttonTableIdColumn ?? TableColumn.Factory((Button btn) => btn.Id);

				_createStmt = _createStmt ??
					"CREATE TABLE " + TableName + "( " +
					IdColumn + " INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, " +
					ButtonIdColumn + " INTEGER NOT NULL, " +
					PageUniqueIdColumn + " varchar(36) NOT NULL, " +
					"FOREIGN KEY(" + ButtonIdColumn + ") REFERENCES " + _buttonTableIdColumn.TableName + "(" + _buttonTableIdColumn.ColumnName + ") ON DELETE CASCADE)";

				var stmt = api.Prepare2(handle, _createStmt);
				if (stmt == null)
					return false;
				var rc = api.Step(stmt);
				api.Finalize(stmt);

				return rc == Result.Done;
			});
		}

		/// <summary>
		/// Each key is a current page identifier and its value is the replacement. For example, {A
		/// → B} makes every row holding A hold B.
		/// </summary>
		public static void UpdateLinks(SQLiteConnection db, Dictionary<Guid, Guid> updates)
		{
			if (updates == null || updates.Count == 0)
				return;

			db.RunInTransaction(() =>
			{
				var updateStmt =
					"UPDATE " + TableName + " " +
					"SET " + PageUniqueIdColumn + " = ? " +
					"WHERE " + PageUniqueIdColumn + " == ?";

				var stmt = db.Platform.SQLiteApi.Prepare2(db.Handle, updateStmt);
				// Throwing inside RunInTransaction makes SQLite.Net roll the transaction back
				// before the exception leaves.
				if (stmt == null)
					throw new Exception("Failed to prepare update statement in UpdatePageLinks()");

				try
				{
					foreach (var keyValuePair in updates)
					{
						// Resetting before binding lets the one prepared statement run again for
						// every pair.
						db.Platform.SQLiteApi.Reset(stmt);
						db.Platform.SQLiteApi.BindText16(stmt, 1, keyValuePair.Value.ToString(), -1, _negativePointer); // SQLITE_TRANSIENT
						db.Platform.SQLiteApi.BindText16(stmt, 2, keyValuePair.Key.ToString(), -1, _negativePointer); // SQLITE_TRANSIENT
						db.Platform.SQLiteApi.Step(stmt);
					}
				}
				finally
				{
					db.Platform.SQLiteApi.Finalize(stmt);
				}
			});
		}
	}
}
