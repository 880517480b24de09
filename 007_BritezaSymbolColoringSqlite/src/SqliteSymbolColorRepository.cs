/*
 * Reads and writes symbol color data in an SQLite file. Reads go through a lazily opened read-only
 * connection, and its table mappings and schema version are cached in fields. Enumeration walks
 * the distinct symbol ids and loads each symbol's people through GetPeopleForSymbol. Persist drops
 * the cached connection and schema version, deletes the file and rebuilds all three tables in one
 * transaction, so later reads reopen the new file. Replacement lookups check the stored schema
 * version first and return nothing for files at or below 1.0.3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite.Net;
using SQLite.Net.Interop;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Sqlite
{
    public sealed class SqliteSymbolColorRepository : IEnumerable<ISymbolColorInfo>, ISymbolPeopleFinder, IDisposable
    {
        #region Public Interface

        #region Construction

        public SqliteSymbolColorRepository(ISQLitePlatform sqlitePlatform, string dbFilePath)
        {
            _sqlitePlatform = sqlitePlatform;
            _dbFilePath = dbFilePath;
        }

        #endregion

        #region ISymbolPeopleFinder implementation

        /// <summary>
        /// Returns null when the symbol has no rows. Returns the shared empty list when its only
        /// row has empty SerializedColors, which covers both the SymbolId-only row Persist writes
        /// for a symbol without people and a single person with no colors. Otherwise it returns
        /// every row. symbolData is not read.
        /// </summary>
        public IReadOnlyList<ISymbolPerson> GetPeopleForSymbol(int symbolId, byte[] symbolData)
        {
            // ORDER BY IsPrimary DESC puts rows whose IsPrimary is true ahead of the rest.
            var people = Connection.Query<SqliteSymbolPerson>($"SELECT * FROM {SymbolPersonTable.TableName} WHERE {nameof(SqliteSymbolPerson.SymbolId)} = {symbolId} ORDER BY {nameof(SqliteSymbolPerson.IsPrimary)} DESC");

            if (people.Count == 0)
            {
                return null;
            }
            else if (people.Count == 1 && string.IsNullOrEmpty(people[0].SerializedColors))
            {
                return EmptyList;
            }
            else
            {
                return people;
            }
        }

        #endregion

        /// <summary>
        /// ExecuteScalar takes the first column of the first row returned.
        /// </summary>
        public string GetRepositoryVersion()
        {
            return Connection.ExecuteScalar<string>("SELECT FileVersion FROM Properties");
        }

        #region IEnumerable<ISymbolColorInfo> implementation

        /// <summary>
        /// Streams a prepared statement over the distinct SymbolId values and yields one
        /// SymbolColorInfo per symbol as it goes, skipping any symbol whose lookup returns null.
        /// Disposing the iterator early still runs the finally block, so the statement is always
        /// finalized.
        /// </summary>
        public IEnumerator<ISymbolColorInfo> GetEnumerator()
        {
            var sql = $"SELECT DISTINCT {nameof(SqliteSymbolPerson.SymbolId)} FROM {SymbolPersonTable.TableName}";

            // The statement stays open across yields, so each nested GetPeopleForSymbol query runs
            // on the same connection while it is still active.
            var statement = Connection.Platform.SQLiteApi.Prepare2(Connection.Handle, sql);
            try
            {
                while (Connection.Platform.SQLiteApi.Step(statement) == Result.Row)
                {
                    var symbolId = Connection.Platform.SQLiteApi.ColumnInt(statement, 0);
                    var people = GetPeopleForSymbol(symbolId, null);
                    if (people != null)
                        yield return new SymbolColorInfo(symbolId, people);
                }
            }
            finally
            {
                Connection.Platform.SQLiteApi.Finalize(statement);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Files with schema 1.0.3 or earlier are never queried for replacements. The WHERE column
        /// name comes from SqliteSymbolPerson but is the same text, SymbolId, that the replacement
        /// table uses.
        /// </summary>
        public ISymbolColorReplacement GetSymbolColorReplacement(int symbolId)
        {
            if (SchemaVersion <= SqliteSchema.V1_0_3)
                return null;

            return Connection.FindWithQuery<SqliteSymbolReplacement>($"SELECT * FROM {SymbolReplacementTable.TableName} WHERE {nameof(SqliteSymbolPerson.SymbolId)} = {symbolId}");
        }

        public IEnumerable<ISymbolColorReplacement> GetSymbolColorReplacements()
        {
            if (SchemaVersion <= SqliteSchema.V1_0_3)
                return Enumerable.Empty<ISymbolColorReplacement>();

            var sql = $"SELECT * FROM {SymbolReplacementTable.TableName}";
            return Connection.Query<SqliteSymbolReplacement>(sql);
        }

        /// <summary>
        /// Closes the cached read connection and clears the cached schema version, so later reads
        /// reopen the file and re-read its version. It then deletes any existing file and writes a
        /// fresh one. It returns false if anything inside the transaction throws; exceptions from
        /// deleting or opening the file are not caught here.
        /// </summary>
        public bool Persist(
            IReadOnlyCollection<ISymbolColorInfo> symbols,
            IReadOnlyCollection<ISymbolColorReplacement> replacements,
            Version fileVersion)
        {
            _connection?.Dispose();
            _connection = null;
            _schemaVersion = null;
            if (File.Exists(_dbFilePath))
                File.Delete(_dbFilePath);

            // This is a separate writable connection, because the cached Connection is opened
            // read-only.
            using (var conn = new SQLiteConnection(_sqlitePlatform, _dbFilePath, true))
            {
                try
                {
                    // Create Tables
                    conn.BeginTransaction();

                    // Properties gets exactly one row, and its SchemaVersion is always
                    // CurrentVersion, whatever fileVersion is passed.
                    conn.CreateTable<Properties>();
                    conn.CreateTable<SqliteSymbolPerson>();
                    conn.CreateTable<SqliteSymbolReplacement>();

                    var fileMetadata = new Properties
                    {
                        FileVersion = fileVersion.ToString(),
                        SchemaVersion = SqliteSchema.CurrentVersion.ToString()
                    };

                    conn.Insert(fileMetadata);

                    if (symbols != null)
                    {
                        foreach (var symbol in symbols)
                        {
                            // Each person becomes one row. A symbol with no people still gets a
                            // SymbolId-only row, so it is still enumerated and GetPeopleForSymbol
                            // returns an empty list for it rather than null.
                            if (symbol.People.Count > 0)
                            {
                                foreach (var person in symbol.People)
                                {
                                    var symbolPerson = new SqliteSymbolPerson
                                    {
                                        SymbolId = symbol.SymbolId,
                                        Identifier = person.Identifier,
                                        IsPrimary = person.Primary,
                                        Colors = person.Colors
                                    };

                                    // Insert reads SerializedColors, which serializes the assigned
                                    // Colors to JSON, or stores an empty string when the
                                    // collection is empty.
                                    conn.Insert(symbolPerson);
                                }
                            }
                            else
                            {
                                var symbolPerson = new SqliteSymbolPerson
                                {
                                    SymbolId = symbol.SymbolId,
                                };

                                conn.Insert(symbolPerson);
                            }
                        }
                    }

                    // SymbolId is the replacement table's primary key, so two replacements for the
                    // same symbol make Insert throw and Persist return false.
                    if (replacements != null)
                    {
                        foreach (var replacement in replacements)
                        {
                            var symbolReplacement = new SqliteSymbolReplacement
                            {
                                SymbolId = replacement.SymbolId,
                                Colors = replacement.Colors,
                            };

                            conn.Insert(symbolReplacement);
                        }
                    }

                    // Nothing is committed unless every insert succeeds. On an exception, the
                    // using block disposes the connection without committing.
                    conn.Commit();
                }
                catch (Exception)
                {
                    return false;
                }

            }

            return true;
        }

        #endregion

        #region Implementation

        #region Dispose Pattern

        /// <summary>
        /// Closes only the cached read connection; a later read reopens it through Connection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// One list is shared across all calls and instances and is exposed only as IReadOnlyList,
        /// so callers must not cast and modify it.
        /// </summary>
        static readonly List<ISymbolPerson> EmptyList = new List<ISymbolPerson>();

        readonly ISQLitePlatform _sqlitePlatform;
        readonly string _dbFilePath;

        /// <summary>
        /// Set on first use by Connection and cleared by both Persist and Dispose.
        /// </summary>
        SQLiteConnection _connection;
        TableMapping _symbolPersonTable;
        TableMapping _symbolReplacementTable;
        /// <summary>
        /// Cleared by Persist, because the rewritten file carries CurrentVersion instead of the old
        /// value.
        /// </summary>
        Version _schemaVersion;

        #endregion

        #region Internal properties

        /// <summary>
        /// Opened on first use and kept until Dispose or Persist; read-only, so reads never modify the file.
        /// </summary>
        SQLiteConnection Connection => _connection ?? (_connection = new SQLiteConnection(_sqlitePlatform, _dbFilePath, SQLiteOpenFlags.ReadOnly));

        /// <summary>
        /// The table name is taken from the mapping, so queries follow the Table attribute, here
        /// SymbolPerson.
        /// </summary>
        TableMapping SymbolPersonTable => _symbolPersonTable ?? (_symbolPersonTable = Connection.GetMapping<SqliteSymbolPerson>());

        TableMapping SymbolReplacementTable => _symbolReplacementTable ?? (_symbolReplacementTable = Connection.GetMapping<SqliteSymbolReplacement>());

        /// <summary>
        /// The version is parsed once per cached value. Version.Parse throws if the stored string
        /// is null or malformed.
        /// </summary>
        Version SchemaVersion => _schemaVersion ?? (_schemaVersion = Version.Parse(Connection.ExecuteScalar<string>("SELECT SchemaVersion FROM Properties")));

        #endregion

        #endregion
    }
}
