// Replacement of SQLite.Net-PCL written for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net.Interop;

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// Public instance properties with a getter and a setter of any access, the most derived one
    /// where a property is redeclared.
    /// </summary>
    internal class ReflectionServiceWin32 : IReflectionService
    {
        public IEnumerable<PropertyInfo> GetPublicInstanceProperties(Type mappedType)
        {
            if (mappedType == null)
                throw new ArgumentNullException(nameof(mappedType));

            var seen = new HashSet<string>();
            for (var type = mappedType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (property.GetIndexParameters().Length > 0 || property.GetMethod == null || property.SetMethod == null)
                        continue;
                    if (seen.Add(property.Name))
                        yield return property;
                }
            }
        }
    }
}
