using System.Drawing;

namespace PelteMex.Rubicon.Design
{
    /// <summary>
    /// Grid snapping of design mode, in page units. A value snaps to the nearest grid line (half
    /// way rounds up), so with a grid of 10 the point (52, 38) snaps to (50, 40). A grid smaller
    /// than 1 leaves every value as it is.
    /// </summary>
    public static class DesignSnap
    {
        public static void SnapToGrid(ref Point point, int gridSize)
        {
            point = new Point(Snap(point.X, gridSize), Snap(point.Y, gridSize));
        }

        /// <summary>
        /// Snaps the point the way the type says: Down and Up take the grid line at or before, at
        /// or after each value, so with a grid of 10 Up turns (52, 38) into (60, 40).
        /// </summary>
        public static void SnapToGrid(ref Point point, int gridSize, DesignSnapType type)
        {
            if (type == DesignSnapType.Nearest || gridSize < 1)
            {
                SnapToGrid(ref point, gridSize);
                return;
            }

            if (type == DesignSnapType.Down)
                point = new Point(Floor(point.X, gridSize), Floor(point.Y, gridSize));
            else
                point = new Point(-Floor(-point.X, gridSize), -Floor(-point.Y, gridSize));
        }

        /// <summary>
        /// Moves the rectangle's corner to the nearest grid point; its size is kept.
        /// </summary>
        public static void SnapToGrid(ref Rectangle rect, int gridSize)
        {
            rect.Location = new Point(Snap(rect.X, gridSize), Snap(rect.Y, gridSize));
        }

        /// <summary>
        /// Moves the corner to the nearest grid point and makes width and height the nearest
        /// multiples of the grid, at least one grid cell.
        /// </summary>
        public static void SnapAndSizeToGrid(ref Rectangle rect, int gridSize)
        {
            SnapToGrid(ref rect, gridSize);
            if (gridSize < 1)
                return;

            rect.Width = System.Math.Max(Snap(rect.Width, gridSize), gridSize);
            rect.Height = System.Math.Max(Snap(rect.Height, gridSize), gridSize);
        }

        /// <summary>
        /// Grows the rectangle out to the grid lines round it: left and top to the line at or
        /// before them, right and bottom to the line at or after them.
        /// </summary>
        public static void ExpandToGrid(ref Rectangle rect, int gridSize)
        {
            if (gridSize < 1)
                return;

            int left = Floor(rect.Left, gridSize);
            int top = Floor(rect.Top, gridSize);
            int right = -Floor(-rect.Right, gridSize);
            int bottom = -Floor(-rect.Bottom, gridSize);
            rect = Rectangle.FromLTRB(left, top, right, bottom);
        }

        private static int Snap(int value, int gridSize)
        {
            if (gridSize < 1)
                return value;

            return Floor(value + gridSize / 2, gridSize);
        }

        private static int Floor(int value, int gridSize)
        {
            int cell = value / gridSize;
            if (value % gridSize != 0 && value < 0)
                cell--;
            return cell * gridSize;
        }
    }
}
