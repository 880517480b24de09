using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.Shapes
{
    /// <summary>
    /// A shape given as SVG path data.
    /// </summary>
    public class PathDrawShape : IDrawShape
    {
        public string Path { get; set; }
        public Brush Fill { get; set; }
        public Pen Outline { get; set; }

        public ShapeDrawType Type => ShapeDrawType.Path;

        public void Dispose()
        {
        }
    }
}
