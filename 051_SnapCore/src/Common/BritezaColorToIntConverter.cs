using System;
using Newtonsoft.Json;

namespace Snap.Core.Common
{
    /// <summary>
    /// Writes a <see cref="BritezaColor"/> to JSON as its packed ARGB int and reads it back.
    /// </summary>
    public class BritezaColorToIntConverter : JsonConverter<BritezaColor>
    {
        public override void WriteJson(JsonWriter writer, BritezaColor value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(value.Serialize());
        }

        public override BritezaColor ReadJson(JsonReader reader, Type objectType, BritezaColor existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            return new BritezaColor(Convert.ToInt32(reader.Value));
        }
    }
}
