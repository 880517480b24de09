/*
 * Turns a sequence of text tokens into wrapped lines and renders lines as a raw pixel buffer for a
 * small secondary display. GetTextLines and Render both derive the same padded client area and the
 * same font size, so lines wrapped by the first fit the width the second draws into. The font size
 * is searched so that MaxLines lines fill the client height. The result is kept in a static cache
 * shared by all instances, keyed by display size, line count and font family. Render draws only
 * the last MaxLines lines it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Snap.Core.Common;
using SkiaSharp;
using Briteza.DataStructures;
using Topten.RichTextKit;
using TextDirection = Topten.RichTextKit.TextDirection;

namespace Snap.Core.Services.Impl
{
    public class SecondaryDisplayRenderer : ISecondaryDisplayRenderer
    {
        /// <summary>
        /// Exposes the static line limit, which both the font size search and the choice of visible
        /// lines in Render depend on.
        /// </summary>
        public int MaxDisplayLines => MaxLines;

        public List<string> GetTextLines(ISecondaryDisplayTokenSequence tokens,
            int displayW, int displayH, string fontFamily)
        {
            // Wrapping uses the padded client width, not the raw display width, so it matches the
            // clip rectangle Render applies.
            var client = GetClientSize(displayW, displayH);
            var fontSize = GetFontSize(displayW, displayH, client.Height, fontFamily);
            return SplitLines(tokens, fontSize, fontFamily, client.Width);
        }

        /*--------------------------------------------------------------------*/
        public byte[] Render(IReadOnlyList<string> textLines,
            int displayW, int displayH,
            SecondaryDisplayColorType colorType, bool centerSingleLine,
            string fontFamily, bool grammarIsRightToLeft,
            BritezaColor backgroundColor, BritezaColor foregroundColor)
        {
            var client = GetClientSize(displayW, displayH);

            // The bitmap spans the whole display in the pixel format the caller chose; an
            // unsupported color type throws before anything is drawn.
            using var bmp = new SKBitmap(displayW, displayH, 
                SecondaryDisplayToSkColorType(colorType), SKAlphaType.Opaque);
            using var can = new SKCanvas(bmp);
            // Src blend mode writes the background color straight into every pixel instead of
            // blending it with the bitmap's initial contents.
            can.DrawColor(new SKColor(
                (byte) backgroundColor.R, (byte) backgroundColor.G, (byte) backgroundColor.B, (byte) backgroundColor.A),
                SKBlendMode.Src);

            // With no lines the caller still gets a full frame holding only the background.
            if (textLines == null || textLines.Count == 0)
                return bmp.Bytes;

            // we center the client area rectangle
            var matrix = SKMatrix.CreateIdentity();
            // Each offset equals the padding on that side: a 480x272 display has a 460.8 by 252.8
            // client area, so both offsets are 9.6.
            matrix.TransX = ((float)displayW - (float)client.Width) / 2;
            matrix.TransY = ((float)displayH - (float)client.Height) / 2;
            can.SetMatrix(matrix);
            // Clipping in the translated space keeps any glyph that overflows the client area out
            // of the padding.
            can.ClipRect(new SKRect(0, 0, (float) client.Width, (float) client.Height), SKClipOperation.Intersect);

            var fontSize = GetFontSize(displayW, displayH, client.Height, fontFamily);
            using (var paint = FactoryPaint(fontSize, fontFamily, foregroundColor))
            {
                // Only the newest lines are shown. With 5 lines and a limit of 2, drawing starts
                // at index 3; with fewer lines than the limit the index clamps to 0.
                var firstLineIndex = textLines.Count - MaxDisplayLines;
                if (firstLineIndex < 0)
                    firstLineIndex = 0;

                // Ascent is negative in Skia, so negating it and adding descent gives the full
                // line height. The font size search aimed at this same measure, so MaxLines lines
                // stack to about the client height.
                var lineHeight = -paint.FontMetrics.Ascent + paint.FontMetrics.Descent;
                float lineY;
                // A lone line is centered vertically only when asked; otherwise text starts at the
                // top of the client area.
                if (centerSingleLine && textLines.Count == 1)
                {
                    lineY = (client.Height - lineHeight) / 2;
                }
                else
                {
                    lineY = 0;
                }

                var style = new Style
                {
                    FontSize = fontSize,
                    FontFamily = fontFamily,
                    TextColor = foregroundColor.ToSkColor(),
                    TextDirection = grammarIsRightToLeft ? TextDirection.RTL : TextDirection.LTR
                };
                for (var i = firstLineIndex; i < textLines.Count; i++)
                {
                    // Each line gets its own block and is painted at lineY, which advances by the
                    // Skia line height rather than by the block's own measured height.
                    var block = new TextBlock
                    {
                        // RTK only supports 1 direction per individual block, and we're going to need all of the UI line
                        // to match the sentence orientation so set the horizontal alignment here
                        Alignment = grammarIsRightToLeft ? TextAlignment.Right : TextAlignment.Left
                    };
                    
                    block.AddText(textLines[i], style);
                    block.MaxWidth = client.Width;
                    block.MaxHeight = client.Height;
                    block.Paint(can, new SKPoint(0, lineY));
                    lineY += lineHeight;
                }
            }

            return bmp.Bytes;
        }

        /*--------------------------------------------------------------------*/
        static List<string> SplitLines(ISecondaryDisplayTokenSequence tokens,
            float fontSize, string fontFamily, float lineWidth)
        {
            // Greedy wrap: dc holds the measured width already in builder. A token that would push
            // it past lineWidth starts a new line, unless the current line is still empty.
            var lines = new List<string>();
            var builder = new StringBuilder();
            var dc = 0f;
            var style = new Style {FontFamily = fontFamily, FontSize = fontSize};

            foreach (var token in tokens)
            {
                var block = new TextBlock();
                block.AddText(token, style);
                // Tokens are measured with the same family and size Render draws with, so the
                // widths agree with what appears on screen.
                var measure = block.MeasuredWidth;

                // the token can fit in this line?
                if (dc + measure > lineWidth && builder.Length > 0)
                {
                    lines.Add(builder.ToString());
                    builder.Clear();
                    dc = 0;
                }

                // the token doesn't fit in a single line, we need to
                // split by character and sum, until the size exceeds
                // the line
                if (measure > lineWidth)
                {
                    // Splitting is by Unicode code point, so a surrogate pair stays together,
                    // though a character built from several code points can still be split across
                    // lines.
                    var characters = GetCharacters(token);
                    foreach (var c in characters)
                    {
                        var cb = new TextBlock();
                        cb.AddText(c, style);
                        var cm = cb.MeasuredWidth;
                        if (dc + cm > lineWidth)
                        {
                            lines.Add(builder.ToString());
                            builder.Clear();
                            dc = 0;
                        }

                        // Characters after the last break stay in builder, so the tail of a long
                        // token shares its line with the tokens that follow.
                        builder.Append(c);
                        dc += cm;
                    }

                    // we are appending a token that doesn't fit in the
                    // line so we set the token out of the way after all the
                    // characters have been added
                    measure = 0;
                }

                // Because measure was zeroed for oversized tokens, this appends only tokens that
                // fit; a token measuring zero width is never appended.
                if (measure > 0)
                {
                    builder.Append(token);
                    dc += measure;
                }
            }
            
            // Flushes the last partial line; an empty token sequence yields an empty list.
            if (builder.Length > 0)
                lines.Add(builder.ToString());

            return lines;
        }

        /*--------------------------------------------------------------------*/
        static float GetFontSize(int displayW, int displayH, float clientH, string fontFamily)
        {
            // The key can leave out clientH because the client size comes only from display width
            // and height, so equal keys mean equal client heights.
            var dimensions = new DisplayMetrics(displayW, displayH, MaxLines, fontFamily);
            float size;
            if (FontSizeCache.TryGetValue(dimensions, out size))
                return size;
            
            // For a 252.8 client height and 2 lines the target is 126.4, which is also the first
            // text size tried.
            var lineHeight = clientH / MaxLines;
            size = FindBestTextSize(lineHeight, lineHeight, fontFamily, 0);
            FontSizeCache[dimensions] = size;
            return size;
        }
        
        /// <summary>
        /// Steps the text size by 0.1 toward a size whose ascent plus descent is within 0.1 of
        /// destHeight, measuring one candidate per call. The try counter bounds the recursion, so
        /// the size moves at most about 20 from its start before the last tried value is returned,
        /// whether it fits or not.
        /// </summary>
        static float FindBestTextSize(float destHeight, float tryTextSize, string fontFamily, int numTries)
        {
            const int maxNumTries = 200;
            const float maxDeviation = 0.1f; // the max deviation we expect between one step and the next

            // avoid looping forever in the unexpected case we can't come close to the size due to steps > deviation
            if (numTries > maxNumTries)
                return tryTextSize;

            var paint = FactoryPaint(tryTextSize, fontFamily);
            var fm = paint.FontMetrics;
            var h = -fm.Ascent + fm.Descent;
            if (Math.Abs(h - destHeight) < maxDeviation)
                return tryTextSize;

            if (h < destHeight)
            {
                return FindBestTextSize(destHeight, tryTextSize + maxDeviation, fontFamily, ++numTries);
            }

            return FindBestTextSize(destHeight, tryTextSize - maxDeviation, fontFamily, ++numTries);
        }

        /*--------------------------------------------------------------------*/
        static BritezaSize GetClientSize(int displayW, int displayH)
        {
            // Padding is 2% of the width and is applied to all four sides, top and bottom
            // included; a 480-wide display loses 9.6 on each side.
            var pad = displayW * .02f;
            var w = displayW - pad * 2;
            var h = displayH - pad * 2;
            return new BritezaSize(w, h);
        }

        /*--------------------------------------------------------------------*/
        static SKPaint FactoryPaint(float fontSize, string fontFamily,
            BritezaColor color = null, bool grammarIsRightToLeft = false)
        {
            // Color is applied only when given; FindBestTextSize passes none and uses the paint
            // only for its font metrics.
            var paint = new SKPaint
            {
                TextSize = fontSize,
                IsAntialias = true,
                IsStroke = false,
                Typeface = SKTypeface.FromFamilyName(fontFamily)
            };
            if (color != null)
                paint.Color = new SKColor((byte) color.R, (byte) color.G, (byte) color.B, (byte) color.A);
            return paint;
        }

        /*--------------------------------------------------------------------*/
        static SKColorType SecondaryDisplayToSkColorType(SecondaryDisplayColorType colorType)
        {
            // Maps each display pixel format one-to-one onto a Skia color type; any other value
            // throws ArgumentOutOfRangeException.
            switch (colorType)
            {
                case SecondaryDisplayColorType.Rgb565:
                    return SKColorType.Rgb565;
                case SecondaryDisplayColorType.Argb4444:
                    return SKColorType.Argb4444;
                case SecondaryDisplayColorType.Rgba8888:
                    return SKColorType.Rgba8888;
                case SecondaryDisplayColorType.Bgra8888:
                    return SKColorType.Bgra8888;
                default:
                    throw new ArgumentOutOfRangeException(nameof(colorType), colorType, null);
            }
        }
        
        /*--------------------------------------------------------------------*/
        static IEnumerable<string> GetCharacters(string text)
        {
            return from cp in GetCodePoints(text)
                select char.ConvertFromUtf32(cp);
        }

        /// <summary>
        /// Walks UTF-16 code units. When the value at i comes from a surrogate pair it is above
        /// 0xFFFF and the low surrogate is skipped, so U+1F600, stored as two chars, yields one
        /// code point.
        /// </summary>
        static IEnumerable<int> GetCodePoints(string text)
        {
            for(var i = 0; i < text.Length; i++)
            {
                var cp = char.ConvertToUtf32(text, i);
                if (cp > 0xFFFF)
                    i++;

                yield return cp;
            }
        }

        /*--------------------------------------------------------------------*/
        struct DisplayMetrics
        {
            /// <summary>
            /// Font size cache key; default struct equality compares all four properties, so
            /// displays with the same size, line count and family share one cached size.
            /// </summary>
            public DisplayMetrics(int displayWidth, int displayHeight, int numLines, string fontFamily)
            {
                DisplayWidth = displayWidth;
                DisplayHeight = displayHeight;
                NumLines = numLines;
                FontFamily = fontFamily;
            }
            
            public int DisplayWidth { get; }
            public int DisplayHeight { get; }
            public int NumLines { get; }
            public string FontFamily { get; }
        }
        
        /*--------------------------------------------------------------------*/
        static readonly Dictionary<DisplayMetrics, float> FontSizeCache = new Dictionary<DisplayMetrics, float>();
        /// <summary>
        /// The number of lines the font size is fitted for, and the most lines Render draws.
        /// </summary>
        static int MaxLines = 2;
    }
}
