/*
 * Reads and writes SymbolPerson as an object with an identifier, a primary flag and a color list.
 * The color list is stored as a JSON string holding separately serialized JSON text, produced and
 * parsed with a private options instance that has the color converters registered. Read accepts
 * two spellings for the identifier and the flag, while Write always uses "Identifier" and
 * "Primary". The interface-typed converter forwards to the concrete one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Json
{
    public class SymbolPersonJsonConverter : JsonConverter<SymbolPerson>
    {
        /// <summary>
        /// Used only for the nested Colors text, so it has the color converters whatever options
        /// the caller supplied.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions().AddSymbolColorConverters();

        public override SymbolPerson Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new System.InvalidOperationException();
            }

            // Defaults apply when a property is absent: null name, not primary, no colors.
            string name = null;
            bool isDefault = false;
            IReadOnlyList<SymbolPersonColors> colors = null;

            while (reader.Read())
            {
                //Get out
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    switch (propertyName)
                    {
                        case "Identifier":
                        case "Name":
                            // The reader here is the caller's reference, so this Read moves the
                            // shared position onto the value.
                            reader.Read();
                            name = reader.GetString();
                            break;
                        case "Primary":
                        case "IsPrimaryPerson":
                            reader.Read();
                            // GetBoolean throws if the value is not true or false.
                            isDefault = reader.GetBoolean();
                            break;
                        case "Colors":
                            reader.Read();
                            // Colors holds JSON text inside a string, e.g. "[{\"0\":255}]", which
                            // is parsed as a second document.
                            colors = JsonSerializer.Deserialize<List<SymbolPersonColors>>(reader.GetString(), SerializerOptions);
                            break;
                    }
                }
            }

            // A missing color list becomes empty, and entries that fail ValidateSymbolPersonColors
            // are dropped.
            return new SymbolPerson(name, isDefault, (colors ?? new List<SymbolPersonColors>()).Where(SymbolPersonColors.ValidateSymbolPersonColors));
        }

        public override void Write(Utf8JsonWriter writer, SymbolPerson value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("Identifier");
            writer.WriteStringValue(value.Identifier);

            writer.WritePropertyName("Primary");
            writer.WriteBooleanValue(value.Primary);

            writer.WritePropertyName("Colors");
            // Serializing first and writing the result as a string value is what Read's second
            // parse expects.
            writer.WriteStringValue(JsonSerializer.Serialize(value.Colors, SerializerOptions));

            writer.WriteEndObject();
        }

    }

    /// <summary>
    /// Handles ISymbolPerson-typed values; Read always returns a concrete SymbolPerson.
    /// </summary>
    public class GenericSymbolPersonJsonConverter : JsonConverter<ISymbolPerson>
    {
        private readonly SymbolPersonJsonConverter _impl = new SymbolPersonJsonConverter();

        public override ISymbolPerson Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            return _impl.Read(ref reader, typeToConvert, options);
        }

        public override void Write(Utf8JsonWriter writer, ISymbolPerson value, JsonSerializerOptions options)
        {
            // Other implementations are converted through the SymbolPerson constructor before
            // writing.
            SymbolPerson AsSymbolPerson()
            {
                if (value is SymbolPerson spValue)
                {
                    return spValue;
                }

                return new SymbolPerson(value);
            }

            _impl.Write(writer, AsSymbolPerson(), options);
        }

    }
}
