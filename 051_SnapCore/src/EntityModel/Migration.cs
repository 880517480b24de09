using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using SQLite.Net;
using Snap.Core.Common;
using Snap.Core.DataModel;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Helpers and contracts for migrating the database schema from one version to the next.
    /// </summary>
    public static class Migration
    {
        #region Methods

        /// <summary>
        /// Base for migrators that only supply MigrateInTransaction; Migrate runs it through
        /// TryMigrationStep in one transaction with foreign keys off.
        /// </summary>
        public abstract class TransactMigratorBase : ITransactMigrator
        {
            #region Properties

            public abstract Version InputVersion { get; }

            public abstract Version OutputVersion { get; }

            #endregion

            #region Methods

            public abstract void MigrateInTransaction(SQLiteConnection db);

            public void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner)
            {
                Exception error = null;
                if (!TryMigrationStep(connectionOwner, this, e => error = e))
                {
                    throw new InvalidOperationException("Migration step failed.", error);
                }
            }

            #endregion
        }

        /// <summary>
        /// Moves the schema version from inputVersion to outputVersion without changing any table.
        /// It still opens and commits an empty transaction.
        /// </summary>
        public class EmptyMigrator : TransactMigratorBase
        {
            public EmptyMigrator(Version inputVersion, Version outputVersion)
            {
                InputVersion = inputVersion;
                OutputVersion = outputVersion;
            }

            public override Version InputVersion { get; }

            public override Version OutputVersion { get; }

            public override void MigrateInTransaction(SQLiteConnection db)
            {
            }
        }

        /// <summary>
        /// Try to execute a migration step. Return false if the migration fails.
        /// The database is not transacted outside of the migrator, so the migration step
        /// cannot be reverted.
        /// </summary>
        /// <param name="connectionOwner">The connection owner.</param>
        /// <param name="migrator">The type implementing IDBMigrator interface that should be used for the migration.</param>
        /// <param name="logErrorAction">An optional action to allow logging any exception thrown when performing the migration.</param>
        /// <returns>True if the migration step succeeded, false otherwise.</returns>
        public static bool TryMigrationStep(IConnectionOwner<SQLiteConnection> connectionOwner, ITransactMigrator migrator, Action<Exception> logErrorAction)
        {
            return connectionOwner.Execute(db => TryMigrationStep(db, migrator, logErrorAction));
        }

        /// <summary>
        /// Try to execute a migration step in a SQL transaction. Return false if the migration fails.
        /// </summary>
        /// <param name="dbConnection">The database connection.</param>
        /// <param name="migrator">The type implementing IDBMigrator interface that should be used for the migration.</param>
        /// <param name="logErrorAction">An optional action to allow logging any exception thrown when performing the migration.</param>
        /// <returns>True if the migration step succeeded (and was commited), false otherwise.</returns>
        public static bool TryMigrationStep(SQLiteConnection dbConnection, ITransactMigrator migrator, Action<Exception> logErrorAction)
        {
            try
            {
                dbConnection.SetForeignKeysEnabled(false);
                dbConnection.BeginTransaction();
                migrator.MigrateInTransaction(dbConnection);
                dbConnection.Commit();
                return true;
            }
            catch (Exception e)
            {
                // Rolls back every statement of the step, so a failed step leaves the schema as it
                // was before.
                dbConnection.Rollback();

                if (logErrorAction != null)
                {
                    logErrorAction(e);
                }

                return false;
            }
            finally
            {
                // Runs on success and on failure, so the connection always leaves with foreign
                // keys back on.
                dbConnection.SetForeignKeysEnabled(true);
            }
        }

        /// <summary>
        /// Adds a new column using SQLite-supported syntax, checking to see if the column already exists.
        /// Useful in cases where our migration code is executed, but the column itself already exists (crash during migration, etc.).
        /// Simplest form: AddColumnIfNotExists(connectionOwner, "MyTable", "RowNumber", "INT");
        /// Note: If the type is "INT", then defaultValue should be an integer for the command to succeed.
        /// </summary>
        /// <param name="connectionOwner">The connection owner.</param>
        /// <param name="tableName">Name of table to modify.</param>
        /// <param name="columnName">Column name to add.</param>
        /// <param name="type">Column type. Should be VARCHAR(64), INT, BLOB, etc. - See SQLite syntax for details: https://sqlite.org/syntax/column-def.html</param>
        /// <param name="defaultValue">Whether or not the column has a default value. Set to null if no default should exist.</param>
        /// <param name="notNull">Retains sqlite-net behavior: 
        /// If NOT NULL is set, the default value (defaultValue) is required. This should be set to false if the type is created with e.g. TEXT instead of VARCHAR(64)
        /// If it's on, we're adding the column with NOT NULL to comply with what could happen if using sqlite-net and using [NotNull] default constraint.</param>
        public static void AddColumnIfNotExists(IConnectionOwner<SQLiteConnection> connectionOwner, string tableName, string columnName, string type, object defaultValue = null, bool notNull = false)
        {
            // Any exception from the connection or the ALTER reaches the caller, as it does from
            // the SQLiteConnection overload.
            try
            {
                connectionOwner.Execute(db =>
                {
                    AddColumnIfNotExists(db, tableName, columnName, type, defaultValue, notNull);
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds a new column using SQLite-supported syntax, checking to see if the column already exists.
        /// Useful in cases where our migration code is executed, but the column itself already exists (crash during migration, etc.).
        /// Simplest form: AddColumnIfNotExists(connectionOwner, "MyTable", "RowNumber", "INT");
        /// Note: If the type is "INT", then defaultValue should be an integer for the command to succeed.
        /// </summary>
        /// <param name="db">The database connection.</param>
        /// <param name="tableName">Name of table to modify.</param>
        /// <param name="columnName">Column name to add.</param>
        /// <param name="type">Column type. Should be VARCHAR(64), INT, BLOB, etc. - See SQLite syntax for details: https://sqlite.org/syntax/column-def.html</param>
        /// <param name="defaultValue">Whether or not the column has a default value. Set to null if no default should exist.</param>
        /// <param name="notNull">Retains sqlite-net behavior: 
        /// If NOT NULL is set, the default value (defaultValue) is required. This should be set to false if the type is created with e.g. TEXT instead of VARCHAR(64).
        /// If it's on, we're adding the column with NOT NULL to comply with what could happen if using sqlite-net and using [NotNull] default constraint that cannot be converted to SQLite syntax.</param>
        public static void AddColumnIfNotExists(SQLiteConnection db, string tableName, string columnName, string type, object defaultValue = null, bool notNull = false)
        {    
            // This check makes a rerun after a partial migration a no-op for this column.
            if (DoesColumnExist(db, tableName, columnName))
            {
                return;
            }

            // Define the SQLite command to execute.
            var sqliteCommand = "ALTER TABLE " + QuoteIdentifier(tableName) + " ADD COLUMN " + QuoteIdentifier(columnName) + " " + type;
            
            // NOT NULL is only added together with a default, because SQLite refuses to add a NOT
            // NULL column without a non-null default. notNull has no effect when defaultValue is
            // null.
            if (defaultValue != null)
            {
                if (notNull)
                {
                    sqliteCommand += " NOT NULL";
                }

                // Argument in DEFAULT() is always a string
                if (defaultValue is string || defaultValue is char)
                {
                    // Single quotes are doubled for the SQL literal: it's becomes
                    // DEFAULT('it''s').
                    sqliteCommand += string.Format(" DEFAULT('{0}')", defaultValue.ToString().Replace("'", "''"));    
                }
                else if (defaultValue is int && ((int)defaultValue < 0))
                {
                    // -1 becomes DEFAULT(-1); the parentheses keep the minus sign inside the
                    // default expression.
                    sqliteCommand += " DEFAULT(" + ((int)defaultValue).ToString(CultureInfo.InvariantCulture) + ")";
                }
                // Other scenarios: int value, bool value, float value, ...
                else
                {
                    // Invariant culture keeps the decimal point, so 1.5 becomes DEFAULT(1.5) and
                    // not DEFAULT(1,5) under cultures that use a comma.
                    sqliteCommand += string.Format(CultureInfo.InvariantCulture, " DEFAULT({0})", defaultValue);
                }

            }

            db.Execute(sqliteCommand);
        }

        /// <summary>
        /// Checks if a given column exists in a given table.
        /// </summary>
        /// <param name="connectionOwner">The connection owner.</param>
        /// <param name="tableName">Name of table to check.</param>
        /// <param name="columnName">Column name to check.</param>
        /// <returns>True if column exists.</returns>
        public static bool DoesColumnExist(IConnectionOwner<SQLiteConnection> connectionOwner, string tableName, string columnName)
        {
            return connectionOwner.Execute(db => 
            {
                return DoesColumnExist(db, tableName, columnName);
            });
        }

        /// <summary>
        /// Checks if a given column exists in a given table.
        /// </summary>
        /// <param name="db">The database connection.</param>
        /// <param name="tableName">Name of table to check.</param>
        /// <param name="columnName">Column name to check.</param>
        /// <returns>True if column exists.</returns>
        public static bool DoesColumnExist(SQLiteConnection db, string tableName, string columnName)
        {
            // A missing table returns no rows, so the result is false. The column name must match
            // exactly, including case.
            return (db.Query<ColumnInfo>("PRAGMA table_info(" + QuoteIdentifier(tableName) + ")").Find(ti => columnName.Equals(ti.name, StringComparison.Ordinal)) != null);
        }

        private static string QuoteIdentifier(string name)
        {
            // Embedded double quotes are doubled and null becomes an empty name: my"tbl becomes
            // "my""tbl".
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        #endregion

        #region Inner Types

        /// <summary>
        /// Interface specifying an interface that executes a migration OUTSIDE of a DB transaction.
        /// </summary>
        public interface IDBMigrator
        {
            #region Properties

            /// <summary>
            /// Gets the version number of the migration.
            /// </summary>
            Version InputVersion { get; }

            /// <summary>
            /// Gets the version number of the migration.
            /// </summary>
            Version OutputVersion { get; }

            #endregion

            #region Methods

            /// <summary>
            /// Migrate a save in separate transactions. This means that the save may
            /// be in a bad state if the migration fails.
            /// </summary>
            /// <param name="connectionOwner">The connection owner.</param>
            void Migrate(IConnectionOwner<SQLiteConnection> connectionOwner);
            #endregion
        }

        /// <summary>
        /// A migrator transacts a SQLiteConnection in a try-catch. Both TryMigrationStep and the migrator are just
        /// shortcuts so that a developer does not forget to do this.
        /// </summary>
        public interface ITransactMigrator : IDBMigrator
        {
            #region Methods

            /// <summary>
            /// Migrate a save using a specific db connection. The migrator type is unspecified, and
            /// derived classes are encouraged to just provide this method, leaving the IDBMigrator
            /// interface methods to be implemented by TransactMigratorBase.
            /// </summary>
            /// <param name="db">The SQLiteConnection instance to use to access the DB.</param>
            void MigrateInTransaction(SQLiteConnection db);
            #endregion
        }

        /// <summary>
        /// Interface specifying an IDBMigrator that can be created to do a migration to an entity.
        /// </summary>
        /// <typeparam name="TEntity">The type of entity to migrate.</typeparam>
        public interface IEntityMigrator<TEntity> : IDBMigrator
        {
            #region Properties

            /// <summary>
            /// Gets or sets the entity to migrate.
            /// </summary>
            TEntity Entity { get; set; }

            #endregion
        }

        private class ColumnInfo
        {
            public int cid { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public int notnull { get; set; }
            public string dflt_value { get; set; }
            public int pk { get; set; }
        }
        #endregion

        /// <summary>
        /// Callback for migration steps.
        /// </summary>
        public interface IMigrationCallback
        {
            #region Methods

            /// <summary>
            /// Each callback receives the connection owner and the input and output schema versions
            /// of the step it reports on.
            /// </summary>
            void AboutToRunMigrationStep(IConnectionOwner<SQLiteConnection> connectionOwner, Version inputSchemaVersion, Version outputSchemaVersion);

            void MigrationStepFailed(IConnectionOwner<SQLiteConnection> connectionOwner, Version inputSchemaVersion, Version outputSchemaVersion);

            void MigrationStepCompleted(IConnectionOwner<SQLiteConnection> connectionOwner, Version inputSchemaVersion, Version outputSchemaVersion);

            #endregion
        }
    }
}
