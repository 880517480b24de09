// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Names the column a property maps to (the property name when absent).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
