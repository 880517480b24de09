/*
 * Checks the Skia helpers the Atlas renderer draws with: theme fills and gradients painted onto
 * real bitmaps, stroke caps, joins and dashes chosen by line style, rectangle and matrix
 * conversions, and pixel alpha read from a decoded bitmap. Each test builds its own bitmap and
 * paint and reads pixels back, so no state is shared between tests.
 */
using Briteza.Atlas.Skia;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;
using SkiaSharp;
using Xunit;

namespace Program.Tests.Atlas
{
    public class SkiaRenderingTests
    {
        /// <summary>
        /// Paints a 100 by 20 rectangle with red as the colour and blue as the gradient colour, so
        /// each gradient can be told apart by the pixel colours.
        /// </summary>
        private static SKBitmap Fill(ThemeGradient gradient)
        {
            var bitmap = new SKBitmap(100, 20);
            // The canvas and paint are disposed when the method returns; the caller owns and
            // disposes the returned bitmap.
            using var canvas = new SKCanvas(bitmap);
            using var paint = new SKPaint();
            var rect = new SKRect(0, 0, 100, 20);
            paint.SetFillPaint(rect, SKColors.Red, gradient, SKColors.Blue);
            canvas.DrawRect(rect, paint);
            return bitmap;
        }

        [Fact]
        public void ThemeFillsPaintFlatAndGradientColoursOntoTheBitmap()
        {
            using var flat = Fill(ThemeGradient.None);
            // The far right pixel is checked because a gradient would have turned it blue.
            Assert.Equal(SKColors.Red, flat.GetPixel(99, 10));

            // ToRight runs from the colour at the left edge to the gradient colour at the right.
            using var toRight = Fill(ThemeGradient.ToRight);
            // The thresholds leave room for interpolation: pixel 1 of 100 lies about 1% along the
            // ramp, so it stays nearly pure red.
            Assert.True(toRight.GetPixel(1, 10).Red > 240 && toRight.GetPixel(1, 10).Blue < 15);
            Assert.True(toRight.GetPixel(98, 10).Blue > 240 && toRight.GetPixel(98, 10).Red < 15);

            // ToEllipseIn puts the gradient colour at the centre.
            using var ellipseIn = Fill(ThemeGradient.ToEllipseIn);
            Assert.True(ellipseIn.GetPixel(50, 10).Blue > 240);
            // The corner lies farthest from the centre, at the outer end of the ellipse ramp.
            Assert.True(ellipseIn.GetPixel(0, 0).Red > 240);
        }

        [Theory]
        [InlineData(ThemeGradient.ToTopLeft, 1, 1, 98, 98)]
        [InlineData(ThemeGradient.ToBottomLeft, 1, 98, 98, 1)]
        public void DiagonalGradientFillsRunTowardTheCornerTheyName(ThemeGradient gradient, int toX, int toY, int fromX, int fromY)
        {
            // On a square the ramp runs corner to corner: the named corner gets the gradient
            // colour, the opposite corner the colour.
            using var bitmap = new SKBitmap(100, 100);
            // The block disposes the canvas and paint before the pixels are read, while the bitmap
            // stays alive.
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint())
            {
                var rect = new SKRect(0, 0, 100, 100);
                paint.SetFillPaint(rect, SKColors.Red, gradient, SKColors.Blue);
                canvas.DrawRect(rect, paint);
            }

            Assert.True(bitmap.GetPixel(toX, toY).Blue > 240 && bitmap.GetPixel(toX, toY).Red < 15);
            Assert.True(bitmap.GetPixel(fromX, fromY).Red > 240 && bitmap.GetPixel(fromX, fromY).Blue < 15);
        }

