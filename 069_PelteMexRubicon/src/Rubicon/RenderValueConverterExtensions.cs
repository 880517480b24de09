/*
 * Adds a typed ConvertTo: it passes typeof(T) to the converter and casts the returned object to T.
 * A mismatched result throws InvalidCastException.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Rubicon
{
    public static class RenderValueConverterExtensions
    {
        public static T ConvertTo<T>(this IRendererValueConverter conveter, object value)
        {
            return (T)conveter.ConvertTo(value, typeof(T));
        }
    }
}
