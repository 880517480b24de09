using System.Drawing;

namespace PelteMex.AppManager
{
    /// <summary>
    /// One selected atom and the frame drawn round it. The frame keeps the area it was last drawn
    /// in (window coordinates), so that it can be redrawn there after the atom moved.
    /// </summary>
    public class DesignSelection
    {
        /// <summary>
        /// How far the frame and its resize handles reach outside the atom, in pixels.
        /// </summary>
        private const int FrameMargin = 4;

        private Rectangle _frameRect;

        public DesignSelection(SelectionFrameStyle style, Atom.Atom atom)
        {
            Style = style;
            Atom = atom;
            Visible = true;
            _frameRect = GetFrameRect();
        }

        public Atom.Atom Atom { get; }

        public SelectionFrameStyle Style { get; private set; }

        /// <summary>
        /// Hidden frames are kept in the list but not drawn.
        /// </summary>
        public bool Visible { get; private set; }

        public void Set(SelectionFrameStyle style)
        {
            Style = style;
        }

        /// <summary>
        /// Has the target's window redraw the area of the frame.
        /// </summary>
        public void Invalidate(Atom.Atom target)
        {
            target?.MainWindow?.Invalidate(_frameRect);
        }

        /// <summary>
        /// Follows the atom: the old area and the new one are both redrawn.
        /// </summary>
        public void Update(Atom.Atom target)
        {
            Invalidate(target);
            _frameRect = GetFrameRect();
            Invalidate(target);
        }

        public void Update(Atom.Atom target, SelectionFrameStyle style)
        {
            Set(style);
            Update(target);
        }

        public void Show(Atom.Atom target, bool show)
        {
            Visible = show;
            Invalidate(target);
        }

        private Rectangle GetFrameRect()
        {
            var rect = Atom.ScreenRect;
            rect.Inflate(FrameMargin, FrameMargin);
            return rect;
        }
    }
}
