using System.Drawing;

namespace PelteMex.AppManager
{
    /// <summary>
    /// An atom being dragged in design mode: where the drag grabbed it, as an offset in screen
    /// units from the atom's origin, so snapping moves the atom's origin and not the cursor.
    /// </summary>
    public class MoveItem
    {
        /// <summary>
        /// When set, the atoms are redrawn at every step of a move, not only when it ends.
        /// </summary>
        public static bool InvalidateOnMove { get; set; }

        public MoveItem(PointF dragOffset)
        {
            DragOffset = dragOffset;
        }

        public PointF DragOffset { get; }
    }
}
