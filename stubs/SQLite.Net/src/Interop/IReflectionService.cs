// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SQLite.Net.Interop
{
    /// <summary>
    /// Finds the properties a table mapping turns into columns.
    /// </summary>
    public interface IReflectionService
    {
        IEnumerable<PropertyInfo> GetPublicInstanceProperties(Type mappedType);
    }
}
