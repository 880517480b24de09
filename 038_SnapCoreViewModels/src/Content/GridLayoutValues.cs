/*
 * Converts between pixel coordinates and cell positions on a paged grid of equal-sized items
 * separated by a uniform margin, and derives drag cursors, item rectangles and highlight and
 * outline sizes. The layout is held in five settable properties, which most methods read, so they
 * must be set before any conversion. Rows run on across screens: a row index divided by
 * rowsPerScreen gives the page, and the remainder gives the row within it. Point lookups go
 * through ComputeFloatGridPositionForPoint, which GridPositionForPoint truncates and which
 * GridCursorPositionForDrag and GridRectForRect build on; RectForGridPosition and
 * CursorRectForGridCursorPosition map cells back to pixels.
 */
using System;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content
{
    public class GridLayoutValues : IGridLayoutValues
    {
        /// <summary>
        /// Inset of the first cell from the origin; added to every x and y produced below.
        /// </summary>
        public BritezaPoint Offset { get; set; } = new BritezaPoint(0, 0);
        public BritezaSize NominalSize { get; set; } = new BritezaSize(0, 0);
        /// <summary>
        /// Width is trailing space on the right of a page; Height is bottom space per page, used in
        /// row normalization and as the gap above a page's first row.
        /// </summary>
        public BritezaSize FinalMargin { get; set; } = new BritezaSize(0, 0);
        public float Margin { get; set; }
        /// <summary>
        /// Within this class it is read only by Equals.
        /// </summary>
        public GridDimension GridDimension { get; set; } = new GridDimension(0,0);

        /// <summary>
        /// One eighth of the smaller nominal side, e.g. an 80x60 item gives 7.5.
        /// </summary>
        public float ComputeMarginFactor()
        {
            var size = NominalSize;
            var minDim = Math.Min(size.Width, size.Height);
            var factor = 0.125f;
            return minDim * factor;
        }

        /// <summary>
        /// Uses an average row pitch: each page's inter-row margins, top offset and bottom final
        /// margin are summed over all screens and spread evenly over all rows. Example: 4 rows per
        /// screen, 2 screens, Margin 10, Offset.Y 20, FinalMargin.Height 10 gives 60 per page, 120
        /// total, 15 per row; with height 60 the pitch is 75, so y 150 maps to 2.0.
        /// </summary>
        public float RowPositionForYOffset(float yOffset, int rowsPerScreen, int numScreens)
        {
            int marginsPerPage = rowsPerScreen - 1;
            float topAndBottomMarginsPerPage = Margin * marginsPerPage + Offset.Y + FinalMargin.Height;
            float normalizeSum = topAndBottomMarginsPerPage * numScreens;
            int totalRows = rowsPerScreen * numScreens;
            float normalize = normalizeSum / (totalRows * 1.0f);
            return yOffset / (NominalSize.Height + normalize);
        }

        /// <summary>
        /// Truncates the clamped float position, which is never negative, so truncation acts as
        /// floor; the out offsets are the fractional part minus 0.5, in [-0.5, 0.5), negative
        /// meaning the left or upper half of the cell.
        /// </summary>
        public GridPosition GridPositionForPoint(BritezaPoint point, int columns, int rowsPerScreen,
            int numScreens, out float offSetX, out float offsetY)
        {
            float colf, rowf;
            ComputeFloatGridPositionForPoint(point, columns, rowsPerScreen, numScreens, out colf, out rowf);

            var column = (int)colf;
            offSetX = colf - column - 0.5f;
            
            var row = (int)rowf;
            offsetY = rowf - row - 0.5f;

            return new GridPosition(column, row);
        }

        /// <summary>
        /// itemTouchPoint is relative to the item, so adding the item's top-left gives the finger
        /// position used to pick the cell and the insertion direction.
        /// </summary>
        public GridCursorPosition GridCursorPositionForDrag(BritezaRect itemRect, BritezaPoint itemTouchPoint,
            int columns, int rowsPerScreen, int numScreens, bool forceSwap=false)
        {
            var pointOfInterest = new BritezaPoint(itemRect.Left + itemTouchPoint.X,
                                                itemRect.Top + itemTouchPoint.Y);
            float offSetX, offsetY;
            var gridPosition = GridPositionForPoint(pointOfInterest, columns, rowsPerScreen, numScreens, out offSetX, out offsetY);
        
            // Span counts how many pitches the item covers, e.g. width 170 with nominal 80 and
            // margin 10 gives 180/90 = 2 columns.
            var wSpan = (itemRect.Width + Margin) / (NominalSize.Width + Margin);
            var hSpan = (itemRect.Height + Margin) / (NominalSize.Height + Margin);
            var gridSpan = new GridSpan((int)Math.Round(wSpan), (int)Math.Round(hSpan));

            // A multi-cell item is anchored by its own top-left corner, rounded to the nearest
            // cell and kept within the grid so the whole span fits; an area of 0 or 1 takes the
            // single-cell path.
            if(gridSpan.Area > 1)
            {
                float colf, rowf;
                ComputeFloatGridPositionForPoint(itemRect.Location, columns, rowsPerScreen, numScreens, out colf, out rowf);

                var columnRounded = (int) Math.Round(colf);
                var rowRounded = (int) Math.Round(rowf);

                var rows = rowsPerScreen * numScreens;
                var maxColumn = columns - gridSpan.ColumnSpan;
                var maxRow = rows - gridSpan.RowSpan;

                if(columnRounded > maxColumn)
                    columnRounded = maxColumn;
                if(rowRounded > maxRow)
                    rowRounded = maxRow;

                // When the finger is more than 0.35 of a cell from the centre, the dominant axis
                // chooses an insertion line, the right or lower half moving it one past the
                // finger's cell; equal offsets choose a row. Otherwise, or when forceSwap is set,
                // the item swaps at the anchor.
                if (!forceSwap && Math.Max(Math.Abs(offSetX), Math.Abs(offsetY)) > 0.35f)
                {
                    if (Math.Abs(offSetX) > Math.Abs(offsetY))
                    {
                        int newColumn = (offSetX > 0 ? gridPosition.Column + 1 : gridPosition.Column);
                        return new GridCursorPosition { GridPosition = new GridPosition(newColumn, rowRounded),
                            GridInsertionType = GridInsertionType.BeforeColumn, 
                            GridSpan = gridSpan };
                    }
                    else
                    {
                        int newRow = (offsetY > 0 ? gridPosition.Row + 1 : gridPosition.Row);
                        return new GridCursorPosition { GridPosition = new GridPosition(columnRounded, newRow),
                            GridInsertionType = GridInsertionType.BeforeRow, 
                            GridSpan = gridSpan };
                    }
                }
                else
                {
                    return new GridCursorPosition { GridPosition = new GridPosition(columnRounded, rowRounded),
                            GridInsertionType = GridInsertionType.Swap, 
                            GridSpan = gridSpan };
                }
            }
            else
            {
                // Same rule as above, but the finger's own cell is used and the span is always
                // Unit.
                if (!forceSwap && Math.Max(Math.Abs(offSetX), Math.Abs(offsetY)) > 0.35f)
                {
                    int newColumn = gridPosition.Column;
                    int newRow = gridPosition.Row;
                    GridInsertionType insertionType;

                    if (Math.Abs(offSetX) > Math.Abs(offsetY))
                    {
                        insertionType = GridInsertionType.BeforeColumn;
                        if (offSetX > 0)
                            newColumn++;
                    }
                    else
                    {
                        insertionType = GridInsertionType.BeforeRow;
                        if (offsetY > 0)
                            newRow++;
                    }

                    return new GridCursorPosition
                    {
                        GridPosition = new GridPosition(newColumn, newRow),
                        GridInsertionType = insertionType,
                        GridSpan = GridSpan.Unit
                    };
                }
                else
                {
                    return new GridCursorPosition
                        {
                            GridPosition = gridPosition, 
                            GridInsertionType = GridInsertionType.Swap,
                            GridSpan = GridSpan.Unit
                        };
                }
            }
        }

        /// <summary>
        /// A cell counts only if the rectangle covers more than a quarter of it on each edge.
        /// Example with pitch 90, Margin 10 and Offset.X 0: left x 80 gives colf 85/90, offset
        /// 0.44, so column 0 is dropped; right x 260 gives column 2, offset 0.44, kept, so width is
        /// 2.
        /// </summary>
        public GridRect GridRectForRect(BritezaRect rect, int columns, int rowsPerScreen, int numScreens)
        {
            rect = SnapExtensions.Normalize(rect);

            float leftColf, leftRowf;
            var leftTop = GridPositionForPoint(rect.Location, columns, rowsPerScreen, numScreens, out leftColf, out leftRowf);

            var left = leftTop.Column;
            var top = leftTop.Row;

            var rightBottom = new BritezaPoint(rect.Location.X + rect.Size.Width, rect.Location.Y + rect.Size.Height);

            float right_colf, bottom_rowf;
            var right_bottom = GridPositionForPoint(rightBottom, columns, rowsPerScreen, numScreens, out right_colf, out bottom_rowf);
            var right = right_bottom.Column;
            var bottom = right_bottom.Row;

            if (leftColf > 0.25f)
                left++;
            if (leftRowf > 0.25f)
                top++;

            if (right_colf < -0.25f)
                right--;
            if (bottom_rowf < -0.25f)
                bottom--;

            var width = right - left + 1;
            var height = bottom - top + 1;

            return new GridRect(left, top, width, height);
        }

        /// <summary>
        /// lineWidth is always 2.5; insertion results are zero-width or zero-height lines centred
        /// in the gap before the target cell, while Swap and any other type get the full span
        /// rectangle as in RectForGridPosition.
        /// </summary>
        public BritezaRect CursorRectForGridCursorPosition(GridCursorPosition gridCursorPosition, int rowsPerScreen, float heightPerScreen, out float lineWidth)
        {
            lineWidth = 2.5f;
            int thisPage = gridCursorPosition.GridPosition.Row / rowsPerScreen;
            int thisRow = gridCursorPosition.GridPosition.Row % rowsPerScreen;
            float y = Offset.Y + (heightPerScreen * thisPage) + ((NominalSize.Height + Margin) * thisRow);

            switch(gridCursorPosition.GridInsertionType)
            {
                // Half of margin plus line width is subtracted so the line sits centred in the gap
                // left of the column; its height covers RowSpan cells and their inner margins.
                case GridInsertionType.BeforeColumn:
                    return
                        new BritezaRect((gridCursorPosition.GridPosition.Column*(NominalSize.Width + Margin)) -
                                     ((lineWidth + Margin)*0.5f) + Offset.X,
                                    y,
                                    0.0f,
                                    NominalSize.Height*gridCursorPosition.GridSpan.RowSpan +
                                     Margin*(gridCursorPosition.GridSpan.RowSpan - 1));
                case GridInsertionType.BeforeRow:

                    float Y;
                    // The gap above a page's first row is the top offset plus bottom final margin
                    // rather than Margin, so the line is centred in that larger gap.
                    if (gridCursorPosition.GridPosition.Row % rowsPerScreen == 0)
                        Y = Offset.Y + FinalMargin.Height;
                    else
                        Y = Margin;

                    return
                        new BritezaRect((gridCursorPosition.GridPosition.Column*(NominalSize.Width + Margin)) + Offset.X,
                                     y - ((lineWidth + Y)*0.5f),
                                     NominalSize.Width*gridCursorPosition.GridSpan.ColumnSpan +
                                      Margin*(gridCursorPosition.GridSpan.ColumnSpan - 1),
                                     0.0f);
                default:
                    return
                        new BritezaRect(Offset.X + ((NominalSize.Width + Margin)*gridCursorPosition.GridPosition.Column),
                                     y,
                                     NominalSize.Width*gridCursorPosition.GridSpan.ColumnSpan +
                                      Margin*(gridCursorPosition.GridSpan.ColumnSpan - 1),
                                     NominalSize.Height*gridCursorPosition.GridSpan.RowSpan +
                                      Margin*(gridCursorPosition.GridSpan.RowSpan - 1));
            }
        }

        /// <summary>
        /// Example: row 5 with 4 rows per screen is page 1, row 1; a 2-column span of 80-wide items
        /// with margin 10 is 170 wide, since inner margins are included but not outer ones.
        /// </summary>
        public BritezaRect RectForGridPosition(GridPosition gridPosition, GridSpan gridSpan, int rowsPerScreen, float heightPerScreen)
        {
            int thisPage = gridPosition.Row / rowsPerScreen;
            int thisRow = gridPosition.Row % rowsPerScreen;
            float y = Offset.Y + (heightPerScreen * thisPage) + ((NominalSize.Height + Margin) * thisRow);
            float x = Offset.X + ((NominalSize.Width + Margin)*gridPosition.Column);

            var cwidth = NominalSize.Width*gridSpan.ColumnSpan;
            var cheight = NominalSize.Height*gridSpan.RowSpan;

            cwidth += Margin*(gridSpan.ColumnSpan - 1);
            cheight += Margin*(gridSpan.RowSpan - 1);

            return new BritezaRect(x, y, cwidth, cheight);
        }

        /// <summary>
        /// Page size here is built from the layout values, not from a heightPerScreen argument, and
        /// pages are stacked vertically at height times screen index.
        /// </summary>
        public BritezaPoint ConstrainPointToScreen(BritezaPoint point, int screen, int columns, int rowsPerScreen)
        {
            var width = Offset.X + (NominalSize.Width * columns) + ((columns-1) * Margin) + FinalMargin.Width;
            var height = Offset.Y + (NominalSize.Height * rowsPerScreen) + ((rowsPerScreen-1) * Margin) + FinalMargin.Height;
            
            var rect = new BritezaRect(0, height * screen, width, height);

            return point.ConstrainToRect(rect);
        }

        /// <summary>
        /// Multi-cell items are shrunk by the same pixel amount as one cell rather than by the same
        /// ratio. Example: width 80, margin 10, span 2 gives 170; scale 0.9 removes 8 pixels, so
        /// xScale is 162/170, about 0.953.
        /// </summary>
        public void ComputeHighlightScaleValues(float nominalHighlightscale, GridSpan gridSpan, out float xScale, out float yScale)
        {
            if(gridSpan.Equals(GridSpan.Unit))
            {
                xScale = yScale = nominalHighlightscale;
                return;
            }
            var compoundWidth = gridSpan.ColumnSpan*(NominalSize.Width + Margin) - Margin;
            
            var compoundHeight = gridSpan.RowSpan*(NominalSize.Height + Margin) - Margin;

            xScale = (compoundWidth - NominalSize.Width*(1 - nominalHighlightscale)) / compoundWidth;
            yScale = (compoundHeight - NominalSize.Height * (1 - nominalHighlightscale)) / compoundHeight;
        }

        public float ComputeOutlineThickness()
        {            
            return ComputeOutlineThickness(NominalSize);
        }

        /// <summary>
        /// 7.5 percent of the smaller side passed through Clamp with bounds 2 and 15, e.g. 60 gives
        /// 4.5.
        /// </summary>
        public static float ComputeOutlineThickness(BritezaSize forItemSize)
        {
            return (Math.Min(forItemSize.Width, forItemSize.Height) * 0.075f).Clamp(2f, 15f);
        }

        public override bool Equals(object obj)
        {
            var objAsGridLayoutValues = obj as GridLayoutValues;
            if(objAsGridLayoutValues == null)
                return false;

            if (!Offset.Equals(objAsGridLayoutValues.Offset))
                return false;
            // Margin is compared with a 1e-06 tolerance; the other properties use their own
            // Equals.
            if (!(Margin - objAsGridLayoutValues.Margin).IsZero(1e-06))
                return false;
            if (!NominalSize.Equals(objAsGridLayoutValues.NominalSize))
                return false;
            if (!FinalMargin.Equals(objAsGridLayoutValues.FinalMargin))
                return false;

            if (!GridDimension.Equals(objAsGridLayoutValues.GridDimension))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Each column's hit area starts half a margin before the cell, so the gaps are split
        /// between neighbours. Both values are clamped to just under the column or total row count
        /// so truncation never yields an index past the last cell.
        /// </summary>
        public void ComputeFloatGridPositionForPoint(BritezaPoint point, int columns, int rowsPerScreen, 
            int numScreens, out float colf, out float rowf)
        {
            var marginWidth = (NominalSize.Width + Margin);
            var mul = point.X - (Offset.X - Margin/2f);
            colf = mul / marginWidth;

            colf = colf < 0 ? 0 : (colf >= columns ? (columns - 0.000001f) : colf);
            var rows = rowsPerScreen * numScreens;
            rowf = RowPositionForYOffset(point.Y, rowsPerScreen, numScreens);

            rowf = rowf < 0 ? 0 : (rowf >= rows ? (rows - 0.000001f) : rowf);
        }

        /// <summary>
        /// Shared instance with zero offset, sizes and margin.
        /// </summary>
        public static GridLayoutValues Empty { get; } = new GridLayoutValues();
    }
}
