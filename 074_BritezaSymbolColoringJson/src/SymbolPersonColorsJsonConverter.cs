/*
 * Reads and writes SymbolPersonColors as a JSON object keyed by the short strings "0" to "4" for
 * skin, hair, interior line, eye and eye highlight. Read gathers whatever colors it finds into a
 * dictionary under those short keys and builds the result from it, so any color not found stays
 * null; Write emits only the colors that are set. The interface-typed converter forwards both
 * directions to a private instance of the concrete converter.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Json
{
    public class SymbolPersonColorsJsonConverter : JsonConverter<SymbolPersonColors>
    {

        //These are the key represenation; used for save/load - I need to use this insead of the property names because they can change over version.
        private const string SkinKey = "0";
        private const string HairKey = "1";
        private const string LineKey = "2";
        private const string EyeKey = "3";
        private const string HighlightKey = "4";

        /// <summary>
        /// The reader must be on the object's opening brace; anything else throws.
        /// </summary>
        public override SymbolPersonColors Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                throw new System.InvalidOperationException();
            }

            // Holds parsed colors under the short keys, whichever spelling the input used.
            var colors = new Dictionary<string, SymbolColor>();

            // The reader is passed by value, so the Read here advances only this copy; the outer
            // loop then meets the value token itself and skips it because it is neither a property
            // name nor the end of the object.
            void TryReadColor(Utf8JsonReader reader, string key)
            {
                reader.Read();
                // A number outside the unsigned 32-bit range leaves the key unset, so that color
                // ends up null.
                if(reader.TryGetUInt32(out var colorResult))
                {
                    // Indexer assignment lets a later duplicate win, e.g. {"SkinColor":1,"0":2}
                    // yields skin color 2.
                    colors[key] = SymbolColor.FromUint(colorResult);
                }
            }

            // Gives null for any key that was never read.
            SymbolColor? TryGetColor(string key)
            {
                if (colors.TryGetValue(key, out SymbolColor color))
                {
                    return color;
                }

                return null;
            }

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject)
                {
                    break;
                }

                if (reader.TokenType == JsonTokenType.PropertyName)
                {
                    var propertyName = reader.GetString();
                    // Both the short keys and the longer property names are accepted; any other
                    // property name is ignored.
                    switch (propertyName)
                    {
                        case "SkinColor":
                        case SkinKey:
                            TryReadColor(reader, SkinKey);
                            break;
                        case "HairColor":
                        case HairKey:
                            TryReadColor(reader, HairKey);
                            break;
                        case "InteriorLineColor":
                        case LineKey:
                            TryReadColor(reader, LineKey);
                            break;
                        case "EyeColor":
                        case EyeKey:
                            TryReadColor(reader, EyeKey);
                            break;
                        case HighlightKey:
                        case "EyeHighlightColor":
                            TryReadColor(reader, HighlightKey);
                            break;
                    }
                }
            }
            // Argument order is skin, hair, interior line, eye, highlight, matching the keys "0"
            // to "4".
            return new SymbolPersonColors(TryGetColor(SkinKey), TryGetColor(HairKey), TryGetColor(LineKey), TryGetColor(EyeKey), TryGetColor(HighlightKey));
        }

        /// <summary>
        /// Always writes the short keys. For example, colors with only skin and eye set produce
        /// {"0":skin,"3":eye}.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, SymbolPersonColors value, JsonSerializerOptions options)
        {
            void TryWriteColor(string name, SymbolColor? color)
            {
                if (!color.HasValue)
                {
                    return;
                }

                writer.WritePropertyName(name);
                writer.WriteNumberValue(color.Value.Rgb);
            }

            writer.WriteStartObject();
            TryWriteColor(SkinKey, value.SkinColor);
            TryWriteColor(HairKey, value.HairColor);
            TryWriteColor(LineKey, value.InteriorLineColor);
            TryWriteColor(EyeKey, value.EyeColor);
            TryWriteColor(HighlightKey, value.EyeHighlightColor);
            writer.WriteEndObject();
        }

    }

    /// <summary>
    /// Lets ISymbolPersonColors values use the same format; Read always returns a concrete
    /// SymbolPersonColors.
    /// </summary>
    public class GenericSymbolPersonColorsJsonConverter : JsonConverter<ISymbolPersonColors>
    {
        private readonly SymbolPersonColorsJsonConverter _impl = new SymbolPersonColorsJsonConverter();

        public override ISymbolPersonColors Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            return _impl.Read(ref reader, typeToConvert, options);
        }

        public override void Write(Utf8JsonWriter writer, ISymbolPersonColors value, JsonSerializerOptions options)
        {
            // Other implementations are copied into a SymbolPersonColors so the concrete Write can
            // handle them.
            SymbolPersonColors ToSymbolPersonColors()
            {
                if (value is SymbolPersonColors spcValue)
                {
                    return spcValue;
                }

                return new SymbolPersonColors(value);
            }

            _impl.Write(writer, ToSymbolPersonColors(), options);
        }

    }
}
