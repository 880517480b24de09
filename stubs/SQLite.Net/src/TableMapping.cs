// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
    /// <summary>
    /// How a class maps to a table: its name from [Table] (else the class name) and one column per
    /// settable public property not marked [Ignore] (or an attribute derived from it).
    /// </summary>
    public class TableMapping
    {
        internal TableMapping(Type type, IEnumerable<PropertyInfo> properties)
        {
            MappedType = type;

            var tableAttribute = (TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute), true);
            TableName = string.IsNullOrEmpty(tableAttribute?.Name) ? type.Name : tableAttribute.Name;

            Columns = properties
                .Where(p => !Attribute.IsDefined(p, typeof(IgnoreAttribute), true))
                .Select(p => new Column(p))
                .ToArray();

            PK = Columns.FirstOrDefault(c => c.IsPK);
            HasAutoIncPK = PK != null && PK.IsAutoInc;
            InsertColumns = Columns.Where(c => !c.IsAutoInc).ToArray();
        }

        public Type MappedType { get; }

        public string TableName { get; }

        internal Column[] Columns { get; }

        internal Column[] InsertColumns { get; }

        internal Column PK { get; }

        internal bool HasAutoIncPK { get; }

        /// <summary>
        /// Column names compare without case, as SQLite does.
        /// </summary>
        internal Column FindColumn(string columnName)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        internal void SetAutoIncPK(object obj, long id)
        {
            var type = Nullable.GetUnderlyingType(PK.ColumnType) ?? PK.ColumnType;
            PK.SetValue(obj, Convert.ChangeType(id, type));
        }

        /// <summary>
        /// One mapped property.
        /// </summary>
        internal sealed class Column
        {
            readonly PropertyInfo _property;

            public Column(PropertyInfo property)
            {
                _property = property;
                var columnAttribute = (ColumnAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnAttribute), true);
                Name = string.IsNullOrEmpty(columnAttribute?.Name) ? property.Name : columnAttribute.Name;
                PropertyName = property.Name;
                ColumnType = property.PropertyType;
                IsPK = Attribute.IsDefined(property, typeof(PrimaryKeyAttribute), true);
                IsAutoInc = IsPK && Attribute.IsDefined(property, typeof(AutoIncrementAttribute), true);
                IsNullable = !IsPK && !Attribute.IsDefined(property, typeof(NotNullAttribute), true);
                MaxStringLength = ((MaxLengthAttribute)Attribute.GetCustomAttribute(property, typeof(MaxLengthAttribute), true))?.Value;
                Indices = Attribute.GetCustomAttributes(property, typeof(IndexedAttribute), true).Cast<IndexedAttribute>().ToArray();
            }

            public string Name { get; }

            public string PropertyName { get; }

            public Type ColumnType { get; }

            public bool IsPK { get; }

            public bool IsAutoInc { get; }

            public bool IsNullable { get; }

            public int? MaxStringLength { get; }

            public IndexedAttribute[] Indices { get; }

            public object GetValue(object obj)
            {
                return _property.GetValue(obj);
            }

            /// <summary>
            /// A null read into a non-nullable value type leaves the property as it is.
            /// </summary>
            public void SetValue(object obj, object value)
            {
                if (value == null && ColumnType.IsValueType && Nullable.GetUnderlyingType(ColumnType) == null)
                    return;
                _property.SetValue(obj, value);
            }
        }
    }
}
