// Replacement of SQLite.Net-PCL written for this build.
using System;

namespace SQLite.Net
{
    /// <summary>
    /// The resolver used when a connection is given none: the type's constructor, public or not.
    /// </summary>
    internal sealed class ContractResolver : IContractResolver
    {
        public static readonly ContractResolver Current = new ContractResolver();

        public object CreateObject(Type type, object[] constructorArgs = null)
        {
            return constructorArgs == null || constructorArgs.Length == 0
                ? Activator.CreateInstance(type, nonPublic: true)
                : Activator.CreateInstance(type, constructorArgs);
        }
    }
}
