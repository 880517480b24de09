using System.Drawing;

namespace PelteMex.Atom
{
    public abstract partial class Atom
    {
        /// <summary>
        /// Gives the atom the size, keeping its position, and marks it for redrawing.
        /// </summary>
        public void Resize(int width, int height)
        {
            BoundingBox = new Rectangle(BoundingBox.Location, new Size(width, height));
            Invalidate();
        }
    }
}
