/*
 * Holds a 24-bit RGB color as a packed value plus separate channel bytes, and converts it to and
 * from hex strings, packed integers, HSV and HSL. Equality and hashing use only the packed Rgb
 * value, so colors built by different routes compare equal when their channels match. The HSV
 * conversions work in doubles, with hue in degrees and the other components as 0–1 ratios, while
 * ToHSL works in floats on 0–255 channels.
 */
using System;
using System.Globalization;

namespace Briteza.SymbolColoring
{
    /// <summary>
    /// Encapsulates an RGB color value. With no alpha value. 24-bit only.
    /// </summary>
    public readonly struct SymbolColor : IEquatable<SymbolColor>
    {
        /// <summary>
        /// Returns null instead of throwing for null, empty or non-hex input. For example,
        /// "#FF8800" keeps its last six characters "FF8800" and yields Rgb 0xFF8800, while "#F80"
        /// is not trimmed and fails on the '#'.
        /// </summary>
        public static SymbolColor? FromHexString(string hexString)
        {
            if (string.IsNullOrEmpty(hexString))
                return null;

            // Take a RGB 24-bit value at the end of the string ignoring other information
            if (hexString.Length > 6)
                hexString = hexString.Substring(hexString.Length - 6, 6);

            // Short inputs are not expanded as shorthand: "ABC" parses as 0x000ABC.
            if (!uint.TryParse(hexString, NumberStyles.HexNumber, null, out var color))
                return null;

            return new SymbolColor(color);
        }

        public static SymbolColor FromUint(uint rgbColor)
        {
            // Produces the same color as the uint constructor; the byte masks drop any bits above
            // the low 24.
            var r = (byte)((rgbColor >> 16) & 0xFF);
            var g = (byte)((rgbColor >> 8) & 0xFF);
            var b = (byte)((rgbColor & 0xFF));

            return new SymbolColor(r, g, b);
        }

        public static SymbolColor FromHSV(double hueDegrees, double satRatio, double vRatio)
        {
            // Rejects a hue outside [0, 360) or a ratio outside [0, 1] with an ArgumentException
            // that carries no message.
            if (hueDegrees < 0 || hueDegrees >= 360 ||
                satRatio < 0 || satRatio > 1 ||
                vRatio < 0 || vRatio > 1)
            {
                throw new ArgumentException();
            }

            var chroma = vRatio * satRatio;
            // hue2 is the second-largest component. For example, hue 90 with s 1 and v 1 gives
            // chroma 1 and hue2 = 1 * (1 - |1.5 % 2 - 1|) = 0.5.
            var hue2 = chroma * (1 - Math.Abs(((hueDegrees / 60) % 2) - 1));
            // match lifts all three components so that the largest one equals vRatio.
            var match = vRatio - chroma;

            double r1, g1, b1;

            // Each 60-degree sector puts chroma and hue2 in a different pair of channels; hue 90
            // from the example lands in the second sector, giving r 0.5, g 1, b 0.
            if (hueDegrees < 60)
            {
                r1 = chroma;
                g1 = hue2;
                b1 = 0;
            }
            else if (hueDegrees < 120)
            {
                r1 = hue2;
                g1 = chroma;
                b1 = 0;
            }
            else if (hueDegrees < 180)
            {
                r1 = 0;
                g1 = chroma;
                b1 = hue2;
            }
            else if (hueDegrees < 240)
            {
                r1 = 0;
                g1 = hue2;
                b1 = chroma;
            }
            else if (hueDegrees < 300)
            {
                r1 = hue2;
                g1 = 0;
                b1 = chroma;
            }
            else
            {
                r1 = chroma;
                g1 = 0;
                b1 = hue2;
            }

            // Scales to 0–255 with Math.Round, whose default midpoint rounding goes to even: the
            // example's red 0.5 * 255 = 127.5 becomes 128, giving (128, 255, 0).
            var r = (byte)Math.Round((r1 + match) * 255);
            var g = (byte)Math.Round((g1 + match) * 255);
            var b = (byte)Math.Round((b1 + match) * 255);

            return new SymbolColor(r, g, b);
        }

        public SymbolColor(uint rgbColor)
        {
            // The top byte is discarded, so 0xFF123456 and 0x00123456 build equal colors.
            Rgb = rgbColor & 0xFFFFFF;
            Red = (byte)((rgbColor >> 16) & 0xFF);
            Green = (byte)((rgbColor >> 8) & 0xFF);
            Blue = (byte) ((rgbColor) & 0xFF);
        }

        public SymbolColor(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
            // Packs the channels as 0xRRGGBB; for example (0x12, 0x34, 0x56) gives 0x123456.
            Rgb = ((uint) red << 16) | (uint) (green << 8) | blue;
        }

        public uint Rgb { get; }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public bool Equals(SymbolColor other)
        {
            // Only Rgb is compared, because both constructors derive the channel bytes from the
            // same value, so the two cannot disagree.
            return Rgb == other.Rgb;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact type, so a boxed non-null SymbolColor? matches, but a uint with
            // the same value does not.
            if (obj == null || obj.GetType() != typeof(SymbolColor))
                return false;

            return Equals((SymbolColor)obj);
        }

        public override int GetHashCode()
        {
            // Rgb never exceeds 0xFFFFFF, so the cast is always non-negative and distinct colors
            // get distinct hashes.
            return (int)Rgb;
        }

        public void ToHSV(out double hueDegrees, out double satRatio, out double vRatio)
        {
            // https://en.wikipedia.org/wiki/HSL_and_HSV#Standard_RGB_.E2.86.92_HSV

            var r1 = Red / 255.0;
            var g1 = Green / 255.0;
            var b1 = Blue / 255.0;

            var cmax = Math.Max(r1, g1);
            cmax = Math.Max(cmax, b1);

            var cmin = Math.Min(r1, g1);
            cmin = Math.Min(cmin, b1);

            var delta = cmax - cmin;
            // With epsilon at 0, only exact grays, where all channels are equal, take the
            // undefined-hue path.
            const double epsilon = 0;

            if (delta == epsilon)
            {
                // Special case for grayscale values. 
                // "Hue is formally undefined but conventionally is set to 0"
                hueDegrees = 0;
            }
            else if (cmax == r1)
            {
                // C# % keeps the sign of the dividend, so this can be negative: (255, 0, 128)
                // gives 60 * (-0.502 % 6) ≈ -30.1, which the step below corrects to about 329.9.
                hueDegrees = 60 * (((g1 - b1) / delta) % 6);
            }
            else if (cmax == g1)
            {
                hueDegrees = 60 * (((b1 - r1) / delta) + 2);
            }
            else
            {
                hueDegrees = 60 * (((r1 - g1) / delta) + 4);
            }

            // Ensure values are in [0, 360].
            if (hueDegrees < 0)
                hueDegrees += 360;

            if (delta == epsilon)
            {
                // Special case for grayscale values. 
                // "Saturation is formally undefined but conventionally is set to 0"
                satRatio = 0;
            }
            else
            {
                // cmax is nonzero here, because delta is nonzero.
                satRatio = delta / cmax;
            }

            vRatio = cmax;
        }

        /// <summary>
        /// Works on raw 0–255 floats, unlike ToHSV, and normalizes only lightness and saturation; h
        /// is in degrees.
        /// </summary>
        public void ToHSL(out float h, out float s, out float l)
        {
            // https://en.wikipedia.org/wiki/HSL_and_HSV#Standard_RGB_.E2.86.92_HSV
            float r1 = Red;
            float g1 = Green;
            float b1 = Blue;

            float max = Math.Max(r1, g1);
            max = Math.Max(max, b1);

            float min = Math.Min(r1, g1);
            min = Math.Min(min, b1);

            float delta = max - min;
            float sum = max + min;

            h = 0;

            if (max != min)
            {
                float inverseDelta = 60.0f / delta;

                if (r1 == max)
                    h = inverseDelta * (g1 - b1) % 360;
                else if (g1 == max)
                    h = (inverseDelta * (b1 - r1)) + 120;
                else
                    h = (inverseDelta * (r1 - g1)) + 240;
            }

            // The remainder in the red-maximum branch can come out negative, and the 360 check
            // folds that endpoint to 0, so h stays in [0, 360).
            if (h < 0)
                h += 360;
            else if (h == 360)
                h = 0;

            l = sum / 2.0f / 255;

            // Testing delta first avoids 0/0 for black, where sum is also 0.
            if (delta == 0)
            {
                s = 0;
            }
            else if (l <= 0.5f)
            {
                s = delta / sum;
            }
            else
            {
                // 510 is 2 * 255. For example, (255, 128, 128) gives sum 383 and delta 127, so l ≈
                // 0.75 and s = 127 / (510 - 383) = 1.0.
                s = delta / (510.0f - sum);
            }
        }
    }
}
