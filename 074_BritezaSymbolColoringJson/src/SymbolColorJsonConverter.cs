/*
 * Converts a SymbolColor to and from a bare JSON number holding its Rgb value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briteza.SymbolColoring.Json
{
    public class SymbolColorJsonConverter : JsonConverter<SymbolColor>
    {

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "<Pending>")]
        public override SymbolColor Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            // Only a number token that fits an unsigned 32-bit integer is accepted; a negative,
            // fractional or too-large number makes TryGetUInt32 return false and this throws
            // InvalidOperationException.
            if (!reader.TryGetUInt32(out var resultUintColor))
            {
                throw new System.InvalidOperationException();
            }

            return SymbolColor.FromUint(resultUintColor);
        }

        public override void Write(Utf8JsonWriter writer, SymbolColor value, JsonSerializerOptions options)
        {
            // Read turns this number back into a color through FromUint.
            writer.WriteNumberValue(value.Rgb);
        }

    }
}
