using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Snap.Core.Common;
using Briteza.DataStructures;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Static layout helpers. Positions are assigned by mutating the GridRect of the passed items,
    /// and each item keeps its GridSpan.
    /// </summary>
    public static class GridLayoutHelper
    {
        /// <summary>
        /// When layout a single set of grid items without screen management (using the whole puzzle rect as the parent frame),
        /// the calculation is simpler than that in <see cref="IGridLayoutValues.RectForGridPosition(GridPosition,GridSpan,int,float)" />
        /// </summary>
        public static BritezaRect GetRectForGridPositionOnSingleScreen(GridRect gridRect, IGridLayoutValues layoutValues)
        {
            // Passes int.MaxValue rows per screen with a zero screen height, which is how this
            // single-screen case is requested. GetSuggestedFontSize uses the same pair.
            return layoutValues.RectForGridPosition(gridRect.GridPosition, gridRect.GridSpan, int.MaxValue, 0);
        }

        public static BritezaRect GetRectForGridPositionOnSingleScreen(IGridItem item, IGridLayoutValues layoutValues)
        {
            return GetRectForGridPositionOnSingleScreen(item.GridRect, layoutValues);
        }

        public static float GetSuggestedFontSize(IGridItem item, float fontRatio = 1f)
        {
            return GetSuggestedFontSize(item.Frame.Size, fontRatio);
        }

        public static float GetSuggestedFontSize(GridRect gridRect, IGridLayoutValues layoutValues, float fontRatio = 1f)
        {
            var frame = layoutValues.RectForGridPosition(gridRect.GridPosition, gridRect.GridSpan, int.MaxValue, 0f);
            return GetSuggestedFontSize(frame.Size, fontRatio);
        }

        public static float GetSuggestedFontSize(BritezaSize size, float fontRatio = 1f)
        {
            // Font size scales with the frame diagonal. For example, a 300 x 400 frame has a
            // diagonal of 500, which gives about 47.5 and rounds to 48.
            var diag = Math.Sqrt(Math.Pow(size.Width, 2) + Math.Pow(size.Height, 2));
            double fontSize = 0.09503696113824844 * diag * fontRatio;
            // Never goes below 2, even for a zero-size frame.
            if (fontSize < 2)
                fontSize = 2;
            // Rounded to a whole number even though the return type is float.
            return (int)Math.Round(fontSize);
        }

        /// <summary>
        /// Calculates margin in grid layout.
        /// Note that the useful dimensions are rows > 1 and columnss > 1.
        /// </summary>
        public static GridLayoutValues GetGridLayoutValues(BritezaSize contentAreaSize, int rows, int cols, float innerMarginFactor, float outerMarginFactor)
        {
            // Derives the margin from the available space, then sizes the tiles from that margin.
            var margin = CalculateMargin(contentAreaSize, rows, cols, innerMarginFactor, outerMarginFactor);

            // The outer margin is the inner margin scaled by outerMarginFactor, and it is used for
            // both axes.
            float imargin = margin * outerMarginFactor;
            // Example: width 1000, 4 columns, innerMarginFactor 12, outerMarginFactor 1 gives a
            // margin of about 18.87, so w = (1000 - 37.74 - 56.6) / 4, about 226.4. That is 12
            // margins, so innerMarginFactor is the tile size measured in margins.
            var w = (contentAreaSize.Width - imargin * 2 - margin * (cols - 1)) / cols;
            var h = (contentAreaSize.Height - imargin * 2 - margin * (rows - 1)) / rows;
            // Negative sizes, which come from a margin too large for this axis, are clamped to
            // zero.
            BritezaSize size = new BritezaSize(w > 0 ? w : 0, h > 0 ? h : 0);
            return new GridLayoutValues
            {
                Offset = new BritezaPoint(imargin, imargin),
                Margin = margin,
                NominalSize = size,
                FinalMargin = new BritezaSize(imargin, imargin),
                GridDimension = new GridDimension(cols, rows),
            };
        }

        public static float CalculateMargin(BritezaSize rectSize, int rows, int cols, float innerMarginFactor, float outerMarginFactor)
        {
            // The denominator counts one margin per gap (cols - 1), innerMarginFactor margins per
            // tile, and outerMarginFactor margins on each edge. With the example above it is 3 +
            // 48 + 2 = 53.
            float ws = rectSize.Width / (cols - 1 + innerMarginFactor * cols + 2 * outerMarginFactor);
            float hs = rectSize.Height / (rows - 1 + innerMarginFactor * rows + 2 * outerMarginFactor);

            // The smaller of the two candidates is used, so the tiles fit on both axes.
            return Math.Min(ws, hs);
        }

        #region Dialog Grid Layout

        /// <summary>
        /// Calculates dialog grid layout values based on the given grid layout values for the content area grid,
        /// the contentAreaGridDimension and the dialogGridPosition (position relative to the content area grid).
        /// It assumes that the dialog is 1 x 1 in size.
        /// </summary>
        /// <param name="contentAreaGridLayoutValues">The content area grid layout values.</param>
        /// <param name="contentAreaGridDimension">The content area grid dimension represented as rows x cols.</param>
        /// <param name="dialogGridPosition">The 0-based grid position of the dialog relative to the content area grid.</param>
        public static IGridLayoutValues GetDialogGridLayoutValues(IGridLayoutValues contentAreaGridLayoutValues, GridDimension contentAreaGridDimension, GridPosition dialogGridPosition)
        {
            // A dialog cell on the grid edge extends to the content area's outer offset. Otherwise
            // it reaches only halfway into the gap it shares with its neighbour.
            var xOffset = dialogGridPosition.Column == 0 ? contentAreaGridLayoutValues.Offset.X : contentAreaGridLayoutValues.Margin / 2;
            var yOffset = dialogGridPosition.Row == 0 ? contentAreaGridLayoutValues.Offset.Y : contentAreaGridLayoutValues.Margin / 2;
            var right = (dialogGridPosition.Column == contentAreaGridDimension.Columns - 1) ? contentAreaGridLayoutValues.FinalMargin.Width : contentAreaGridLayoutValues.Margin / 2;
            var bottom = (dialogGridPosition.Row == contentAreaGridDimension.Rows - 1) ? contentAreaGridLayoutValues.FinalMargin.Height : contentAreaGridLayoutValues.Margin / 2;

            return new GridLayoutValues
            {
                NominalSize = contentAreaGridLayoutValues.NominalSize,
                Margin = contentAreaGridLayoutValues.Margin,
                Offset = new BritezaPoint(xOffset, yOffset),
                FinalMargin = new BritezaSize(right, bottom),
                GridDimension = contentAreaGridDimension
            };
        }

        public static BritezaRect GetAbsoluteDialogRect(IGridLayoutValues contentAreaGridLayoutValues, BritezaRect contentAreaRect, IGridLayoutValues dialogGridLayoutValues, GridRect dialogGridRect)
        {
            // Cell rect in content-area coordinates, grown by the per-side amounts from
            // GetDialogGridLayoutValues, then moved into the coordinates of contentAreaRect.
            return GetRectForGridPositionOnSingleScreen(dialogGridRect, contentAreaGridLayoutValues)
                .Inflate(dialogGridLayoutValues.Offset.X, dialogGridLayoutValues.Offset.Y,
                    dialogGridLayoutValues.FinalMargin.Width, dialogGridLayoutValues.FinalMargin.Height)
                .Offset(contentAreaRect.Location);
        }

        /// <summary>
        /// Inflates the dialog rect with respect to the given <see cref="maxRect"/> so that the grid frame (doesn't necessarily have to be the same as the inflated dialog frame)
        /// inside the dialog is aligned to the inflated dialog.
        /// </summary>
        /// <param name="dialogFrame">The initial dialog frame.</param>
        /// <param name="maxRect">The bounds that the dialog should not exceed.</param>
        /// <param name="updatedDialogFrame">The updated dialog frame position and size.</param>
        /// <param name="gridFrameRelativeToDialog">The grid frame relative to the dialog.</param>
        /// <param name="padding">Padding to inflate the dialog frame by</param>
        public static void InflateGridAlignedDialogRect(BritezaRect dialogFrame, float padding, BritezaRect maxRect,
            out BritezaRect updatedDialogFrame, out BritezaRect gridFrameRelativeToDialog)
        {
            var oldDialogFrame = new BritezaRect(dialogFrame.Location, dialogFrame.Size);

            // The inflation is bounded by maxRect, so a side may grow by less than padding.
            updatedDialogFrame = oldDialogFrame.Inflate(padding, maxRect);

            // The grid keeps the original size and sits at the distance each edge actually moved.
            // For example, padding 10 with the left side limited to 4 gives an X of 4.
            gridFrameRelativeToDialog = new BritezaRect(
                oldDialogFrame.Left - updatedDialogFrame.Left,
                oldDialogFrame.Top - updatedDialogFrame.Top,
                oldDialogFrame.Width,
                oldDialogFrame.Height);
        }

        #endregion

        #region Grid Layout

        public static List<IGridItem> LayoutLeftToRight(IEnumerable<IGridItem> gridItems, GridDimension gridDimensionConstraint)
        {
            // Checked only in debug builds. Otherwise extra items simply continue into rows past
            // the constraint.
            Debug.Assert(gridDimensionConstraint.Rows * gridDimensionConstraint.Columns >= gridItems.Count());

            // Reuses an existing list instead of copying it.
            var items = gridItems as IReadOnlyList<IGridItem> ?? gridItems.ToList();
            int total = items.Count;
            var resultGridItems = new List<IGridItem>();

            // row is absolute and keeps counting past gridDimensionConstraint.Rows.
            int row = 0, i = 0;
            while (i < total)
            {
                for (int c = 0; c < gridDimensionConstraint.Columns; ++c)
                {
                    if (i == total)
                        break;
                    var item = items[i++];
                    item.GridRect = new GridRect(new GridPosition(c, row), item.GridRect.GridSpan);
                    resultGridItems.Add(item);
                }
                row++;
            }
            return resultGridItems;
        }

        /// <summary>
        /// Generates grid layout for a list of grid items starting from the upper left corner and moving towards the lower right corner.
        /// If the number of grid items exceeds the capacity of the given grid, then navigation grid items (provided through the creation delegates) will be inserted
        /// in the last column to link the current grid with the previous and the next grids:
        ///     The scroll-up grid item will be inserted as the last item of the first row of each grid except the first grid of the layout.
        ///     The scroll-down grid item will be inserted as the last item of the last row of each grid as long as there is at least one more item to be inserted afterwards.
        /// </summary>
        /// <param name="gridItems">The grid items to layout.</param>
        /// <param name="gridDimensionConstraint">The dimension of the grid in each satellite page.</param>
        /// <param name="factoryScrollDownItem">Factory method to create a grid item that allows users to navigate to the next page of the grid layout.</param>
        /// <param name="factoryScrollUpItem">Factory method to create a grid item that allows users to navigate to the previous page of the grid layout.</param>
        /// <returns>The list of grid items in the correct order.</returns>
        public static List<IGridItem> LayoutLeftToRightWithNavigationButtons(IEnumerable<IGridItem> gridItems, GridDimension gridDimensionConstraint, Func<IGridItem> factoryScrollDownItem, Func<IGridItem> factoryScrollUpItem)
        {
            var items = gridItems as IReadOnlyList<IGridItem> ?? gridItems.ToList();
            // Navigation tiles take cells in the last column, so overflowing content needs at
            // least two columns. Content that fits is laid out even with one column.
            if (items.Count > gridDimensionConstraint.Rows * gridDimensionConstraint.Columns && gridDimensionConstraint.Columns < 2)
            {
                throw new InvalidOperationException("Grid dimension is not large enough to allow room for navigation buttons");
            }
            int total = items.Count;
            var resultGridItems = new List<IGridItem>();

            int row = 0, i = 0;
            while (i < total)
            {
                // Rows are counted across all pages, and the page and the row within it are
                // derived. For example, with 3 rows, row 4 is row 1 of page 1.
                int page = row / gridDimensionConstraint.Rows;
                int rowInPage = row % gridDimensionConstraint.Rows;

                for (int c = 0; c < gridDimensionConstraint.Columns; ++c)
                {
                    if (i == total)
                        break;

                    IGridItem item;
                    // Scroll-up is tested first, so on a one-row page it takes the cell that
                    // scroll-down would use. It is only placed while items remain, so a page whose
                    // items end before the last column gets no scroll-up tile.
                    if (page > 0 && c == gridDimensionConstraint.Columns - 1 && rowInPage == 0)
                    {
                        // Each navigation cell invokes the factory again.
                        item = factoryScrollUpItem();
                    }
                    else if (c == gridDimensionConstraint.Columns - 1 && rowInPage == gridDimensionConstraint.Rows - 1 && i < total - 1)
                    {
                        item = factoryScrollDownItem();
                    }
                    else
                    {
                        item = items[i++];
                    }

                    // Navigation tiles keep the span their factory gave them.
                    item.GridRect = new GridRect(new GridPosition(c, row), item.GridRect.GridSpan);
                    resultGridItems.Add(item);
                }
                row++;
            }
            return resultGridItems;
        }

        public static List<IGridItem> LayoutRightToLeft(IEnumerable<IGridItem> gridItems, GridDimension gridDimensionConstraint)
        {
            Debug.Assert(gridDimensionConstraint.Rows * gridDimensionConstraint.Columns >= gridItems.Count());

            var items = gridItems as IReadOnlyList<IGridItem> ?? gridItems.ToList();
            int total = items.Count;
            var resultGridItems = new List<IGridItem>();

            int row = 0, i = 0;
            while (i < total)
            {
                for (int c = gridDimensionConstraint.Columns - 1; c >= 0; --c)
                {
                    if (i == total)
                        break;
                    var item = items[i++];
                    item.GridRect = new GridRect(new GridPosition(c, row), item.GridRect.GridSpan);
                    resultGridItems.Add(item);
                }
                row++;
            }
            return resultGridItems;
        }

        /// <summary>
        /// Generates grid layout for a list of grid items starting from the upper right corner and moving towards the lower left corner.
        /// If the number of grid items exceeds the capacity of the given grid, then navigation grid items (provided through the creation delegates) will be inserted
        /// in the first (leftmost) column to link the current grid with the previous and the next grids:
        ///     The scroll-up grid item will be inserted as the leftmost item of the first row of each grid except the first grid of the layout.
        ///     The scroll-down grid item will be inserted as the leftmost item of the last row of each grid as long as there is at least one more item to be inserted afterwards.
        /// </summary>
        /// <param name="gridItems">The grid items to layout.</param>
        /// <param name="gridDimensionConstraint">The dimension of the grid in each satellite page.</param>
        /// <param name="factoryScrollDownItem">Factory method to create a grid item that allows users to navigate to the next page of the grid layout.</param>
        /// <param name="factoryScrollUpItem">Factory method to create a grid item that allows users to navigate to the previous page of the grid layout.</param>
        /// <returns>The list of grid items in the correct order.</returns>
        public static List<IGridItem> LayoutRightToLeftWithNavigationButtons(IEnumerable<IGridItem> gridItems, GridDimension gridDimensionConstraint, Func<IGridItem> factoryScrollDownItem, Func<IGridItem> factoryScrollUpItem)
        {
            // Mirror of LayoutLeftToRightWithNavigationButtons: the navigation tiles go in column
            // 0, which is the last cell filled in each row.
            var items = gridItems as IReadOnlyList<IGridItem> ?? gridItems.ToList();
            if (items.Count > gridDimensionConstraint.Rows * gridDimensionConstraint.Columns && gridDimensionConstraint.Columns < 2)
            {
                throw new InvalidOperationException("Grid dimension is not large enough to allow room for navigation buttons");
            }
            int total = items.Count;
            var resultGridItems = new List<IGridItem>();

            int row = 0, i = 0;
            while (i < total)
            {
                int page = row / gridDimensionConstraint.Rows;
                int rowInPage = row % gridDimensionConstraint.Rows;

                // Columns are filled from right to left, but rows still run top to bottom.
                for (int c = gridDimensionConstraint.Columns - 1; c >= 0; --c)
                {
                    if (i == total)
                        break;

                    IGridItem item;
                    // As in the left-to-right version, scroll-up wins a shared cell on a one-row
                    // page and is only placed while items remain.
                    if (page > 0 && c == 0 && rowInPage == 0)
                    {
                        item = factoryScrollUpItem();
                    }
                    else if (c == 0 && rowInPage == gridDimensionConstraint.Rows - 1 && i < total - 1)
                    {
                        item = factoryScrollDownItem();
                    }
                    else
                    {
                        item = items[i++];
                    }

                    item.GridRect = new GridRect(new GridPosition(c, row), item.GridRect.GridSpan);
                    resultGridItems.Add(item);
                }
                row++;
            }
            return resultGridItems;
        }
        #endregion
    }
}
