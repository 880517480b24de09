// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// An open SQLite database with an object mapping on top: classes map to tables through
    /// TableMapping, and rows are read into new objects by column name. Every statement is
    /// prepared, bound and stepped through the platform's ISQLiteApi. One thread at a time.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        readonly IDictionary<string, TableMapping> _mappings;
        int _transactionDepth;
        bool _open;

        /// <summary>
        /// Opens (creating if needed) the file for reading and writing.
        /// </summary>
        public SQLiteConnection(
            ISQLitePlatform sqlitePlatform,
            string databasePath,
            bool storeDateTimeAsTicks = true,
            IBlobSerializer serializer = null,
            IDictionary<string, TableMapping> tableMappings = null,
            IDictionary<Type, string> extraTypeMappings = null,
            IContractResolver resolver = null)
            : this(sqlitePlatform, databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, storeDateTimeAsTicks,
                serializer, tableMappings, extraTypeMappings, resolver)
        {
        }

        /// <summary>
        /// Opens the file with openFlags as sqlite3_open_v2 takes them; throws SQLiteException
        /// when SQLite cannot open it. tableMappings, when given, is the mapping cache (keyed by
        /// the mapped type's full name); extraTypeMappings gives column types for property types.
        /// </summary>
        public SQLiteConnection(
            ISQLitePlatform sqlitePlatform,
            string databasePath,
            SQLiteOpenFlags openFlags,
            bool storeDateTimeAsTicks = true,
            IBlobSerializer serializer = null,
            IDictionary<string, TableMapping> tableMappings = null,
            IDictionary<Type, string> extraTypeMappings = null,
            IContractResolver resolver = null)
        {
            Platform = sqlitePlatform ?? throw new ArgumentNullException(nameof(sqlitePlatform));
            if (string.IsNullOrEmpty(databasePath))
                throw new ArgumentException("Must be specified", nameof(databasePath));

            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
            Serializer = serializer;
            ExtraTypeMappings = extraTypeMappings ?? new Dictionary<Type, string>();
            Resolver = resolver ?? ContractResolver.Current;
            _mappings = tableMappings ?? new Dictionary<string, TableMapping>();

            var r = Platform.SQLiteApi.Open(databasePath, out var handle, (int)openFlags, IntPtr.Zero);
            Handle = handle;
            if (r != Result.OK)
            {
                var message = Platform.SQLiteApi.Errmsg16(handle);
                Platform.SQLiteApi.Close(handle);
                throw SQLiteException.New(r, $"Could not open database file: {databasePath} ({r}: {message})");
            }

            _open = true;
            Platform.SQLiteApi.BusyTimeout(Handle, 100);
        }

        public ISQLitePlatform Platform { get; }

        public IDbHandle Handle { get; private set; }

        public string DatabasePath { get; }

        bool StoreDateTimeAsTicks { get; }

        IBlobSerializer Serializer { get; }

        IContractResolver Resolver { get; }

        IDictionary<Type, string> ExtraTypeMappings { get; }

        /// <summary>
        /// The mappings made so far on this connection (or in the cache it was given).
        /// </summary>
        public IEnumerable<TableMapping> TableMappings => _mappings.Values;

        #region Mapping

        public TableMapping GetMapping(Type type)
        {
            var key = type.FullName ?? type.Name;
            if (!_mappings.TryGetValue(key, out var mapping))
            {
                mapping = new TableMapping(type, Platform.ReflectionService.GetPublicInstanceProperties(type));
                _mappings[key] = mapping;
            }
            return mapping;
        }

        public TableMapping GetMapping<T>()
        {
            return GetMapping(typeof(T));
        }

        /// <summary>
        /// The table's columns as PRAGMA table_info lists them; empty when there is no such table.
        /// </summary>
        public List<ColumnInfo> GetTableInfo(string tableName)
        {
            return Query<ColumnInfo>("pragma table_info(" + Quote(tableName) + ")");
        }

        /// <summary>
        /// Creates the table of T, or adds the columns it lacks when it already exists, then
        /// creates the indexes its [Indexed]/[Unique] columns declare.
        /// </summary>
        public int CreateTable<T>()
        {
            return CreateTable(typeof(T));
        }

        int CreateTable(Type type)
        {
            var map = GetMapping(type);
            var existing = GetTableInfo(map.TableName);
            var count = 0;

            if (existing.Count == 0)
            {
                var declarations = string.Join(", ", map.Columns.Select(ColumnDeclaration));
                count = Execute("create table if not exists " + Quote(map.TableName) + "(" + declarations + ")");
            }
            else
            {
                foreach (var column in map.Columns.Where(c => !existing.Any(e => string.Equals(e.Name, c.Name, StringComparison.OrdinalIgnoreCase))))
                {
                    Execute("alter table " + Quote(map.TableName) + " add column " + ColumnDeclaration(column));
                }
            }

            var indexes = map.Columns
                .SelectMany(c => c.Indices.Select(i => (Index: i, Column: c)))
                .GroupBy(x => string.IsNullOrEmpty(x.Index.Name) ? map.TableName + "_" + x.Column.Name : x.Index.Name);
            foreach (var index in indexes)
            {
                var unique = index.Any(x => x.Index.Unique);
                var columns = string.Join(", ", index.OrderBy(x => x.Index.Order).Select(x => Quote(x.Column.Name)));
                Execute("create " + (unique ? "unique " : "") + "index if not exists " + Quote(index.Key)
                    + " on " + Quote(map.TableName) + "(" + columns + ")");
            }

            return count;
        }

        string ColumnDeclaration(TableMapping.Column column)
        {
            var declaration = Quote(column.Name) + " " + SQLiteValues.SqlType(column, StoreDateTimeAsTicks, ExtraTypeMappings, Serializer);
            if (column.IsPK)
                declaration += " primary key";
            if (column.IsAutoInc)
                declaration += " autoincrement";
            if (!column.IsNullable)
                declaration += " not null";
            return declaration;
        }

        #endregion

        #region Statements

        /// <summary>
        /// Runs one statement with ? parameters bound in order; returns the rows it changed.
        /// </summary>
        public int Execute(string query, params object[] args)
        {
            var stmt = Prepare(query, args);
            try
            {
                var r = Platform.SQLiteApi.Step(stmt);
                if (r != Result.Done && r != Result.Row)
                    throw SQLiteException.New(r, Platform.SQLiteApi.Errmsg16(Handle));
                return Platform.SQLiteApi.Changes(Handle);
            }
            finally
            {
                Platform.SQLiteApi.Finalize(stmt);
            }
        }

        /// <summary>
        /// The first column of the first row as T; default(T) when there is no row or it is NULL.
        /// </summary>
        public T ExecuteScalar<T>(string query, params object[] args)
        {
            var stmt = Prepare(query, args);
            try
            {
                var r = Platform.SQLiteApi.Step(stmt);
                if (r == Result.Row)
                {
                    var value = SQLiteValues.Read(Platform.SQLiteApi, stmt, 0, typeof(T), Serializer, Resolver);
                    return value == null ? default : (T)value;
                }
                if (r != Result.Done)
                    throw SQLiteException.New(r, Platform.SQLiteApi.Errmsg16(Handle));
                return default;
            }
            finally
            {
                Platform.SQLiteApi.Finalize(stmt);
            }
        }

        public List<T> Query<T>(string query, params object[] args)
        {
            return DeferredQuery<T>(query, args).ToList();
        }

        /// <summary>
        /// Rows are read only as the result is enumerated; the statement is finalized when the
        /// enumeration ends or is disposed.
        /// </summary>
        public IEnumerable<T> DeferredQuery<T>(string query, params object[] args)
        {
            return DeferredQuery(GetMapping(typeof(T)), query, args).Cast<T>();
        }

        public List<object> Query(TableMapping map, string query, params object[] args)
        {
            return DeferredQuery(map, query, args).ToList();
        }

        public IEnumerable<object> DeferredQuery(TableMapping map, string query, params object[] args)
        {
            var api = Platform.SQLiteApi;
            var stmt = Prepare(query, args);
            try
            {
                var count = api.ColumnCount(stmt);
                var columns = new TableMapping.Column[count];
                for (var i = 0; i < count; i++)
                    columns[i] = map.FindColumn(api.ColumnName16(stmt, i));

                Result r;
                while ((r = api.Step(stmt)) == Result.Row)
                {
                    var obj = Resolver.CreateObject(map.MappedType);
                    for (var i = 0; i < count; i++)
                    {
                        if (columns[i] == null)
                            continue;
                        columns[i].SetValue(obj, SQLiteValues.Read(api, stmt, i, columns[i].ColumnType, Serializer, Resolver));
                    }
                    yield return obj;
                }
                if (r != Result.Done)
                    throw SQLiteException.New(r, api.Errmsg16(Handle));
            }
            finally
            {
                api.Finalize(stmt);
            }
        }

        IDbStatement Prepare(string query, object[] args)
        {
            if (!_open)
                throw SQLiteException.New(Result.Error, "Cannot use a closed connection");

            var stmt = Platform.SQLiteApi.Prepare2(Handle, query);
            try
            {
                if (args != null)
                {
                    for (var i = 0; i < args.Length; i++)
                        SQLiteValues.Bind(Platform.SQLiteApi, stmt, i + 1, args[i], StoreDateTimeAsTicks, Serializer);
                }
            }
            catch
            {
                Platform.SQLiteApi.Finalize(stmt);
                throw;
            }
            return stmt;
        }

        #endregion

        #region Objects

        public TableQuery<T> Table<T>()
        {
            return new TableQuery<T>(this, GetMapping(typeof(T)));
        }

        /// <summary>
        /// The row with that primary key, or default(T) when there is none.
        /// </summary>
        public T Find<T>(object pk)
        {
            var map = GetMapping(typeof(T));
            return Query<T>(SelectByPrimaryKey(map), pk).FirstOrDefault();
        }

        public T FindWithQuery<T>(string query, params object[] args)
        {
            return DeferredQuery<T>(query, args).FirstOrDefault();
        }

        /// <summary>
        /// The row with that primary key; InvalidOperationException when there is none.
        /// </summary>
        public T Get<T>(object pk)
        {
            var map = GetMapping(typeof(T));
            return Query<T>(SelectByPrimaryKey(map), pk).First();
        }

        public T Get<T>(Expression<Func<T, bool>> predicate)
        {
            return Table<T>().Where(predicate).First();
        }

        /// <summary>
        /// Inserts every column but an auto-increment key, then sets that key from the new rowid.
        /// </summary>
        public int Insert(object obj)
        {
            if (obj == null)
                return 0;

            var map = GetMapping(obj.GetType());
            var columns = map.InsertColumns;

            string sql;
            if (columns.Length == 0)
                sql = "insert into " + Quote(map.TableName) + " default values";
            else
                sql = "insert into " + Quote(map.TableName) + "(" + string.Join(",", columns.Select(c => Quote(c.Name)))
                    + ") values (" + string.Join(",", columns.Select(_ => "?")) + ")";

            var count = Execute(sql, columns.Select(c => c.GetValue(obj)).ToArray());

            if (map.HasAutoIncPK)
                map.SetAutoIncPK(obj, Platform.SQLiteApi.LastInsertRowid(Handle));

            return count;
        }

        /// <summary>
        /// Inserts each object; with runInTransaction all or none are inserted.
        /// </summary>
        public int InsertAll(System.Collections.IEnumerable objects, bool runInTransaction = true)
        {
            var count = 0;
            void InsertEach()
            {
                foreach (var obj in objects)
                    count += Insert(obj);
            }

            if (runInTransaction)
                RunInTransaction(InsertEach);
            else
                InsertEach();
            return count;
        }

        /// <summary>
        /// Writes every column of the row with obj's primary key; NotSupportedException without one.
        /// </summary>
        public int Update(object obj)
        {
            if (obj == null)
                return 0;

            var map = GetMapping(obj.GetType());
            var pk = map.PK ?? throw new NotSupportedException("Cannot update " + map.TableName + ": it has no PK");
            var columns = map.Columns.Where(c => c != pk).ToArray();
            if (columns.Length == 0)
                return 0;

            var sql = "update " + Quote(map.TableName) + " set " + string.Join(",", columns.Select(c => Quote(c.Name) + " = ? "))
                + " where " + Quote(pk.Name) + " = ?";
            var args = columns.Select(c => c.GetValue(obj)).Concat(new[] { pk.GetValue(obj) }).ToArray();
            return Execute(sql, args);
        }

        /// <summary>
        /// Deletes the row with obj's primary key; NotSupportedException without one.
        /// </summary>
        public int Delete(object objectToDelete)
        {
            var map = GetMapping(objectToDelete.GetType());
            var pk = map.PK ?? throw new NotSupportedException("Cannot delete " + map.TableName + ": it has no PK");
            return Execute("delete from " + Quote(map.TableName) + " where " + Quote(pk.Name) + " = ?", pk.GetValue(objectToDelete));
        }

        static string SelectByPrimaryKey(TableMapping map)
        {
            var pk = map.PK ?? throw new NotSupportedException("Cannot find in " + map.TableName + ": it has no PK");
            return "select * from " + Quote(map.TableName) + " where " + Quote(pk.Name) + " = ?";
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Starts a transaction; InvalidOperationException when one is already open.
        /// </summary>
        public void BeginTransaction()
        {
            if (_transactionDepth > 0)
                throw new InvalidOperationException("Cannot begin a transaction while already in a transaction.");
            Execute("begin transaction");
            _transactionDepth = 1;
        }

        public void Commit()
        {
            if (_transactionDepth == 0)
                return;
            _transactionDepth = 0;
            Execute("commit");
        }

        /// <summary>
        /// Rolls the whole transaction back; nothing happens outside one.
        /// </summary>
        public void Rollback()
        {
            if (_transactionDepth == 0)
                return;
            _transactionDepth = 0;
            Execute("rollback");
        }

        /// <summary>
        /// Opens a savepoint (a transaction when none is open) and returns its name.
        /// </summary>
        string SaveTransactionPoint()
        {
            var depth = ++_transactionDepth;
            var name = "S" + Guid.NewGuid().ToString("N") + "D" + depth;
            try
            {
                Execute("savepoint " + name);
            }
            catch
            {
                _transactionDepth--;
                throw;
            }
            return name;
        }

        void Release(string savepoint)
        {
            Execute("release " + savepoint);
            _transactionDepth = Math.Max(0, _transactionDepth - 1);
        }

        void RollbackTo(string savepoint)
        {
            Execute("rollback to " + savepoint);
            Release(savepoint);
        }

        /// <summary>
        /// Runs action inside a savepoint: released when it returns, rolled back (and the exception
        /// rethrown) when it throws. Calls may nest.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            var savepoint = SaveTransactionPoint();
            try
            {
                action();
            }
            catch (Exception)
            {
                if (_transactionDepth > 0)
                    RollbackTo(savepoint);
                throw;
            }
            Release(savepoint);
        }

        #endregion

        public void Close()
        {
            if (!_open)
                return;
            _open = false;
            Platform.SQLiteApi.Close(Handle);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Close();
        }

        static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// One row of PRAGMA table_info.
        /// </summary>
        public class ColumnInfo
        {
            [Column("name")]
            public string Name { get; set; }
        }
    }
}
