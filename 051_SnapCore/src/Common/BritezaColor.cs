/*
 * Wraps a color stored as packed ARGB and converts it to and from three models: HSV with hue in
 * degrees and ratios in [0,1], HSV with all three on a 0-255 integer scale, and HSL with hue in
 * degrees and ratios in [0,1]. Serialize stores the packed ARGB integer. Equality compares only
 * that packed value.
 */
using System;
using SQLite.Net;

namespace Snap.Core.Common;
public class BritezaColor : BritezaColorBase, ISerializable<int>
{
    public BritezaColor(uint argb) : base(argb)
    {
    }

    public BritezaColor(int argb) : base(argb)
    {
    }

    public BritezaColor(uint rgb, int alpha) : base(rgb, alpha)
    {
    }

    public BritezaColor(int rgb, int alpha) : base(rgb, alpha)
    {
    }

    public BritezaColor(int red, int green, int blue, int alpha = 255) : base(red, green, blue, alpha)
    {
    }

    /// <summary>
    /// Keeps the source's red, green and blue but replaces its alpha.
    /// </summary>
    public BritezaColor(BritezaColor source, int alpha) : base(source.R, source.G, source.B, alpha)
    {
    }

    public int Serialize()
    {
        return ARGB;
    }

    /// <summary>
    /// Converts hue[0,360), saturation[0,1] and value[0,1] to a color with 0-255 R, G and B components.
    /// Out-of-range input yields a color of 0.
    /// </summary>
    /// <param name="hueDegrees">Any value from 0 up to, but not including, 360</param>
    /// <param name="satRatio">Any value from 0 to 1</param>
    /// <param name="vRatio">Any value from 0 to 1</param>
    /// <param name="alpha"></param>
    public static BritezaColor FromHSV_Double(double hueDegrees, double satRatio, double vRatio, int alpha = 255)
    {
        // see https://en.wikipedia.org/wiki/HSL_and_HSV#/media/File:HSV-RGB-comparison.svg

        if (hueDegrees < 0 || hueDegrees >= 360 || satRatio < 0 || satRatio > 1 || vRatio < 0 || vRatio > 1)
            return new BritezaColor(0);

        // c is the chroma, x the middle component and m the amount added to all three so the
        // largest reaches vRatio.
        var c = vRatio * satRatio;
        var x = c * (1 - Math.Abs(hueDegrees / 60 % 2 - 1));
        var m = vRatio - c;

        double r, g, b;

        void SetRGB(double r1, double g1, double b1)
        {
            r = r1;
            g = g1;
            b = b1;
        }

        // Each 60-degree sextant places c, x and 0 differently. For example, hue 90 with
        // saturation and value 1 gives c=1, x=0.5, m=0, so the branch below 120 yields (0.5, 1,
        // 0), which becomes (128, 255, 0).
        if (hueDegrees < 60)
            SetRGB(c, x, 0);
        else if (hueDegrees < 120)
            SetRGB(x, c, 0);
        else if (hueDegrees < 180)
            SetRGB(0, c, x);
        else if (hueDegrees < 240)
            SetRGB(0, x, c);
        else if (hueDegrees < 300)
            SetRGB(x, 0, c);
        else
            SetRGB(c, 0, x);

        // Math.Round uses banker's rounding, so 127.5 becomes 128.
        var iR = (int)Math.Round((r + m) * 255);
        var iG = (int)Math.Round((g + m) * 255);
        var iB = (int)Math.Round((b + m) * 255);
        return new BritezaColor(iR, iG, iB, alpha);
    }

    /// <summary>
    /// Inverse of FromHSV_Double: hue in [0, 360), saturation and value in [0, 1]. The alpha is
    /// not used.
    /// </summary>
    public void ToHSV_Double(out double hueDegrees, out double satRatio, out double vRatio)
    {
        new Briteza.SymbolColoring.SymbolColor((byte)R, (byte)G, (byte)B).ToHSV(out hueDegrees, out satRatio, out vRatio);
    }

