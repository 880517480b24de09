// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SQLite.Net
{
    /// <summary>
    /// The rows of one table, read when enumerated. Where narrows the rows: a predicate made of
    /// column comparisons becomes part of the SQL, any other is tested on each row read. Other
    /// LINQ operators work on the enumeration.
    /// </summary>
    public class TableQuery<T> : IEnumerable<T>
    {
        readonly string[] _conditions;
        readonly object[] _args;
        readonly Func<T, bool>[] _predicates;

        internal TableQuery(SQLiteConnection connection, TableMapping table)
            : this(connection, table, new string[0], new object[0], new Func<T, bool>[0])
        {
        }

        TableQuery(SQLiteConnection connection, TableMapping table, string[] conditions, object[] args, Func<T, bool>[] predicates)
        {
            Connection = connection;
            Table = table;
            _conditions = conditions;
            _args = args;
            _predicates = predicates;
        }

        SQLiteConnection Connection { get; }

        TableMapping Table { get; }

        public TableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            if (predExpr == null)
                throw new ArgumentNullException(nameof(predExpr));

            if (TableQueryTranslator.TryTranslate(Table, predExpr, out var sql, out var args))
                return new TableQuery<T>(Connection, Table, _conditions.Append(sql).ToArray(), _args.Concat(args).ToArray(), _predicates);
            return new TableQuery<T>(Connection, Table, _conditions, _args, _predicates.Append(predExpr.Compile()).ToArray());
        }

        /// <summary>
        /// Counted by SQLite unless a predicate has to be tested row by row.
        /// </summary>
        public int Count()
        {
            if (_predicates.Length == 0)
                return Connection.ExecuteScalar<int>(Sql("count(*)", false), _args);
            return Enumerable.Count(this);
        }

        public T First()
        {
            return Rows(true).First();
        }

        public T FirstOrDefault()
        {
            return Rows(true).FirstOrDefault();
        }

        public T FirstOrDefault(Expression<Func<T, bool>> predExpr)
        {
            return Where(predExpr).FirstOrDefault();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Rows(false).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerable<T> Rows(bool firstOnly)
        {
            var rows = Connection.DeferredQuery<T>(Sql("*", firstOnly && _predicates.Length == 0), _args);
            return _predicates.Length == 0 ? rows : rows.Where(row => _predicates.All(p => p(row)));
        }

        string Sql(string what, bool limitOne)
        {
            var sql = "select " + what + " from \"" + Table.TableName.Replace("\"", "\"\"") + "\"";
            if (_conditions.Length > 0)
                sql += " where " + string.Join(" and ", _conditions);
            return limitOne ? sql + " limit 1" : sql;
        }
    }
}
