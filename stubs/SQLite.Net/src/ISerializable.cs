// Replacement of SQLite.Net-PCL written for this build.
namespace SQLite.Net
{
    /// <summary>
    /// A property type that stores itself as one SQLite value of type T: Serialize gives the
    /// value written, and the type's constructor taking a T rebuilds it when read.
    /// </summary>
    public interface ISerializable<T>
    {
        T Serialize();
    }
}