        [Theory]
        [InlineData(ThemeLineStyle.Solid, SKStrokeCap.Butt, SKStrokeJoin.Miter, false)]
        [InlineData(ThemeLineStyle.RoundedSolid, SKStrokeCap.Butt, SKStrokeJoin.Miter, false)]
        [InlineData(ThemeLineStyle.ShortDashSolid, SKStrokeCap.Square, SKStrokeJoin.Miter, true)]
        [InlineData(ThemeLineStyle.RoundedDotSolid, SKStrokeCap.Round, SKStrokeJoin.Round, true)]
        public void LineStylesChooseCapsJoinsAndDashes(ThemeLineStyle style, SKStrokeCap cap, SKStrokeJoin join, bool dashed)
        {
            using var paint = new SKPaint();
            paint.SetStrokePaint(2, SKColors.Black, style);

            Assert.Equal(cap, paint.StrokeCap);
            Assert.Equal(join, paint.StrokeJoin);
            // Solid styles leave PathEffect null, and dashed and dotted styles set one.
            Assert.Equal(dashed, paint.PathEffect != null);
        }

        [Fact]
        public void ShortDashesScaleWithThePenWidth()
        {
            // Width 2 gives dashes and gaps of 4, each dash grown by the square caps to 6 and the
            // gaps shrunk to 2: x 0..5 drawn, 5..7 clear, 7..13 drawn.
            using var bitmap = new SKBitmap(40, 10);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint())
            {
                canvas.Clear(SKColors.White);
                paint.SetStrokePaint(2, SKColors.Black, ThemeLineStyle.ShortDashSolid);
                // With antialiasing off, every pixel is pure black or pure white, which the exact
                // colour checks below need.
                paint.IsAntialias = false;
                canvas.DrawLine(1, 5, 39, 5, paint);
            }

            Assert.Equal(SKColors.Black, bitmap.GetPixel(3, 5));
            // x 6 falls in the clear gap from 5 to 7 between the first and second dashes.
            Assert.Equal(SKColors.White, bitmap.GetPixel(6, 5));
            Assert.Equal(SKColors.Black, bitmap.GetPixel(10, 5));
        }

        [Fact]
        public void ConversionsRoundEdgesAndMapMatrixElements()
        {
            // Left and top are truncated, right and bottom rounded.
            Assert.Equal(new SKRectI(1, 2, 10, 11), new SKRect(1.7f, 2.2f, 10.4f, 10.6f).ToSkiaRectI());

            // The elements scale x by 2 and y by 3 and then translate by (10, 20): (1, 1) becomes
            // (2 + 10, 3 + 20) = (12, 23).
            var matrix = new AtomMatrix(new float[] { 2, 0, 0, 3, 10, 20 }).ToSkiaMatrix();
            Assert.Equal(new SKPoint(12, 23), matrix.MapPoint(1, 1));
            // An array of only three elements gives the identity matrix.
            Assert.True(new AtomMatrix(new float[] { 2, 0, 0 }).ToSkiaMatrix().IsIdentity);
        }

        [Fact]
        public void ShearedMatrixMapsPointsAsTheAtomMatrixDoes()
        {
            // m21 = 2 shears x by twice y: (1, 1) goes to (3, 1).
            var atom = new AtomMatrix(new float[] { 1, 0, 2, 1, 0, 0 });
            var point = new System.Drawing.PointF(1, 1);
            atom.TransformPoint(ref point);

            Assert.Equal(new SKPoint(point.X, point.Y), atom.ToSkiaMatrix().MapPoint(1, 1));
        }

        [Fact]
        public void DecodedBitmapsReportPixelAlpha()
        {
            byte[] png;
            using (var source = new SKBitmap(4, 4, SKColorType.Rgba8888, SKAlphaType.Unpremul))
            {
                source.Erase(SKColors.Transparent);
                // Unpremultiplied storage keeps the alpha of 128 as it is, and PNG carries it
                // through the encoding.
                source.SetPixel(2, 1, new SKColor(10, 20, 30, 128));
                using var data = source.Encode(SKEncodedImageFormat.Png, 100);
                png = data.ToArray();
            }

            using var image = new BritezaAtlasSkiaBitmap(png);
            Assert.True(image.IsValid);
            Assert.Equal(4, image.Width);
            Assert.Equal(128, image.GetPixelAlpha(2, 1));
            // The transparent background reads as alpha 0.
            Assert.Equal(0, image.GetPixelAlpha(0, 0));

            image.Dispose();
            // Once the bitmap is disposed, the alpha query returns null instead of a value.
            Assert.Null(image.GetPixelAlpha(2, 1));
        }
    }
}
