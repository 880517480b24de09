using System;

namespace Snap.Core.Common;

/// <summary>
/// A color of four 0-255 channels, packed as ARGB (alpha in the top byte). A packed value without
/// alpha (RGB) is given its alpha separately.
/// </summary>
public abstract class BritezaColorBase
{
    private int _a;
    private int _r;
    private int _g;
    private int _b;

    protected BritezaColorBase(uint argb)
        : this((int)((argb >> 16) & 0xFF), (int)((argb >> 8) & 0xFF), (int)(argb & 0xFF), (int)((argb >> 24) & 0xFF))
    {
    }

    protected BritezaColorBase(int argb) : this(unchecked((uint)argb))
    {
    }

    protected BritezaColorBase(uint rgb, int alpha)
        : this((int)((rgb >> 16) & 0xFF), (int)((rgb >> 8) & 0xFF), (int)(rgb & 0xFF), alpha)
    {
    }

    protected BritezaColorBase(int rgb, int alpha) : this(unchecked((uint)rgb), alpha)
    {
    }

    protected BritezaColorBase(int red, int green, int blue, int alpha)
    {
        R = red;
        G = green;
        B = blue;
        A = alpha;
    }

    /// <summary>
    /// Alpha, 0 (transparent) to 255 (opaque). Channel values are clamped to 0-255.
    /// </summary>
    public int A
    {
        get => _a;
        set => _a = Clamp(value);
    }

    public int R
    {
        get => _r;
        set => _r = Clamp(value);
    }

    public int G
    {
        get => _g;
        set => _g = Clamp(value);
    }

    public int B
    {
        get => _b;
        set => _b = Clamp(value);
    }

    /// <summary>
    /// The four channels packed as 0xAARRGGBB.
    /// </summary>
    public int ARGB => unchecked((int)(((uint)A << 24) | ((uint)R << 16) | ((uint)G << 8) | (uint)B));

    /// <summary>
    /// Hue in degrees [0, 360), saturation, lightness and alpha in [0, 1].
    /// </summary>
    public void ToHSL(out float h, out float s, out float l, out float a)
    {
        float max = Math.Max(R, Math.Max(G, B));
        float min = Math.Min(R, Math.Min(G, B));
        float delta = max - min;

        h = 0;
        if (delta > 0)
        {
            if (R == max)
                h = 60f * (G - B) / delta % 360;
            else if (G == max)
                h = 60f * (B - R) / delta + 120;
            else
                h = 60f * (R - G) / delta + 240;
        }

        if (h < 0)
            h += 360;

        l = (max + min) / 2f / 255f;
        s = delta == 0 ? 0 : delta / 255f / (1 - Math.Abs(2 * l - 1));
        a = A / 255f;
    }

    private static int Clamp(int value)
    {
        return value < 0 ? 0 : value > 255 ? 255 : value;
    }
}
