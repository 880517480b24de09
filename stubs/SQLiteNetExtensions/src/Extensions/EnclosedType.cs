// Replacement of SQLiteNetExtensions written for this build.
namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// How a relationship property holds its entities: one entity, an array or a list.
    /// </summary>
    public enum EnclosedType
    {
        None,
        Array,
        List
    }
}
