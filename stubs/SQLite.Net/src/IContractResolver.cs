// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net
{
    /// <summary>
    /// Creates the objects that query rows are read into.
    /// </summary>
    public interface IContractResolver
    {
        object CreateObject(Type type, object[] constructorArgs = null);
    }
}
