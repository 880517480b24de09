using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common
{
    public static class GridItemExtensions
    {
        /// <summary>
        /// Given known layoutValues, update the Item's frames.
        /// Note that you should make sure that this item belongs in the same gridLayout (single screen).
        /// For items in a dialog grid, consider using UpdateFrame(layoutValues, rowsPerScreen = 1)
        /// </summary>
        public static void UpdateFrame(this IGridItem gridItem, IGridLayoutValues layoutValues)
        {
            // A null layout leaves Frame unchanged, with no error.
            if (layoutValues == null)
            {
                return;
            }
            gridItem.Frame = GridLayoutHelper.GetRectForGridPositionOnSingleScreen(gridItem, layoutValues);
        }

        /// <summary>
        /// Use this overload when rows are split across screens, for example in dialog grids.
        /// </summary>
        public static void UpdateFrame(this IGridItem gridItem, IGridLayoutValues layoutValues,
            int rowsPerScreen, float heightPerScreen)
        {
            if (layoutValues == null)
            {
                return;
            }
            gridItem.Frame = layoutValues.RectForGridPosition(gridItem.GridRect.GridPosition, gridItem.GridRect.GridSpan, rowsPerScreen, heightPerScreen);
        }
    }
}
