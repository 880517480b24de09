using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Snap.Core.Atlas.Interfaces.Internal;
using System.Reflection;

namespace Snap.Core.Atlas
{
    /// <summary>
    /// A default contract resolver for deserializing the Atlas Library json. Needed properties are not decoratored with
    /// the JsonProperty attribute and are not writable, so must configure in order to serialize properly.
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.Serialization.DefaultContractResolver" />
    public class AtlasLibraryItemDefaultContractResolver: DefaultContractResolver
    {
        /// <inheritdoc />
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // Properties that are already writable keep the default handling.
            if (property.Writable) return property;

            // Only properties can gain a private setter. Fields and other members are left
            // unchanged.
            if (!(member is PropertyInfo p)) return property;

            // GetSetMethod(true) also finds non-public setters. A get-only property has none and
            // stays read-only.
            var hasPrivateSetter = p.GetSetMethod(true) != null;
            property.Writable = hasPrivateSetter;

            return property;
        }
    }
}
