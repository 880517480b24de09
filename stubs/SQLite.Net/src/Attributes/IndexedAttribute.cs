// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Puts the column in an index. Columns sharing a Name form one index, ordered by Order; without a name the index is Table_Column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexedAttribute : Attribute
    {
        public IndexedAttribute()
        {
        }

        public IndexedAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public IndexedAttribute(string name, int order, bool unique)
            : this(name, order)
        {
            Unique = unique;
        }

        public string Name { get; set; }

        public int Order { get; set; }

        public virtual bool Unique { get; set; }
    }
}
