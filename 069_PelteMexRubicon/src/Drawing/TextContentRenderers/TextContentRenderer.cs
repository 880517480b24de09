using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// Draws lines of a TextContent as text shapes: each line set by the paragraph's justification
    /// across the box, the lines together set by the content's vertical justification. What the
    /// last argument of Draw is, is shown nowhere (its one caller passes null); here it is the text
    /// colour, null for black.
    /// </summary>
    public class TextContentRenderer
    {
        private readonly TextContent _content;

        public TextContentRenderer(TextContent content)
        {
            _content = content;
        }

        /// <summary>
        /// The shapes of the lines from start to end, in the box. Trailing white space is not
        /// drawn, and lines with nothing else give no shape.
        /// </summary>
        public List<IDrawShape> Draw(AtomDrawDC dc, RectangleF rect, TextLine start, TextLine end, Color? textColor)
        {
            var lines = new List<TextLine>();
            for (var line = start; line != null; line = _content.NextLine(line))
            {
                lines.Add(line);
                if (line == end)
                {
                    break;
                }
            }

            float linesHeight = 0;
            foreach (var line in lines)
            {
                linesHeight += line.Height;
            }

            var font = AtomDC.ToAtomFont(_content.Style);
            var shapes = new List<IDrawShape>();
            float y = rect.Top + Offset(rect.Height - linesHeight, VerticalPart(_content.VertJust));
            foreach (var line in lines)
            {
                var text = line.Text.TrimEnd();
                if (text.Length > 0)
                {
                    float width = dc.MeasureText(text, _content.Style).Width;
                    float x = rect.Left + Offset(rect.Width - width, HorizontalPart(_content.ParaFormat.HorzJust));
                    shapes.Add(new TextDrawShape
                    {
                        Text = text,
                        Rect = new AtomRectF(x, y, width, line.Height),
                        TextColor = textColor ?? Color.Black,
                        Font = font
                    });
                }

                y += line.Height;
            }

            return shapes;
        }

        /// <summary>
        /// The part of the free space that comes before the text; none when the text is too big
        /// for the box, so it starts at the box's edge.
        /// </summary>
        private static float Offset(float freeSpace, float part)
        {
            return freeSpace > 0 ? freeSpace * part : 0;
        }

        private static float HorizontalPart(HorizontalJust just)
        {
            switch (just)
            {
                case HorizontalJust.Center:
                    return 0.5f;
                case HorizontalJust.Right:
                    return 1f;
                default:
                    return 0f;
            }
        }

        private static float VerticalPart(VerticalJust just)
        {
            switch (just)
            {
                case VerticalJust.Center:
                    return 0.5f;
                case VerticalJust.Bottom:
                    return 1f;
                default:
                    return 0f;
            }
        }
    }
}
