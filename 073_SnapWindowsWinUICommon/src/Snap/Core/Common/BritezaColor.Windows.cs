/*
 * Converts the color record into SkiaSharp and Atlas color values, passing R, G and B through
 * unchanged and turning alpha into a byte with ToByte.
 */
using SkiaSharp;
using Windows.UI;

// Disable unused parameter warnings for superclass interface implementations
#pragma warning disable IDE0060
namespace Snap.Core.Common;

public partial record BritezaColor
{
    public partial SKColor ToSkColor()
    {
        return new SKColor(R, G, B, A.ToByte());
    }

    public partial Briteza.Atlas.Color ToAtlasColor()
    {
        return new Briteza.Atlas.Color
        {
            Alpha = A.ToByte(),
            Blue = B,
            Green = G,
            Red = R
        };
    }
}
