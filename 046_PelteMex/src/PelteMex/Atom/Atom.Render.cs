using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;
using PelteMex.Themes;

namespace PelteMex.Atom
{
    public abstract partial class Atom
    {
        /// <summary>
        /// The colour the atom's background is filled with; an empty colour fills none.
        /// </summary>
        public ThemeColorRef BgColor { get; set; } = new ThemeColorRef();

        /// <summary>
        /// The atom's own area in its own coordinates: its size at (0,0).
        /// </summary>
        public Rectangle LocalRect => new Rectangle(Point.Empty, Size);

        /// <summary>
        /// Maps the atom's own coordinates to window coordinates: scaled by the atom's own scale
        /// (a page's Scale, 1 for other atoms), moved to its place in the parent, then mapped as
        /// the parent's are. A child at (10,20) of a page at (100,0) shown at scale 2 maps its
        /// (0,0) to (120,40).
        /// </summary>
        public AtomMatrix ScreenMatrix
        {
            get
            {
                var scale = this is Page page ? page.Scale : new PointF(1, 1);
                var e = Parent?.ScreenMatrix.Elements ?? new AtomMatrix().Elements;
                float x = BoundingBox.X;
                float y = BoundingBox.Y;
                return new AtomMatrix(new[]
                {
                    scale.X * e[0], scale.X * e[1],
                    scale.Y * e[2], scale.Y * e[3],
                    x * e[0] + y * e[2] + e[4], x * e[1] + y * e[3] + e[5]
                });
            }
        }

        /// <summary>
        /// Draws the atom into the device context, then the children it shows, bottom first: all
        /// children of a container, only the active tab of a tab control. The context makes the
        /// render data; an atom it leaves out takes its children with it.
        /// </summary>
        public void Draw(IAtomDC dc)
        {
            if (!dc.DrawAtom(this))
                return;

            foreach (var child in GetDrawnChildren())
                child.Draw(dc);
        }

        private IEnumerable<Atom> GetDrawnChildren()
        {
            if (this is TabControl tabControl)
            {
                var activeTab = tabControl.GetActiveTab();
                return activeTab == null ? new Atom[0] : new Atom[] { activeTab };
            }

            return this is AtomOpen open ? open.Children.ToArray() : new Atom[0];
        }

        /// <summary>
        /// Called when the atom's position, size or scale changed (a renderer also calls it once it
        /// has drawn the atom on a surface of its own); the window's host is told.
        /// </summary>
        public virtual void OnTransformChanged(AtomTransformType type)
        {
            MainWindowHost?.OnChildTransformChanged(this, type);
        }
    }
}
