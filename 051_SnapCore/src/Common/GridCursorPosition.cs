namespace Snap.Core.Common
{
    /// <summary>
    /// Where and how an item being moved would go into a grid.
    /// </summary>
    public struct GridCursorPosition
    {
        public GridPosition GridPosition { get; set; }

        public GridSpan GridSpan { get; set; }

        public GridInsertionType GridInsertionType { get; set; }
    }
}
