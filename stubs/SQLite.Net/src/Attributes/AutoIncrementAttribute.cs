// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Marks an integer primary key that SQLite assigns on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }
}
