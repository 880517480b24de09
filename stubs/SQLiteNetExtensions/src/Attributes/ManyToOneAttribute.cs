// Replacement of SQLiteNetExtensions written for this build.
using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a property holding the row that this row's foreign key points at.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }
}
