using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Snap.Core.Atlas.Interfaces.Internal;
using Snap.Core.Atlas.Models;
using System;

namespace Snap.Core.Atlas
{
    /// <summary>
    /// An atlas library item converter that is able to select the atlas library item type from the json stream sent
    /// from the atlas server. 
    /// </summary>
    public class AtlasLibraryItemConverter : CustomCreationConverter<IAtlasLibraryItemDescriptor>
    {
        /// <inheritdoc />
        public override IAtlasLibraryItemDescriptor Create(Type objectType)
        {
            // The concrete type depends on the JSON's ItemType, so creation without the object is
            // unsupported. ReadJson never calls this overload.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the atlas library item based on the object json.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="jObject">The j object.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public IAtlasLibraryItemDescriptor Create(Type objectType, JObject jObject)
        {
            // The parse result is ignored. A missing, null or unrecognised ItemType leaves t at
            // the enum's default value, and the switch handles it like a parsed one. Matching is
            // case-sensitive.
            Enum.TryParse((string)(JToken)jObject.Property("ItemType"), out AtlasLibraryItemType t);

            switch (t)
            {
                case AtlasLibraryItemType.Folder:
                    return new AtlasLibraryFolder();
                case AtlasLibraryItemType.Activity:
                    return new AtlasLibraryActivity();
                default:
                    // Any item type other than Folder or Activity fails the whole deserialization.
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Reads the json to create the atlas library item.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        /// The object value.
        /// </returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Buffers the whole object so ItemType can be read before the target type is chosen.
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            IAtlasLibraryItemDescriptor target = Create(objectType, jObject);

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            // Properties were filled from a new reader over the buffered object, because the
            // original reader is already past it.
            return target;
        }
    }
}
