// Replacement of SQLiteNetExtensions written for this build.
using System;
using SQLite.Net.Attributes;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks the column holding the primary key of a row of ForeignType. The column is indexed,
    /// since related rows are looked up by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
