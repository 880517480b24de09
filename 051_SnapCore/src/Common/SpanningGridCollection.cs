using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.Common
{
    /// <summary>
    /// A grid collection whose items may cover more than one cell. An item is stored at its top-left
    /// position and covers the cells of its <see cref="ISpanable.GridSpan"/> from there; the spans are
    /// read when asked, so an item resized in place needs no update here.
    /// </summary>
    public class SpanningGridCollection<T> : GridCollection<T>, IReadOnlySpanningGridCollection<T> where T : class, ISpanable
    {
        public SpanningGridCollection(int columns) : base(columns)
        {
        }

        public T GetOccupyingItem(ref GridPosition atPosition)
        {
            if (!GetPositionOfOccupyingItem(atPosition, out var itemPosition))
            {
                return null;
            }

            atPosition = itemPosition;
            return Get(itemPosition);
        }

        public bool GetPositionOfOccupyingItem(GridPosition atPosition, out GridPosition itemPosition)
        {
            itemPosition = atPosition;
            if (Get(atPosition) != null)
            {
                return true;
            }

            foreach (var position in ItemPositions())
            {
                if (ItemRect(position).Contains(atPosition))
                {
                    itemPosition = position;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The positions of the items that cover any cell of <paramref name="gridRect"/>, in row order.
        /// </summary>
        public IEnumerable<GridPosition> IntersectingItemPositions(GridRect gridRect)
        {
            if (gridRect.IsEmpty)
            {
                return Enumerable.Empty<GridPosition>();
            }

            return ItemPositions().Where(position => !GridRect.Intersection(ItemRect(position), gridRect).IsEmpty).ToList();
        }

        /// <summary>
        /// True when every item that covers a cell of <paramref name="gridRect"/> lies wholly inside it.
        /// </summary>
        public bool IsSelfContained(GridRect gridRect)
        {
            return IntersectingItemPositions(gridRect).All(position => gridRect.Contains(ItemRect(position)));
        }

        /// <summary>
        /// The cells of the area, walked as <see cref="GridCollection{T}.GetIterator(GridPosition, GridDimension, bool, bool)"/>
        /// does, that no item covers.
        /// </summary>
        public IEnumerable<GridPosition> GetUnoccupiedPositions(GridPosition origin, GridDimension size, bool columnsFirst = true)
        {
            return GridPositions(origin, size, columnsFirst).Where(position => !GetPositionOfOccupyingItem(position, out _)).ToList();
        }

        private IEnumerable<GridPosition> ItemPositions()
        {
            return GetPositions(item => item != null);
        }

        private GridRect ItemRect(GridPosition itemPosition)
        {
            return new GridRect(itemPosition, Get(itemPosition).GridSpan);
        }
    }
}
