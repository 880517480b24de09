// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SQLite.Net
{
    /// <summary>
    /// Turns a row predicate into an SQL condition when every part of it is a mapped column
    /// compared with a value that does not depend on the row (joined by &amp;&amp;, || and !).
    /// Equality is null-safe (IS / IS NOT), as in C#. Anything else gives null, and the predicate
    /// is then tested on each row read instead.
    /// </summary>
    internal sealed class TableQueryTranslator
    {
        readonly TableMapping _table;
        readonly ParameterExpression _row;
        readonly List<object> _args = new List<object>();

        TableQueryTranslator(TableMapping table, ParameterExpression row)
        {
            _table = table;
            _row = row;
        }

        public static bool TryTranslate(TableMapping table, LambdaExpression predicate, out string sql, out object[] args)
        {
            var translator = new TableQueryTranslator(table, predicate.Parameters[0]);
            sql = translator.Condition(predicate.Body);
            args = translator._args.ToArray();
            return sql != null;
        }

        string Condition(Expression e)
        {
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                {
                    var b = (BinaryExpression)e;
                    var left = Condition(b.Left);
                    var right = left == null ? null : Condition(b.Right);
                    return right == null ? null : "(" + left + (e.NodeType == ExpressionType.AndAlso ? " and " : " or ") + right + ")";
                }
                case ExpressionType.Not:
                {
                    var operand = Condition(((UnaryExpression)e).Operand);
                    return operand == null ? null : "not " + operand;
                }
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    return Comparison((BinaryExpression)e);
                case ExpressionType.MemberAccess:
                {
                    var column = Column(e);
                    return column != null && (Nullable.GetUnderlyingType(e.Type) ?? e.Type) == typeof(bool) ? "(" + column + " = 1)" : null;
                }
                case ExpressionType.Call:
                {
                    var call = (MethodCallExpression)e;
                    if (call.Method.Name == nameof(object.Equals) && call.Object != null && call.Arguments.Count == 1)
                        return Compare(call.Object, call.Arguments[0], ExpressionType.Equal);
                    return null;
                }
                default:
                    // SQLite.Net-PCL throws NotSupportedException for an expression it cannot
                    // compile, so there an unsupported Where fails instead of being tested on each
                    // row.
                    return null;
            }
        }

        string Comparison(BinaryExpression b)
        {
            return Compare(b.Left, b.Right, b.NodeType) ?? Compare(b.Right, b.Left, Mirror(b.NodeType));
        }

        string Compare(Expression columnSide, Expression valueSide, ExpressionType op)
        {
            var column = Column(columnSide);
            if (column == null || !TryEvaluate(valueSide, out var value))
                return null;

            if (op == ExpressionType.Equal || op == ExpressionType.NotEqual)
            {
                _args.Add(value);
                // SQLite.Net-PCL writes is and is not only when the value is null, and = or !=
                // otherwise; with is not, a row whose column is NULL matches x != 5, as it would
                // in C#, where != leaves it out.
                return "(" + column + (op == ExpressionType.Equal ? " is ?)" : " is not ?)");
            }

            if (value == null)
                return null;
            _args.Add(value);
            switch (op)
            {
                case ExpressionType.LessThan: return "(" + column + " < ?)";
                case ExpressionType.LessThanOrEqual: return "(" + column + " <= ?)";
                case ExpressionType.GreaterThan: return "(" + column + " > ?)";
                default: return "(" + column + " >= ?)";
            }
        }

        static ExpressionType Mirror(ExpressionType op)
        {
            switch (op)
            {
                case ExpressionType.LessThan: return ExpressionType.GreaterThan;
                case ExpressionType.LessThanOrEqual: return ExpressionType.GreaterThanOrEqual;
                case ExpressionType.GreaterThan: return ExpressionType.LessThan;
                case ExpressionType.GreaterThanOrEqual: return ExpressionType.LessThanOrEqual;
                default: return op;
            }
        }

        /// <summary>
        /// The quoted column name when e reads a mapped property of the row (conversions aside).
        /// </summary>
        string Column(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;

            if (e is MemberExpression member && member.Expression == _row)
            {
                var column = _table.Columns.FirstOrDefault(c => c.PropertyName == member.Member.Name);
                if (column != null && IsPlainValue(column.ColumnType))
                    return "\"" + column.Name.Replace("\"", "\"\"") + "\"";
            }
            return null;
        }

        /// <summary>
        /// Types stored as themselves, so that a bound value compares as C# compares it.
        /// </summary>
        static bool IsPlainValue(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return (type.IsPrimitive && type != typeof(char) && type != typeof(IntPtr) && type != typeof(UIntPtr)) || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                || type == typeof(DateTime) || type == typeof(TimeSpan);
        }

        bool TryEvaluate(Expression e, out object value)
        {
            value = null;
            if (new RowFinder(_row).Uses(e))
                return false;
            switch (e)
            {
                case ConstantExpression constant:
                    value = constant.Value;
                    break;
                case MemberExpression { Expression: ConstantExpression closure, Member: System.Reflection.FieldInfo field }:
                    value = field.GetValue(closure.Value);
                    break;
                default:
                    value = Expression.Lambda(e).Compile().DynamicInvoke();
                    break;
            }
            return true;
        }

        sealed class RowFinder : ExpressionVisitor
        {
            readonly ParameterExpression _row;
            bool _found;

            public RowFinder(ParameterExpression row)
            {
                _row = row;
            }

            public bool Uses(Expression e)
            {
                Visit(e);
                return _found;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                _found |= node == _row;
                return node;
            }
        }
    }
}