    public void ToHSV(out int h, out int s, out int v)
    {
        /* H */
        var Min = R < G && R < B ? R : G < B ? G : B;
        var Max = R > G && R > B ? R : G > B ? G : B;
        v = Max;

        // Black has no hue or saturation, and returning here avoids dividing by zero below.
        if (v == 0)
        {
            h = 0;
            s = 0;
            return;
        }

        // Saturation is scaled to 0-255, and zero means gray, whose hue is left at 0.
        s = (byte)(255 * (Max - Min) / v);
        if (s == 0)
        {
            h = 0;
            return;
        }

        // Hue uses 43 steps per sextant, with red at 0, green at 85 and blue at 171. The & 0xff
        // wraps negative results; for example, (255, 0, 128) gives 43*(-128)/255 = -21, which
        // becomes 235.
        if (Max == R)
            h = (byte)(43 * (G - B) / (Max - Min) & 0xff);
        else if (Max == G)
            h = (byte)(85 + 43 * (B - R) / (Max - Min) & 0xff);
        else
            h = (byte)(171 + 43 * (R - G) / (Max - Min) & 0xff);
    }

    public static BritezaColor FromHSV(int h, int s, int v)
    {
        // Starts from opaque white, so the result always has alpha 255.
        var c = new BritezaColor(255, 255, 255, 255);
        if (s == 0)
        {
            c.R = v;
            c.G = v;
            c.B = v;
        }
        else
        {
            // Hue values from 215 upward give region 5 or more and fall to the default case.
            var t_region = h / 43;
            // Scales the offset within the region to about 0-255, so the >> 8 shifts below act as
            // division by 256.
            var t_remainder = (h - t_region * 43) * 6;

            var t_p = v * (0xff - s) >> 8;
            var t_q = v * (0xff - (s * t_remainder >> 8)) >> 8;
            var t_t = v * (0xff - (s * (0xff - t_remainder) >> 8)) >> 8;

            // For example, h=0, s=255, v=255 gives t_p=0 and t_t=0, so case 0 yields pure red.
            switch (t_region)
            {
                case 0:
                    c.R = v;
                    c.G = t_t;
                    c.B = t_p;
                    break;

                case 1:
                    c.R = t_q;
                    c.G = v;
                    c.B = t_p;
                    break;

                case 2:
                    c.R = t_p;
                    c.G = v;
                    c.B = t_t;
                    break;

                case 3:
                    c.R = t_p;
                    c.G = t_q;
                    c.B = v;
                    break;

                case 4:
                    c.R = t_t;
                    c.G = t_p;
                    c.B = v;
                    break;

                default:
                    c.R = v;
                    c.G = t_p;
                    c.B = t_q;
                    break;
            }
        }

        return c;
    }

    public void ToHSL(out float h, out float s, out float l)
    {
        // Discards the fourth output value.
        ToHSL(out h, out s, out l, out _);
    }

    public static BritezaColor FromHSL(float h, float s, float l, int a = 255)
    {
        // Zero saturation is a gray of 255*l in every channel.
        if (s <= 0.0f)
        {
            return new BritezaColor((int)(255 * l), (int)(255 * l), (int)(255 * l), a);
        }

        var oneThird = 1.0f / 3.0f;
        var twoThirds = 2.0f / 3.0f;
        var sixth = 1.0f / 6.0f;

        var q = l < 0.5f ? l * (1.0f + s) : l + (s - l * s);
        var p = 2.0f * l - q;

        var hNorm = h / 360.0f;

        // Red, green and blue sample the hue at +1/3, 0 and -1/3 of a turn.
        var t = new[] { hNorm + oneThird, hNorm, hNorm - oneThird };

        for (int i = 0; i < 3; i++)
        {
            // Wraps each offset back into [0,1].
            if (t[i] < 0f) t[i]++;
            else if (t[i] > 1) t[i]--;

            if (t[i] < sixth)
            {
                t[i] = p + (q - p) * 6 * t[i];
            }
            else if (t[i] < 0.5)
            {
                t[i] = q;
            }
            else if (t[i] < twoThirds)
            {
                t[i] = p + (q - p) * 6 * (twoThirds - t[i]);
            }
            else
            {
                t[i] = p;
            }
        }

        // Truncates instead of rounding. For example, h=0, s=1, l=0.5 gives q=1 and p=0, so red is
        // 255 and green is 0.
        return new BritezaColor((int)(255 * t[0]), (int)(255 * t[1]), (int)(255 * t[2]), a);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = 17;
            hash = hash * 23 + A.GetHashCode();
            hash = hash * 23 + R.GetHashCode();
            hash = hash * 23 + G.GetHashCode();
            hash = hash * 23 + B.GetHashCode();
            return hash;
        }
    }

    public override bool Equals(object obj)
    {
        // Any object that is not a BritezaColor is never equal.
        var other = obj as BritezaColor;

        if (other is null)
            return false;

        return ARGB == other.ARGB;
    }
}
