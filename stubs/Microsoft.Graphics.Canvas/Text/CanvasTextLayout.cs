// Win2D stand-in (renderer not rebuilt): a plain text layout. Every character advances half the
// font size, every line is 1.2 font sizes high, an inline object takes its own size; lines break at
// '\n' and, unless wrapping is off, where the requested width is reached (at the last space for
// word wrapping). Formatting calls are accepted; only inline objects change the layout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.Foundation;
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text
{
    public sealed class CanvasTextLayout : IDisposable
    {
        internal const float AdvancePerEm = 0.5f;
        internal const float LineHeightPerEm = 1.2f;
        internal const float AscentPerEm = 0.95f;

        private readonly string _text;
        private readonly CanvasTextFormat _format;
        private readonly float _requestedWidth;
        private readonly float _requestedHeight;
        private readonly Dictionary<int, (int Length, ICanvasTextInlineObject Object)> _inlineObjects = new Dictionary<int, (int, ICanvasTextInlineObject)>();
        private Rect[] _characterBounds;
        private CanvasLineMetrics[] _lineMetrics;
        private int[] _lineStarts;

        public CanvasTextLayout(ICanvasResourceCreator resourceCreator, string textString, CanvasTextFormat textFormat,
            float requestedWidth, float requestedHeight)
        {
            _text = textString ?? string.Empty;
            _format = textFormat;
            _requestedWidth = requestedWidth;
            _requestedHeight = requestedHeight;
        }

        /// <summary>
        /// Options is only stored and nothing in this stub reads it, whereas Win2D applies these
        /// options when the layout is drawn.
        /// </summary>
        public CanvasDrawTextOptions Options { get; set; }

        public CanvasTextDirection Direction { get; set; }

        public int LineCount => LineMetrics.Length;

        public CanvasLineMetrics[] LineMetrics
        {
            get
            {
                EnsureLayout();
                return _lineMetrics;
            }
        }

        public CanvasClusterMetrics[] ClusterMetrics
        {
            get
            {
                EnsureLayout();
                // There is always one cluster per character, with CharacterCount 1. Win2D instead
                // groups surrogate pairs and combining marks into clusters of several characters.
                return _characterBounds.Select(b => new CanvasClusterMetrics { CharacterCount = 1, Width = (float)b.Width }).ToArray();
            }
        }

        /// <summary>
        /// Bounds of the laid-out text without trailing whitespace of each line.
        /// </summary>
        public Rect LayoutBounds => ComputeBounds(false);

        public Rect LayoutBoundsIncludingTrailingWhitespace => ComputeBounds(true);

        public void SetFontWeight(int characterIndex, int characterCount, FontWeight fontWeight)
        {
        }

        public void SetFontStyle(int characterIndex, int characterCount, FontStyle fontStyle)
        {
        }

        /// <summary>
        /// Underlines are never recorded, so DrawToTextRenderer never calls DrawUnderline, which
        /// Win2D does for underlined ranges. The same holds for SetStrikethrough and
        /// DrawStrikethrough.
        /// </summary>
        public void SetUnderline(int characterIndex, int characterCount, bool hasUnderline)
        {
        }

        public void SetStrikethrough(int characterIndex, int characterCount, bool hasStrikethrough)
        {
        }

        public void SetCharacterSpacing(int characterIndex, int characterCount, float leadingSpacing, float trailingSpacing,
            float minimumAdvance)
        {
        }

        public void SetInlineObject(int characterIndex, int characterCount, ICanvasTextInlineObject inlineObject)
        {
            _inlineObjects[characterIndex] = (characterCount, inlineObject);
            _characterBounds = null;
        }

        public ICanvasTextInlineObject GetInlineObject(int characterIndex)
        {
            foreach (var pair in _inlineObjects)
            {
                if (characterIndex >= pair.Key && characterIndex < pair.Key + pair.Value.Length)
                {
                    return pair.Value.Object;
                }
            }

            return null;
        }

        public Vector2 GetCaretPosition(int characterIndex, bool trailingSideOfCharacter)
        {
            return GetCaretPosition(characterIndex, trailingSideOfCharacter, out _);
        }

        public Vector2 GetCaretPosition(int characterIndex, bool trailingSideOfCharacter, out CanvasTextLayoutRegion characterRegion)
        {
            EnsureLayout();
            if (_characterBounds.Length == 0)
            {
                characterRegion = new CanvasTextLayoutRegion { LayoutBounds = new Rect(OffsetX(0), OffsetY(), 0, LineHeight) };
                return new Vector2((float)characterRegion.LayoutBounds.X, (float)characterRegion.LayoutBounds.Y);
            }

            var index = Math.Clamp(characterIndex, 0, _characterBounds.Length - 1);
            var bounds = _characterBounds[index];
            characterRegion = new CanvasTextLayoutRegion { CharacterIndex = index, CharacterCount = 1, LayoutBounds = bounds };
            var x = trailingSideOfCharacter || characterIndex >= _characterBounds.Length ? bounds.Right : bounds.Left;
            return new Vector2((float)x, (float)bounds.Top);
        }

        /// <summary>
        /// One region per line that the characters cover.
        /// </summary>
        public CanvasTextLayoutRegion[] GetCharacterRegions(int characterIndex, int characterCount)
        {
            EnsureLayout();
            var end = Math.Min(_characterBounds.Length, characterIndex + characterCount);
            var regions = new List<CanvasTextLayoutRegion>();
            for (var i = Math.Max(0, characterIndex); i < end; i++)
            {
                var line = LineOf(i);
                if (regions.Count > 0 && LineOf(regions[^1].CharacterIndex) == line)
                {
                    var last = regions[^1];
                    var bounds = last.LayoutBounds;
                    bounds.Union(_characterBounds[i]);
                    regions[^1] = new CanvasTextLayoutRegion { CharacterIndex = last.CharacterIndex, CharacterCount = last.CharacterCount + 1, LayoutBounds = bounds };
                }
                else
                {
                    regions.Add(new CanvasTextLayoutRegion { CharacterIndex = i, CharacterCount = 1, LayoutBounds = _characterBounds[i] });
                }
            }

            return regions.ToArray();
        }

        /// <summary>
        /// The character nearest to the point; true when the point lies on it.
        /// </summary>
        public bool HitTest(float x, float y, out CanvasTextLayoutRegion textLayoutRegion, out bool isTrailingSide)
        {
            EnsureLayout();
            textLayoutRegion = default;
            isTrailingSide = false;
            if (_characterBounds.Length == 0)
            {
                return false;
            }

            var lineIndex = Math.Clamp((int)Math.Floor((y - OffsetY()) / LineHeight), 0, _lineMetrics.Length - 1);
            var start = _lineStarts[lineIndex];
            var count = _lineMetrics[lineIndex].CharacterCount;
            var best = Math.Min(start, _characterBounds.Length - 1);
            for (var i = start; i < start + count; i++)
            {
                if (x >= _characterBounds[i].Left)
                {
                    best = i;
                }
            }

            var bounds = _characterBounds[best];
            textLayoutRegion = new CanvasTextLayoutRegion { CharacterIndex = best, CharacterCount = 1, LayoutBounds = bounds };
            isTrailingSide = x > bounds.X + bounds.Width / 2;
            return bounds.Contains(new Point(x, y));
        }

        /// <summary>
        /// Hands each line to the renderer as one glyph run of the plain font, and each inline object
        /// as itself.
        /// </summary>
        public void DrawToTextRenderer(ICanvasTextRenderer textRenderer, float x, float y)
        {
            EnsureLayout();
            for (var line = 0; line < _lineMetrics.Length; line++)
            {
                var start = _lineStarts[line];
                var count = _lineMetrics[line].CharacterCount;
                // Each glyph's Index is the character code and its Advance is the laid-out width.
                // Win2D passes glyph indices taken from the run's font face. Here the brush is
                // always null and the locale name is empty.
                var glyphs = Enumerable.Range(start, count)
                    .Select(i => new CanvasGlyph { Index = _text[i], Advance = (float)_characterBounds[i].Width }).ToArray();
                var origin = count > 0 ? _characterBounds[start] : new Rect(OffsetX(0), OffsetY() + line * LineHeight, 0, LineHeight);
                // Each line goes out as a single run drawn with CanvasFontFace.Plain, whatever the
                // format's family, weight or style. Win2D splits runs wherever the font or
                // formatting changes.
                textRenderer.DrawGlyphRun(new Vector2(x + (float)origin.X, y + (float)origin.Y + _lineMetrics[line].Baseline),
                    CanvasFontFace.Plain, _format.FontSize, glyphs, false, 0, null, CanvasTextMeasuringMode.Natural, string.Empty,
                    _text.Substring(start, count), Enumerable.Range(0, count).ToArray(), (uint)start, CanvasGlyphOrientation.Upright);
            }

            foreach (var pair in _inlineObjects)
            {
                if (pair.Key < _characterBounds.Length)
                {
                    var bounds = _characterBounds[pair.Key];
                    textRenderer.DrawInlineObject(new Vector2(x + (float)bounds.X, y + (float)bounds.Y), pair.Value.Object, false,
                        Direction == CanvasTextDirection.RightToLeftThenTopToBottom, null, CanvasGlyphOrientation.Upright);
                }
            }
        }

        /// <summary>
        /// This does nothing, and the layout stays usable afterwards. Win2D releases the native
        /// layout here, and later calls throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
        }

        private float LineHeight => _format.FontSize * LineHeightPerEm;

        private float Advance(int index, out float height)
        {
            height = LineHeight;
            foreach (var pair in _inlineObjects)
            {
                if (index == pair.Key)
                {
                    height = Math.Max(height, (float)pair.Value.Object.Size.Height);
                    return (float)pair.Value.Object.Size.Width;
                }

                if (index > pair.Key && index < pair.Key + pair.Value.Length)
                {
                    return 0f;
                }
            }

            return _text[index] == '\n' ? 0f : _format.FontSize * AdvancePerEm;
        }

        private void EnsureLayout()
        {
            if (_characterBounds != null)
            {
                return;
            }

            var wraps = _format.WordWrapping != CanvasWordWrapping.NoWrap && _requestedWidth > 0;
            var lines = new List<(int Start, int Count)>();
            var advances = new float[_text.Length];
            var heights = new float[_text.Length];
            for (var i = 0; i < _text.Length; i++)
            {
                advances[i] = Advance(i, out heights[i]);
            }

            var lineStart = 0;
            var width = 0f;
            for (var i = 0; i < _text.Length; i++)
            {
                if (_text[i] == '\n')
                {
                    lines.Add((lineStart, i + 1 - lineStart));
                    lineStart = i + 1;
                    width = 0f;
                    continue;
                }

                if (wraps && i > lineStart && width + advances[i] > _requestedWidth && !char.IsWhiteSpace(_text[i]))
                {
                    var breakAt = i;
                    if (_format.WordWrapping != CanvasWordWrapping.Character)
                    {
                        var space = _text.LastIndexOf(' ', i - 1, i - lineStart);
                        if (space >= lineStart)
                        {
                            breakAt = space + 1;
                        }
                    }

                    lines.Add((lineStart, breakAt - lineStart));
                    lineStart = breakAt;
                    width = 0f;
                    for (var j = breakAt; j < i; j++)
                    {
                        width += advances[j];
                    }
                }

                width += advances[i];
            }

            lines.Add((lineStart, _text.Length - lineStart));

            _characterBounds = new Rect[_text.Length];
            _lineMetrics = new CanvasLineMetrics[lines.Count];
            _lineStarts = new int[lines.Count];
            var top = 0f;
            for (var line = 0; line < lines.Count; line++)
            {
                var (start, count) = lines[line];
                var height = count == 0 ? LineHeight : Enumerable.Range(start, count).Max(i => heights[i]);
                var trailing = 0;
                while (trailing < count && char.IsWhiteSpace(_text[start + count - 1 - trailing]))
                {
                    trailing++;
                }

                var lineWidth = Enumerable.Range(start, count - trailing).Sum(i => advances[i]);
                var x = OffsetX(lineWidth);
                for (var i = start; i < start + count; i++)
                {
                    _characterBounds[i] = new Rect(x, top, advances[i], height);
                    x += advances[i];
                }

                _lineStarts[line] = start;
                _lineMetrics[line] = new CanvasLineMetrics
                {
                    CharacterCount = count,
                    TrailingWhitespaceCount = trailing,
                    Height = height,
                    Baseline = height - _format.FontSize * (LineHeightPerEm - AscentPerEm)
                };
                top += height;
            }

            var offsetY = OffsetY();
            for (var i = 0; i < _characterBounds.Length; i++)
            {
                _characterBounds[i].Y += offsetY;
            }
        }

        private float OffsetX(float lineWidth)
        {
            var free = Math.Max(0f, _requestedWidth - lineWidth);
            return _format.HorizontalAlignment switch
            {
                CanvasHorizontalAlignment.Center => free / 2,
                CanvasHorizontalAlignment.Right => free,
                _ => Direction == CanvasTextDirection.RightToLeftThenTopToBottom ? free : 0f
            };
        }

        private float OffsetY()
        {
            if (_lineMetrics == null || _requestedHeight <= 0)
            {
                return 0f;
            }

            var free = Math.Max(0f, _requestedHeight - _lineMetrics.Sum(m => m.Height));
            return _format.VerticalAlignment switch
            {
                CanvasVerticalAlignment.Center => free / 2,
                CanvasVerticalAlignment.Bottom => free,
                _ => 0f
            };
        }

        private int LineOf(int characterIndex)
        {
            var line = Array.BinarySearch(_lineStarts, characterIndex);
            return line >= 0 ? line : ~line - 1;
        }

        private Rect ComputeBounds(bool includeTrailingWhitespace)
        {
            EnsureLayout();
            var bounds = Rect.Empty;
            for (var line = 0; line < _lineMetrics.Length; line++)
            {
                var start = _lineStarts[line];
                var count = _lineMetrics[line].CharacterCount - (includeTrailingWhitespace ? 0 : _lineMetrics[line].TrailingWhitespaceCount);
                var lineBounds = count > 0
                    ? new Rect(_characterBounds[start].X, _characterBounds[start].Y, _characterBounds[start + count - 1].Right - _characterBounds[start].X, _lineMetrics[line].Height)
                    : new Rect(OffsetX(0), line == 0 ? OffsetY() : bounds.Bottom, 0, _lineMetrics[line].Height);
                bounds.Union(lineBounds);
            }

            return bounds;
        }
    }
}
