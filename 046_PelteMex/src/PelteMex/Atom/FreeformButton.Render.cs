using System.Drawing;

namespace PelteMex.Atom
{
    public partial class FreeformButton
    {
        /// <summary>
        /// The corners of the button's outline in order, as fractions of its width and height: a
        /// vertex (0.5, 1) lies at the middle of the bottom edge. The outline is closed from the
        /// last corner back to the first. Until one is set it is the button's box.
        /// </summary>
        public PointF[] VertexArray { get; set; } = { new PointF(0, 0), new PointF(1, 0), new PointF(1, 1), new PointF(0, 1) };
    }
}
