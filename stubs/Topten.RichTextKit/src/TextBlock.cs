// Replacement of Topten.RichTextKit written for this build: styled text wrapped at MaxWidth, cut at
// MaxHeight, measured and painted with SkiaSharp.
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Topten.RichTextKit
{
    public class TextBlock
    {
        private readonly List<(string Text, Style Style)> _runs = new List<(string, Style)>();
        private List<Line> _lines;
        private float? _maxWidth;
        private float? _maxHeight;
        private TextAlignment _alignment = TextAlignment.Auto;

        public float? MaxWidth
        {
            get => _maxWidth;
            set { _maxWidth = value; _lines = null; }
        }

        public float? MaxHeight
        {
            get => _maxHeight;
            set { _maxHeight = value; _lines = null; }
        }

        public TextAlignment Alignment
        {
            get => _alignment;
            set { _alignment = value; _lines = null; }
        }

        public float MeasuredWidth
        {
            get
            {
                var width = 0f;
                foreach (var line in Layout()) width = Math.Max(width, line.Width);
                return width;
            }
        }

        public float MeasuredHeight
        {
            get
            {
                var height = 0f;
                foreach (var line in Layout()) height += line.Height;
                return height;
            }
        }

        public void AddText(string text, Style style)
        {
            _runs.Add((text ?? string.Empty, style));
            _lines = null;
        }

        public void Paint(SKCanvas canvas, SKPoint position)
        {
            var y = position.Y;
            var blockWidth = MaxWidth ?? MeasuredWidth;
            foreach (var line in Layout())
            {
                var x = position.X;
                var alignment = Alignment == TextAlignment.Auto && line.RightToLeft ? TextAlignment.Right : Alignment;
                if (alignment == TextAlignment.Right) x += blockWidth - line.Width;
                else if (alignment == TextAlignment.Center) x += (blockWidth - line.Width) / 2;

                foreach (var piece in line.Pieces)
                {
                    using var font = CreateFont(piece.Style);
                    using var paint = new SKPaint { Color = piece.Style.TextColor, IsAntialias = true };
                    // Each piece is drawn with SKCanvas.DrawText in run order, with no text
                    // shaping and no bidirectional reordering, unlike RichTextKit, which shapes
                    // text with HarfBuzz and reorders right-to-left runs; here right-to-left text
                    // only changes how Auto alignment places the line.
                    canvas.DrawText(piece.Text, x, y + line.Ascent, font, paint);
                    x += font.MeasureText(piece.Text);
                }

                y += line.Height;
            }
        }

        private static SKFont CreateFont(Style style)
        {
            // One typeface per style, with no per-character font fallback, unlike RichTextKit,
            // which switches to a fallback font for characters the chosen font lacks.
            return new SKFont(SKTypeface.FromFamilyName(style.FontFamily) ?? SKTypeface.Default, style.FontSize);
        }

        private List<Line> Layout()
        {
            if (_lines != null) return _lines;

            var lines = new List<Line>();
            var current = new Line();
            lines.Add(current);
            foreach (var (text, style) in _runs)
            {
                using var font = CreateFont(style);
                var metrics = font.Metrics;
                var paragraphs = text.Replace("\r\n", "\n").Split('\n');
                for (var p = 0; p < paragraphs.Length; p++)
                {
                    if (p > 0)
                    {
                        current = new Line();
                        lines.Add(current);
                    }

                    current.Take(font, metrics, style);
                    foreach (var word in SplitWords(paragraphs[p]))
                    {
                        var width = font.MeasureText(word);
                        if (MaxWidth.HasValue && current.Width + width > MaxWidth.Value && current.Pieces.Count > 0 && word.Trim().Length > 0)
                        {
                            current = new Line();
                            lines.Add(current);
                            current.Take(font, metrics, style);
                            if (word.Trim().Length == 0) continue;
                        }

                        current.Add(word, style, width);
                    }
                }
            }

            if (MaxHeight.HasValue)
            {
                var height = 0f;
                for (var i = 0; i < lines.Count; i++)
                {
                    height += lines[i].Height;
                    if (height > MaxHeight.Value && i > 0)
                    {
                        lines.RemoveRange(i, lines.Count - i);
                        break;
                    }
                }
            }

            return _lines = lines;
        }

        private static IEnumerable<string> SplitWords(string text)
        {
            var start = 0;
            for (var i = 1; i <= text.Length; i++)
            {
                if (i == text.Length || (char.IsWhiteSpace(text[i - 1]) && !char.IsWhiteSpace(text[i])))
                {
                    yield return text.Substring(start, i - start);
                    start = i;
                }
            }
        }

        private sealed class Line
        {
            public readonly List<(string Text, Style Style)> Pieces = new List<(string, Style)>();

            public float Width { get; private set; }

            public float Ascent { get; private set; }

            public float Height { get; private set; }

            public bool RightToLeft { get; private set; }

            public void Take(SKFont font, SKFontMetrics metrics, Style style)
            {
                Ascent = Math.Max(Ascent, -metrics.Ascent);
                Height = Math.Max(Height, metrics.Descent - metrics.Ascent + metrics.Leading);
                RightToLeft |= style.TextDirection == TextDirection.RTL;
            }

            public void Add(string text, Style style, float width)
            {
                Pieces.Add((text, style));
                Width += width;
            }
        }
    }
}
