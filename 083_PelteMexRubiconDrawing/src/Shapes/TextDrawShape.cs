using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// One run of text whose glyph tops sit at the top of Rect.
    /// </summary>
    public class TextDrawShape : IDrawShape
    {
        public string Text { get; set; }
        public AtomRectF Rect { get; set; }
        public Color TextColor { get; set; }
        public AtomFont Font { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Text;

        public void Dispose()
        {
        }
    }
}
