// Replacement of SQLiteNetExtensions written for this build.
using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a property holding the single related row of another table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : RelationshipAttribute
    {
    }
}
