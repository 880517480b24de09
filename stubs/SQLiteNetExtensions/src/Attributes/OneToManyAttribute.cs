// Replacement of SQLiteNetExtensions written for this build.
using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a collection property holding the rows of another table whose foreign key points at this row.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute
    {
    }
}
