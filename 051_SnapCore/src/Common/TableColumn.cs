using System;
using System.Linq.Expressions;
using System.Reflection;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Extensions;

namespace Snap.Core.Common;

public class TableColumn
{
    public Type Type { get; private set; }
    public string TableName { get; private set; }
    public string ColumnName { get; private set; }
    public string FullColumnName { get; private set; }

    /// <summary>
    /// Returns the bare column name; use FullColumnName for the table-qualified form.
    /// </summary>
    public override string ToString()
    {
        return ColumnName;
    }

    /// <summary>
    /// The same for a selector typed to object, such as x =&gt; x.Id.
    /// </summary>
    public static TableColumn Factory<TType>(Expression<Func<TType, object>> expression)
    {
        return Factory<TType, object>(expression);
    }

    /// <summary>
    /// Builds the "Table.Column" name for a property selector such as x =&gt; x.Name. The table
    /// name comes from the Table attribute, else the class name.
    /// </summary>
    public static TableColumn Factory<TType, TProperty>(Expression<Func<TType, TProperty>> expression)
    {
        var memberExpression = SnapUtils.FindMemberExpression(expression.Body);
        // The declaring type is used, not TType, so an inherited property gets the base class's
        // table name.
        var type = memberExpression.Member.DeclaringType;
        var typeInfo = type.GetTypeInfo();
        var tableAttribute =
            typeInfo.GetCustomAttribute<TableAttribute>(); // instructs us on the "Table Name"
        var tableName = tableAttribute is not null // this is the name that SQLite.NET uses when it creates the table
            ? tableAttribute.Name
            : typeInfo.Name; // the name of the table as per the corresponding class naming convention

        // The selected member must be a property.
        var propertyInfo = memberExpression.Member as PropertyInfo;
        var columnName = propertyInfo.GetColumnName();

        const string TABLE_COLUMN_NAME_SEPERATOR = ".";
        var fullColumnName = tableName + TABLE_COLUMN_NAME_SEPERATOR + columnName;

        return new TableColumn
        {
            Type = type,
            TableName = tableName,
            ColumnName = columnName,
            FullColumnName = fullColumnName
        };
    }
}
