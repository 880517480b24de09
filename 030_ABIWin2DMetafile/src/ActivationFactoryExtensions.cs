using System;
using WinRT;

/// <summary>
/// Typed activation-factory lookup used by this projection (in the global namespace, so every
/// file of the projection sees it).
/// </summary>
internal static class ActivationFactoryExtensions
{
    extension(ActivationFactory)
    {
        /// <summary>
        /// The activation factory of <paramref name="typeName"/> queried for the interface
        /// <paramref name="iid"/>.
        /// </summary>
        public static FactoryObjectReference<T> Get<T>(string typeName, Guid iid) where T : unmanaged
        {
            return new FactoryObjectReference<T>(ActivationFactory.Get(typeName, iid));
        }
    }
}
