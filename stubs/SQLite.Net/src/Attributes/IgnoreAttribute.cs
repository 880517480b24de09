// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Keeps a property out of the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class IgnoreAttribute : Attribute
    {
    }
}
