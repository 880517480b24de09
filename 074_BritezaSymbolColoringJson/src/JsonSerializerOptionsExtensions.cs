/*
 * Registers the five symbol-coloring converters, including the interface-typed wrappers, on a
 * JsonSerializerOptions in place and returns that same instance so calls can be chained.
 */
using System.Text.Json;

namespace Briteza.SymbolColoring.Json
{
    public static class JsonSerializerOptionsExtensions
    {

        public static JsonSerializerOptions AddSymbolColorConverters(this JsonSerializerOptions instance)
        {
            // A null options object is returned as null without throwing.
            if (instance != null)
            {
                instance.Converters.Add(new SymbolPersonJsonConverter());
                instance.Converters.Add(new GenericSymbolPersonJsonConverter());
                instance.Converters.Add(new SymbolPersonColorsJsonConverter());
                instance.Converters.Add(new GenericSymbolPersonColorsJsonConverter());
                instance.Converters.Add(new SymbolColorJsonConverter());
            }
            return instance;
        }

    }
}
