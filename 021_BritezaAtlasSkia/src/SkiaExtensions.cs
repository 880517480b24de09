/*
 * Converts this program's rectangles, points, matrices, colors and fonts into SkiaSharp types, and
 * configures SKPaint objects for text, fills and strokes. Font paints resolve their typeface
 * through a static cache keyed by family and style, so each family/style pair is loaded once and
 * then shared. SetFillPaint and SetStrokePaint set a paint's style, color and stroke options, then
 * add a gradient shader or dash effect. All gradient helpers first map unit coordinates onto the
 * target rect through SetGradientPoints, then build the shader.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;
using SKMatrix = SkiaSharp.SKMatrix;
using SKPaint = SkiaSharp.SKPaint;
using SKPaintStyle = SkiaSharp.SKPaintStyle;
using SKPath = SkiaSharp.SKPath;
using SKPathEffect = SkiaSharp.SKPathEffect;
using SKPoint = SkiaSharp.SKPoint;
using SKRect = SkiaSharp.SKRect;
using SKRectI = SkiaSharp.SKRectI;
using SKColor = SkiaSharp.SKColor;
using SKStrokeCap = SkiaSharp.SKStrokeCap;
using SKStrokeJoin = SkiaSharp.SKStrokeJoin;

namespace Briteza.Atlas.Skia
{
    /// <summary>
    /// Extension methods only; the one piece of state is the static typeface Cache used by
    /// ToSkiaFontPaint.
    /// </summary>
    internal static class SkiaExtensions
    {
        #region Conversions

        /// <summary>
        /// Turns an origin-plus-size rect into Skia's edge form: X 5, Width 10 gives Left 5, Right
        /// 15.
        /// </summary>
        public static SKRect ToSkiaRect(this AtomRectF rect)
        {
            return new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        }

        public static SKRect ToSkiaRect(this AtomRectF? rect)
        {
            // A null rect becomes SKRect.Empty, all edges zero, so callers get a zero-size rect
            // rather than an exception.
            return rect.HasValue ? new SKRect(rect.Value.X, rect.Value.Y, rect.Value.X + rect.Value.Width, rect.Value.Y + rect.Value.Height) : SKRect.Empty;
        }

        public static SKRect ToSkiaRect(this AtomRect rect)
        {
            return new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        }

        public static SKRectI ToSkiaRectI(this AtomRect rect)
        {
            return new SKRectI(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        }

        public static SKRect ToSkiaRect(this Rectangle rect)
        {
            return new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        }

        public static SKRect ToSkiaRect(this RectangleF rect)
        {
            return new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        }

        public static SKRectI ToSkiaRectI(this Rectangle rect)
        {
            return new SKRectI(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        }

        public static SKRectI ToSkiaRectI(this SKRect rect)
        {
            // Left and Top are truncated but Right and Bottom are rounded: (1.7, 2.2, 10.4, 10.6)
            // becomes (1, 2, 10, 11).
            return new SKRectI((int)rect.Left, (int)rect.Top, (int)Math.Round(rect.Right), (int)Math.Round(rect.Bottom));
        }

        public static SKRect ToSkiaRect(this BritezaAtlasRect rect)
        {
            return new SKRect(rect.Left, rect.Top, rect.Left + rect.Width, rect.Top + rect.Height);
        }

        public static BritezaAtlasRect ToAtlasRect(this SKRect rect)
        {
            return new BritezaAtlasRect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public static Rectangle ToSystemDrawingRect(this SKRect rect)
        {
            // Every component is truncated toward zero, and width and height are converted
            // separately from the edges, so (1.7, 0, 10.4, 5) gives X 1 and Width 8.
            return new Rectangle((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
        }

        public static SKPoint ToSkiaPoint(this AtomPointF point)
        {
            return new SKPoint(point.X, point.Y);
        }

        public static SKRectI MapRectI(this SKMatrix matrix, Rectangle rect)
        {
            // Maps the rect through the matrix in float space, then converts to integers with the
            // truncate/round rule of ToSkiaRectI.
            return matrix.MapRect(rect.ToSkiaRect()).ToSkiaRectI();
        }

        public static SKRectI MapRectI(this SKMatrix matrix, SKRect rect)
        {
            return matrix.MapRect(rect).ToSkiaRectI();
        }

        public static SKMatrix ToSkiaMatrix(this AtomMatrix matrix)
        {
            // With fewer than six elements there is no full affine transform to read, so identity
            // is returned.
            if (matrix.Elements.Length < 6)
                return SKMatrix.CreateIdentity();

            // SKMatrix values are row-major (ScaleX, SkewX, TransX, SkewY, ScaleY, TransY, then
            // perspective), so m21 becomes SkewX, m12 SkewY, and elements 4 and 5 the translation.
            // Example: {1, 0, 0, 1, 10, 20} maps to a translation by (10, 20).
            float[] values = new[]
            {
                matrix.Elements[0],
                matrix.Elements[2],
                matrix.Elements[4],

                matrix.Elements[1],
                matrix.Elements[3],
                matrix.Elements[5],

                0.0f,
                0.0f,
                1.0f,
            };

            // Setting Values replaces all nine entries, including the perspective row given above.
            return new SKMatrix { Values = values };
        }

        public static SKColor ToSkiaColor(this Color? color)
        {
            // ToArgb packs alpha, red, green and blue into 0xAARRGGBB, the same layout SKColor
            // uses, so the cast keeps every channel; a null color becomes fully transparent.
            return color.HasValue ? new SKColor((uint)color.Value.ToArgb()) : SkiaSharp.SKColors.Transparent;
        }

        public static SKColor ToSkiaColor(this Color color)
        {
            return new SKColor((uint)color.ToArgb());
        }

        public static SKColor ToSkiaColor(this BritezaAtlasColor color)
        {
            return new SKColor((byte)color.R, (byte)color.G, (byte)color.B, (byte)color.A);
        }

        public static SKColor ToInvertedSkiaColor(this Color color)
        {
            // Each color channel is replaced by 255 minus itself while alpha is kept: (10, 200,
            // 255) becomes (245, 55, 0).
            return new SKColor((byte)(255 - color.R), (byte)(255 - color.G), (byte)(255 - color.B), color.A);
        }

        public static SKPaint ToSkiaFontPaint(this AtomFont atomFont, IBritezaAtlasFontService fontService, SKColor color)
        {
            // Only the Bold and Italic flags count; every other style maps to normal weight,
            // normal width and upright slant.
            SkiaSharp.SKFontStyleWeight weight = atomFont.Style.HasFlag(AtomFontStyle.Bold)
                ? SkiaSharp.SKFontStyleWeight.Bold
                : SkiaSharp.SKFontStyleWeight.Normal;
            SkiaSharp.SKFontStyleSlant slant =
                atomFont.Style.HasFlag(AtomFontStyle.Italic) ? SkiaSharp.SKFontStyleSlant.Italic : SkiaSharp.SKFontStyleSlant.Upright;
            string fontFamilyName = atomFont.Family;
            SkiaSharp.SKFontStyle style = new SkiaSharp.SKFontStyle(weight, SkiaSharp.SKFontStyleWidth.Normal, slant);
            BritezaAtlasSkiaFontInfo fontInfo = new BritezaAtlasSkiaFontInfo(fontFamilyName, style);
            SkiaSharp.SKTypeface typeface;
            // A cache miss resolves the typeface once and stores it, so later paints for the same
            // family and style reuse that typeface object.
            if (!Cache.TryGetValue(fontInfo, out typeface))
            {
                // When the font service gives a file path the typeface is loaded from that file;
                // otherwise Skia looks the family up by name with the requested style.
                string fontPath = fontService.GetFontFamilyPath(fontFamilyName);
                typeface = fontPath != null
                    ? SkiaSharp.SKTypeface.FromFile(fontPath)
                    : SkiaSharp.SKTypeface.FromFamilyName(fontFamilyName, style);
                Cache.Add(fontInfo, typeface);
            }

            // A new paint is built on every call, with the font size used directly as the text
            // size.
            return new SKPaint
            {
                IsAntialias = true,
                Color = color,
                TextSize = atomFont.Size,
                Typeface = typeface
            };
        }

        /// <summary>
        /// Static and shared by every call; entries are only added in this code, never removed, and
        /// the 1000 is an initial capacity, not a limit.
        /// </summary>
        private static readonly Dictionary<BritezaAtlasSkiaFontInfo, SkiaSharp.SKTypeface> Cache = new Dictionary<BritezaAtlasSkiaFontInfo, SkiaSharp.SKTypeface>(1000);

        /// <summary>
        /// Dictionary key for the typeface cache, comparing family name and style.
        /// </summary>
        private class BritezaAtlasSkiaFontInfo
        {
            public BritezaAtlasSkiaFontInfo(string familyName, SkiaSharp.SKFontStyle style)
            {
                _familyName = familyName;
                _style = style;
            }

            private readonly string _familyName;
            private readonly SkiaSharp.SKFontStyle _style;

            public override bool Equals(object obj)
            {
                // Casting with as makes a non-key object arrive as null, which the private
                // overload treats as not equal.
                return Equals(obj as BritezaAtlasSkiaFontInfo);
            }

            public override int GetHashCode()
            {
                // Keys that are equal by the private Equals always produce the same value here, as
                // Dictionary requires.
                return _familyName?.GetHashCode() ?? 0 ^ _style.Width.GetHashCode() ^ _style.Slant.GetHashCode() ^ _style.Weight.GetHashCode();
            }

            private bool Equals(BritezaAtlasSkiaFontInfo fontInfo)
            {
                // The family name is compared with ordinal, case-sensitive string.Equals, and the
                // style by width, slant and weight separately.
                return fontInfo != null && string.Equals(_familyName, fontInfo._familyName) && _style.Width.Equals(fontInfo._style.Width) &&
                       _style.Slant.Equals(fontInfo._style.Slant) && _style.Weight.Equals(fontInfo._style.Weight);
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Draws the line with the given paint, so its color and stroke width style the underline.
        /// </summary>
        public static void DrawTextUnderline(this SkiaSharp.SKCanvas canvas, float textLeft, float textTop, float width, SKPaint paint)
        {
            paint.GetFontMetrics(out SkiaSharp.SKFontMetrics metrics);
            // Skia's Ascent is negative, so textTop minus Ascent is the baseline;
            // UnderlinePosition is an offset below it. With textTop 10, Ascent -12, Descent 4 and
            // no underline data, y = 10 + 12 + 2 = 24.
            float yUnderline = textTop - metrics.Ascent + (metrics.UnderlinePosition ?? metrics.Descent / 2);
            canvas.DrawLine(textLeft, yUnderline, textLeft + width, yUnderline, paint);
        }

        public static void DrawTextStrikethrough(this SkiaSharp.SKCanvas canvas, float textLeft, float textTop, float width, SKPaint paint)
        {
            paint.GetFontMetrics(out SkiaSharp.SKFontMetrics metrics);
            // StrikeoutPosition is negative, above the baseline; without it the line goes half the
            // x-height up. With baseline 22 and XHeight 6, y = 22 - 3 = 19.
            float yStrikeout = textTop - metrics.Ascent + (metrics.StrikeoutPosition ?? -metrics.XHeight / 2);
            canvas.DrawLine(textLeft, yStrikeout, textLeft + width, yStrikeout, paint);
        }

        /// <summary>
        /// The solid color is set first; gradient values not listed in the switch add no shader
        /// here, so the fill stays the plain color.
        /// </summary>
        public static void SetFillPaint(this SKPaint paint, SKRect rect, SKColor color, ThemeGradient gradient, SKColor gradientColor)
        {
            paint.Style = SKPaintStyle.Fill;
            paint.Color = color;

            switch (gradient)
            {
                case ThemeGradient.ToTopRight:
                case ThemeGradient.ToBottomLeft:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                case ThemeGradient.ToBottomRight:
                case ThemeGradient.ToTopLeft:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                case ThemeGradient.ToBottom:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                case ThemeGradient.ToTop:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                case ThemeGradient.ToRight:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                case ThemeGradient.ToLeft:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                case ThemeGradient.ToCenterFromBottom:
                case ThemeGradient.ToCenterFromTop:
                case ThemeGradient.ToCenterFromLeft:
                case ThemeGradient.ToCenterFromRight:
                    paint.SetLinearGradient(rect, color, gradient, gradientColor);
                    break;

                // Ellipse gradients need a radial shader, not a linear one.
                case ThemeGradient.ToEllipseIn:
                case ThemeGradient.ToEllipseOut:
                    paint.SetRadialGradient(rect, color, gradient, gradientColor);
                    break;

                // Glass uses a fixed four-stop linear gradient of its own.
                case ThemeGradient.Glass:
                    paint.SetGlassGradient(rect, color, gradientColor);
                    break;
            }
        }

        public static void SetStrokePaint(this SKPaint paint, float width, SKColor color, ThemeLineStyle lineStyle)
        {
            paint.Style = SkiaSharp.SKPaintStyle.Stroke;
            paint.StrokeWidth = width;
            paint.Color = color;

            // Styles ordered before RoundedDotSolid in ThemeLineStyle are treated as
            // square-cornered; this test and the join choice below rely on that enum order.
            if (lineStyle < ThemeLineStyle.RoundedDotSolid)
            {
                switch (lineStyle)
                {
                    case ThemeLineStyle.Solid:
                    case ThemeLineStyle.RoundedSolid:
                        paint.StrokeCap = SkiaSharp.SKStrokeCap.Butt;
                        break;

                    default:
                        // Dashed non-rounded styles use square caps, which extend each dash by
                        // half the stroke width at each end.
                        paint.StrokeCap = SkiaSharp.SKStrokeCap.Square;
                        break;
                }
            }
            else
            {
                // Rounded styles get round caps, which turn the 0.1-long dashes below into round
                // dots.
                paint.StrokeCap = SkiaSharp.SKStrokeCap.Round;
            }

            //enable AA
            paint.IsAntialias = true;

            paint.StrokeJoin = (lineStyle >= ThemeLineStyle.RoundedDotSolid) ? SkiaSharp.SKStrokeJoin.Round : SkiaSharp.SKStrokeJoin.Miter;

            // Dash intervals alternate on length and off length; four entries give two dash/gap
            // pairs per repeat.
            float[] intervals = new float[4];

            switch (lineStyle)
            {
                case ThemeLineStyle.DotSolid:
                case ThemeLineStyle.RoundedDotSolid:
                    intervals[0] = intervals[2] = .1f;
                    intervals[1] = intervals[3] = 2;
                    break;
                case ThemeLineStyle.ShortDashSolid:
                case ThemeLineStyle.RoundedShortDashSolid:
                    intervals[0] = intervals[2] = 2;
                    intervals[1] = intervals[3] = 2;
                    break;
                case ThemeLineStyle.DotDashSolid:
                case ThemeLineStyle.RoundedDotDashSolid:
                    intervals[0] = .1f;
                    intervals[2] = 2;
                    // Dot-dash gives a near-zero dot, a gap of 2, a dash of 2 and another gap of 2
                    // before repeating.
                    intervals[1] = intervals[3] = 2;
                    break;

                case ThemeLineStyle.Solid:
                case ThemeLineStyle.RoundedSolid:
                default:
                    // Returning here leaves PathEffect untouched, so solid styles rely on the
                    // paint having no dash effect already set.
                    return; //No PathEffect
            }

            // Intervals are scaled by the stroke width so patterns keep their proportions: width 3
            // turns the dot pattern {0.1, 2, 0.1, 2} into {0.3, 6, 0.3, 6}. At width 0 the
            // unscaled values are used.
            if (width > 0) //The path effect works differently if the width is 0.
            {
                for (int i = 0; i < 4; ++i)
                {
                    intervals[i] *= width;
                }
            }

            paint.PathEffect = SkiaSharp.SKPathEffect.CreateDash(intervals, 0);
        }

        private static void SetLinearGradient(this SKPaint paint, SKRect rect, SKColor color, ThemeGradient gradient, SKColor gradientColor)
        {
            // Start and end points are given in unit coordinates of the rect, 0 to 1 across each
            // axis, and mapped onto it by SetGradientPoints.
            SKPoint[] points = new SKPoint[2];

            switch (gradient)
            {
                case ThemeGradient.ToBottom:
                    points.SetGradientPoints(rect, new SKPoint(0, 0), new SKPoint(0, 1));
                    break;

                case ThemeGradient.ToTop:
                    points.SetGradientPoints(rect, new SKPoint(0, 1), new SKPoint(0, 0));
                    break;

                case ThemeGradient.ToRight:
                    points.SetGradientPoints(rect, new SKPoint(0, 0), new SKPoint(1, 0));
                    break;

                case ThemeGradient.ToLeft:
                    points.SetGradientPoints(rect, new SKPoint(1, 0), new SKPoint(0, 0));
                    break;

                case ThemeGradient.ToBottomRight:
                    points.SetGradientPoints(rect, new SKPoint(0, 0), new SKPoint(1, 1));
                    break;

                case ThemeGradient.ToTopLeft:
                    points.SetGradientPoints(rect, new SKPoint(1, 1), new SKPoint(0, 0));
                    break;

                case ThemeGradient.ToTopRight:
                    points.SetGradientPoints(rect, new SKPoint(0, 1), new SKPoint(1, 0));
                    break;

                case ThemeGradient.ToBottomLeft:
                    points.SetGradientPoints(rect, new SKPoint(1, 0), new SKPoint(0, 1));
                    break;

                // The start point sits at the middle of the top edge and the end point at the
                // top-right corner; with Mirror tiling the color sequence is reflected rather than
                // restarted beyond the segment.
                case ThemeGradient.ToCenterFromTop:
                    points.SetGradientPoints(rect, new SKPoint(0.5f, 0), new SKPoint(1, 0));
                    break;

                case ThemeGradient.ToCenterFromBottom:
                    points.SetGradientPoints(rect, new SKPoint(1, 0), new SKPoint(0.5f, 0));
                    break;

                case ThemeGradient.ToCenterFromLeft:
                    points.SetGradientPoints(rect, new SKPoint(0, 0), new SKPoint(0, 0.5f));
                    break;

                case ThemeGradient.ToCenterFromRight:
                    points.SetGradientPoints(rect, new SKPoint(0, 0.5f), new SKPoint(0, 0));
                    break;

                case ThemeGradient.Glass:
                    paint.SetGlassGradient(rect, color, gradientColor);
                    return;

                // SetFillPaint sends only listed linear values here, so this throw is reached only
                // by direct calls with other gradients.
                default:
                    throw new ArgumentOutOfRangeException("gradient", gradient, null);
            }

            SKColor[] colors = new SKColor[] { color, gradientColor };
            // Mirror tiling reflects the gradient outside the start-to-end segment instead of
            // clamping to the end colors.
            paint.Shader = SkiaSharp.SKShader.CreateLinearGradient(points[0], points[1], colors, null, SkiaSharp.SKShaderTileMode.Mirror);
        }

        private static void SetRadialGradient(this SKPaint paint, SKRect rect, SKColor color, ThemeGradient gradient, SKColor gradientColor)
        {
            SKPoint[] points = new SKPoint[2];
            // The center is the middle of the rect and the second point its bottom-right corner,
            // so the radius is half the diagonal and the outer color reaches the corners.
            points.SetGradientPoints(rect, new SKPoint(.5F, .5F), new SKPoint(1, 1));

            SKColor[] colors = new SKColor[] { color, gradientColor };
            switch (gradient)
            {
                case ThemeGradient.ToEllipseIn:
                    // ToEllipseIn puts gradientColor at the center and fades out to color at the
                    // edge; ToEllipseOut does the opposite.
                    colors[0] = gradientColor;
                    colors[1] = color;
                    break;

                case ThemeGradient.ToEllipseOut:
                    colors[0] = color;
                    colors[1] = gradientColor;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("gradient", gradient, null);
            }

            // Clamp keeps the outer color beyond the radius.
            paint.Shader = SkiaSharp.SKShader.CreateRadialGradient(points[0], SKPoint.Distance(points[0], points[1]), colors, null, SkiaSharp.SKShaderTileMode.Clamp);
        }

        private static void SetGlassGradient(this SKPaint paint, SKRect rect, SKColor color, SKColor gradientColor)
        {
            SKPoint[] points = new SKPoint[2];
            // The gradient runs from the bottom edge to 0.6 heights above the top. For a rect at
            // top 0 with height 100, it goes from y 100 to y -60, a length of 160.
            points.SetGradientPoints(rect, new SKPoint(0, 1), new SKPoint(0, -.6f));

            // Color fades to gradientColor over the first 40 percent, jumps back to color at 42
            // percent and fades again; in the example the hard edge falls between y 36 and y 32.8.
            float[] colorSteps = new float[] { 0.0f, 0.4f, 0.42f, 1.0f };
            SKColor[] colors = new SKColor[] { color, gradientColor, color, gradientColor };
            paint.Shader = SkiaSharp.SKShader.CreateLinearGradient(points[0], points[1], colors, colorSteps, SkiaSharp.SKShaderTileMode.Mirror);
        }

        private static void SetGradientPoints(this SKPoint[] points, SKRect rect, SKPoint point1, SKPoint point2)
        {
            // The array is filled in place, so callers must supply one with at least two slots.
            if (points.Length < 2)
                throw new ArgumentException("Pass in an array of two SKPoints");

            // Unit coordinates are scaled by the rect: for a rect at (10, 20) of size 100 x 50,
            // the point (0.5, 1) becomes (60, 70).
            points[0].X = rect.Left + point1.X * rect.Width;
            points[0].Y = rect.Top + point1.Y * rect.Height;
            points[1].X = rect.Left + point2.X * rect.Width;
            points[1].Y = rect.Top + point2.Y * rect.Height;
        }

        #endregion
    }
}
