/*
 * An SKPaint that always begins with round caps and joins and antialiasing, then takes colour,
 * stroke width, style and blend mode from arguments, another SnapPaint, or a comma-separated
 * string. Serialize and the string constructor are inverses, using seven invariant-culture fields
 * ordered red, green, blue, alpha, width, style, blend mode. Equality and hashing compare only
 * those four settings.
 */
using System;
using System.Globalization;
using SkiaSharp;
using SQLite.Net;

namespace Snap.Core.Common
{
    public class SnapPaint : SKPaint, IEquatable<SnapPaint>, ISerializable<string>
    {
        public static readonly float DefaultStrokeWidth = 15;

        /// <summary>
        /// Every other constructor chains here, so the round cap, round join and antialias defaults
        /// apply to all instances; they are not part of the serialized form.
        /// </summary>
        private SnapPaint() : base()
        {
            // Set some defaults

            StrokeCap = SKStrokeCap.Round;
            StrokeJoin = SKStrokeJoin.Round;

            IsAntialias = true;
        }

        public SnapPaint(SKColor color, float strokeWidth,
            SKPaintStyle style = SKPaintStyle.Stroke,
            SKBlendMode blendMode = SKBlendMode.SrcOver)
            : this()
        {
            Color = color;
            StrokeWidth = strokeWidth;
            Style = style;
            BlendMode = blendMode;
        }

        public SnapPaint(string data)
            : this()
        {
            // Deserialize from ctor

            var split = data.Split(',');

            // Expects at least seven fields in Serialize's order, e.g. "255,0,0,255,15,1,3" gives
            // opaque red, width 15, style value 1 and blend-mode value 3.
            Color = new SKColor(Convert.ToByte(split[0]), Convert.ToByte(split[1]), Convert.ToByte(split[2]), Convert.ToByte(split[3]));
            // Invariant culture means a width like 12.5 is read with a dot, which keeps it from
            // clashing with the comma that separates fields.
            StrokeWidth = Convert.ToSingle(split[4], CultureInfo.InvariantCulture);
            Style = (SKPaintStyle)Convert.ToInt32(split[5]);
            BlendMode = (SKBlendMode)Convert.ToInt32(split[6]);
        }

        public SnapPaint(SnapPaint otherSnapPaint)
            : this()
        {
            Color = otherSnapPaint.Color;
            StrokeWidth = otherSnapPaint.StrokeWidth;
            Style = otherSnapPaint.Style;
            BlendMode = otherSnapPaint.BlendMode;
        }


        public bool Equals(SnapPaint other)
        {
            if (!BlendMode.Equals(other.BlendMode))
                return false;
            if (!Color.Equals(other.Color))
                return false;
            if (!StrokeWidth.Equals(other.StrokeWidth))
                return false;
            if (!Style.Equals(other.Style))
                return false;

            return true;
        }


		public string Serialize()
			=> FormattableString.Invariant($"{Color.Red},{Color.Green},{Color.Blue},{Color.Alpha},{StrokeWidth},{(int)Style},{(int)BlendMode}");
		
		public override int GetHashCode()
        {
            // XOR of the same four values Equals compares, so equal paints always produce equal
            // hashes.
            return BlendMode.GetHashCode() ^
                    Color.GetHashCode() ^
                    StrokeWidth.GetHashCode() ^
                    Style.GetHashCode();
        }
    }
}
