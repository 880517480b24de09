// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Declares a text column's length: varchar(Value).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MaxLengthAttribute : Attribute
    {
        public MaxLengthAttribute(int length)
        {
            Value = length;
        }

        public int Value { get; }
    }
}
