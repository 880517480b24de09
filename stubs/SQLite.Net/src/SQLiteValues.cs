// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// Moves .NET values in and out of statements and names their column types. Integers, bools and
    /// enums are SQLite integers; DateTime is ticks (or ISO text when not stored as ticks),
    /// DateTimeOffset and TimeSpan are ticks; Guid is its "D" text; byte[] is a blob; an
    /// ISerializable&lt;T&gt; is stored as its T; any other type goes through the connection's blob
    /// serializer.
    /// </summary>
    internal static class SQLiteValues
    {
        const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        public static string SqlType(TableMapping.Column column, bool storeDateTimeAsTicks, IDictionary<Type, string> extraTypeMappings, IBlobSerializer serializer)
        {
            return SqlType(column.ColumnType, column.MaxStringLength, storeDateTimeAsTicks, extraTypeMappings, serializer);
        }

        static string SqlType(Type clrType, int? maxStringLength, bool storeDateTimeAsTicks, IDictionary<Type, string> extraTypeMappings, IBlobSerializer serializer)
        {
            var type = Nullable.GetUnderlyingType(clrType) ?? clrType;

            if (extraTypeMappings != null && extraTypeMappings.TryGetValue(type, out var mapped))
                return mapped;
            if (type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short)
                || type == typeof(ushort) || type == typeof(int) || type == typeof(uint) || type.IsEnum)
                return "integer";
            if (type == typeof(long) || type == typeof(ulong) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset))
                return "bigint";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return "float";
            if (type == typeof(string))
                return maxStringLength.HasValue ? "varchar(" + maxStringLength.Value + ")" : "varchar";
            if (type == typeof(DateTime))
                return storeDateTimeAsTicks ? "bigint" : "datetime";
            if (type == typeof(byte[]))
                return "blob";
            if (type == typeof(Guid))
                return "varchar(36)";
            var serializedType = SerializedType(type);
            if (serializedType != null)
                return SqlType(serializedType, maxStringLength, storeDateTimeAsTicks, extraTypeMappings, serializer);
            if (serializer != null)
                return "blob";

            throw new NotSupportedException("Don't know about " + type);
        }

        public static void Bind(ISQLiteApi api, IDbStatement stmt, int index, object value, bool storeDateTimeAsTicks, IBlobSerializer serializer)
        {
            Check(api, stmt, BindValue(api, stmt, index, value, storeDateTimeAsTicks, serializer));
        }

        static int BindValue(ISQLiteApi api, IDbStatement stmt, int index, object value, bool storeDateTimeAsTicks, IBlobSerializer serializer)
        {
            switch (value)
            {
                case null:
                    return api.BindNull(stmt, index);
                case string s:
                    return api.BindText16(stmt, index, s, -1, IntPtr.Zero);
                case bool b:
                    return api.BindInt(stmt, index, b ? 1 : 0);
                case int i:
                    return api.BindInt(stmt, index, i);
                case byte or sbyte or short or ushort:
                    return api.BindInt(stmt, index, Convert.ToInt32(value, CultureInfo.InvariantCulture));
                case long l:
                    return api.BindInt64(stmt, index, l);
                case uint or ulong:
                    return api.BindInt64(stmt, index, unchecked((long)Convert.ToUInt64(value, CultureInfo.InvariantCulture)));
                case float or double or decimal:
                    return api.BindDouble(stmt, index, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                case Enum e:
                    return api.BindInt64(stmt, index, Convert.ToInt64(e, CultureInfo.InvariantCulture));
                case DateTime dt:
                    return storeDateTimeAsTicks
                        ? api.BindInt64(stmt, index, dt.Ticks)
                        : api.BindText16(stmt, index, dt.ToString(DateTimeFormat, CultureInfo.InvariantCulture), -1, IntPtr.Zero);
                case DateTimeOffset dto:
                    return api.BindInt64(stmt, index, dto.UtcTicks);
                case TimeSpan ts:
                    return api.BindInt64(stmt, index, ts.Ticks);
                case Guid g:
                    return api.BindText16(stmt, index, g.ToString(), -1, IntPtr.Zero);
                case byte[] bytes:
                    return api.BindBlob(stmt, index, bytes, -1, IntPtr.Zero);
            }

            var serializedType = SerializedType(value.GetType());
            if (serializedType != null)
            {
                var serialized = typeof(ISerializable<>).MakeGenericType(serializedType).GetMethod(nameof(ISerializable<object>.Serialize)).Invoke(value, null);
                return BindValue(api, stmt, index, serialized, storeDateTimeAsTicks, serializer);
            }
            if (serializer != null)
                return api.BindBlob(stmt, index, serializer.Serialize(value), -1, IntPtr.Zero);

            throw new NotSupportedException("Cannot store type: " + value.GetType());
        }

        static void Check(ISQLiteApi api, IDbStatement stmt, int result)
        {
            if ((Result)result != Result.OK)
                throw SQLiteException.New((Result)result, "Cannot bind parameter: " + (Result)result);
        }

        /// <summary>
        /// Reads column index as clrType; an SQL NULL reads as null.
        /// </summary>
        public static object Read(ISQLiteApi api, IDbStatement stmt, int index, Type clrType, IBlobSerializer serializer, IContractResolver resolver)
        {
            var colType = api.ColumnType(stmt, index);
            if (colType == ColType.Null)
                return null;

            var type = Nullable.GetUnderlyingType(clrType) ?? clrType;

            if (type == typeof(string))
                return api.ColumnText16(stmt, index);
            if (type == typeof(int))
                return api.ColumnInt(stmt, index);
            if (type == typeof(long))
                return api.ColumnInt64(stmt, index);
            if (type == typeof(bool))
                return api.ColumnInt64(stmt, index) != 0;
            if (type == typeof(double))
                return api.ColumnDouble(stmt, index);
            if (type == typeof(float))
                return (float)api.ColumnDouble(stmt, index);
            if (type == typeof(decimal))
                return (decimal)api.ColumnDouble(stmt, index);
            if (type.IsEnum)
                return colType == ColType.Text
                    ? Enum.Parse(type, api.ColumnText16(stmt, index))
                    : Enum.ToObject(type, api.ColumnInt64(stmt, index));
            if (type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort) || type == typeof(uint))
                return Convert.ChangeType(api.ColumnInt64(stmt, index), type, CultureInfo.InvariantCulture);
            if (type == typeof(ulong))
                return unchecked((ulong)api.ColumnInt64(stmt, index));
            if (type == typeof(DateTime))
                return colType == ColType.Text
                    ? DateTime.Parse(api.ColumnText16(stmt, index), CultureInfo.InvariantCulture)
                    : new DateTime(api.ColumnInt64(stmt, index));
            if (type == typeof(DateTimeOffset))
                return new DateTimeOffset(api.ColumnInt64(stmt, index), TimeSpan.Zero);
            if (type == typeof(TimeSpan))
                return new TimeSpan(api.ColumnInt64(stmt, index));
            if (type == typeof(Guid))
                return colType == ColType.Blob
                    ? new Guid(api.ColumnByteArray(stmt, index))
                    : new Guid(api.ColumnText16(stmt, index));
            if (type == typeof(byte[]))
                return api.ColumnByteArray(stmt, index);
            if (type == typeof(object))
            {
                switch (colType)
                {
                    case ColType.Integer: return api.ColumnInt64(stmt, index);
                    case ColType.Float: return api.ColumnDouble(stmt, index);
                    case ColType.Text: return api.ColumnText16(stmt, index);
                    default: return api.ColumnByteArray(stmt, index);
                }
            }
            var serializedType = SerializedType(type);
            if (serializedType != null)
                return resolver.CreateObject(type, new[] { Read(api, stmt, index, serializedType, serializer, resolver) });
            if (serializer != null)
                return serializer.Deserialize(api.ColumnByteArray(stmt, index), type);

            throw new NotSupportedException("Don't know how to read " + type);
        }

        /// <summary>
        /// T when type implements ISerializable&lt;T&gt;, else null.
        /// </summary>
        static Type SerializedType(Type type)
        {
            return type.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISerializable<>))
                ?.GetGenericArguments()[0];
        }
    }
}
