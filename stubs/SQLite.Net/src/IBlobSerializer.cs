// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net
{
    /// <summary>
    /// Stores property types that SQLite has no column type for as blobs.
    /// </summary>
    public interface IBlobSerializer
    {
        byte[] Serialize<T>(T obj);

        object Deserialize(byte[] data, Type type);

        bool CanDeserialize(Type type);
    }
}
