using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// One page of a project, shown in a main window.
    /// </summary>
    public partial class Page : AtomOpen
    {
        public Page(MainWindow mainWindow) : base(mainWindow)
        {
        }

        /// <summary>
        /// The ID of the page's record in the project.
        /// </summary>
        public int PageId { get; set; }

        /// <summary>
        /// Set when the page was edited since it was last saved.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// The horizontal and vertical scale the page is shown at; 1 is its own size.
        /// </summary>
        public PointF Scale { get; set; } = new PointF(1, 1);

        /// <summary>
        /// Page to window coordinates: scaled by Scale, then moved to the page's ScreenRect corner.
        /// </summary>
        public AtomMatrix ScreenMatrix
        {
            get
            {
                var matrix = new AtomMatrix();
                matrix.Scale(Scale.X, Scale.Y);
                matrix.Translate(ScreenRect.X, ScreenRect.Y);
                return matrix;
            }
        }

        public void LocalToScreen(ref Point pt)
        {
            PointF ptF = pt;
            ScreenMatrix.TransformPoint(ref ptF);
            pt = Point.Round(ptF);
        }

        public void ScreenToLocal(ref Point pt)
        {
            PointF ptF = pt;
            var matrix = ScreenMatrix;
            matrix.Invert();
            matrix.TransformPoint(ref ptF);
            pt = Point.Round(ptF);
        }

        public void LocalToScreen(ref Rectangle rect)
        {
            var topLeft = rect.Location;
            var bottomRight = new Point(rect.Right, rect.Bottom);
            LocalToScreen(ref topLeft);
            LocalToScreen(ref bottomRight);
            rect = Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        public void ScreenToLocal(ref Rectangle rect)
        {
            var topLeft = rect.Location;
            var bottomRight = new Point(rect.Right, rect.Bottom);
            ScreenToLocal(ref topLeft);
            ScreenToLocal(ref bottomRight);
            rect = Rectangle.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        /// <summary>
        /// Window to client coordinates: moved by the page's ScreenRect corner, not scaled, as
        /// BoundingBox and ScreenRect are.
        /// </summary>
        public void ScreenToClient(ref Rectangle rect)
        {
            rect.Offset(-ScreenRect.X, -ScreenRect.Y);
        }

        /// <summary>
        /// Adds the page's atoms (not the page itself) to the list, each container before its
        /// children.
        /// </summary>
        public void RecurAddingDesignModeAtoms(ref List<Atom> atoms)
        {
            AddDescendants(this, atoms);
        }

        private static void AddDescendants(AtomOpen parent, List<Atom> atoms)
        {
            foreach (var child in parent.Children)
            {
                atoms.Add(child);
                if (child is AtomOpen open)
                    AddDescendants(open, atoms);
            }
        }
    }
}
