// Replacement of SQLiteNetExtensions written for this build.
using SQLite.Net.Attributes;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a property that holds related rows. It derives from IgnoreAttribute, so the property
    /// is never a column of its own table.
    /// </summary>
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        /// <summary>
        /// The property on the related class that points back here; null to find it by type,
        /// empty for none.
        /// </summary>
        public string InverseProperty { get; set; }

        public CascadeOperation CascadeOperations { get; set; }
    }
}
