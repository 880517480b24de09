// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Puts the column in a unique index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class UniqueAttribute : IndexedAttribute
    {
        public override bool Unique
        {
            get => true;
            set { }
        }
    }
}
