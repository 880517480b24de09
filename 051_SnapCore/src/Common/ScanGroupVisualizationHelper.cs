using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.EntityModel;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
    /// <summary>
    /// A static to help rendering scan groups, both in terms of coordinate computation and
    /// rendering itself using the provided delegates.
    /// </summary>
    public static class ScanGroupVisualizationHelper
    {
        /// <summary>
        /// In an effort to reduce rendering complexity in this file, this method uses other methods
        /// that use a delegate for both background rendering and outline rendering.
        /// </summary>
        /// <param name="scanGroups">The scan groups that should be visualized using the provided delegates for rendering.</param>
        /// <param name="renderBackgroundAction">
        /// The delegate that should be executed when groups are rendered as background boxes.
        /// The delegate should have two parameters:
        /// <list type="bullet">
        /// <item>rectangle - The rectangle to render the background color in.</item>
        /// <item>britezaColor - The color to use in rendering the provided background rectangle.</item>
        /// </list>
        /// </param>
        /// <param name="renderLinesAction">
        /// The delegate that should be execued when groups are rendered as outlines.
        /// The delegate should have two parameters:
        /// <list type="bullet">
        /// <item>lines - The outline lines to render, each with its start, end, color and render order.</item>
        /// <item>lineWidth - The width of the lines to render.</item>
        /// </list>
        /// </param>
        /// <param name="gridDimension">The dimensions of the grid; rows and columns.</param>
        /// <param name="screenSize">The size of the screen that we're rendering visualizations in.</param>
        /// <param name="visibleScreens">The number of screens that should be visualized. Includes the first screen plus number of visible expansion screens.</param>
        /// <param name="visualizationType">The type of visualizations that we want to show for scan groups, using two methods: background or outline.</param>
        /// <param name="isEditing">Allow for placements of element that would normally be ignored, such as ScrollButton's</param>
        public static void RenderScanGroups(
            IReadOnlyCollection<ScanGroup> scanGroups,
            Action<BritezaRect, BritezaColor> renderBackgroundAction,
            Action<List<ScanGroupOutlineLine>, int> renderLinesAction,
            GridDimension gridDimension,
            BritezaSize screenSize,
            int visibleScreens,
            ScanGroupVisualizationType visualizationType,
            bool isEditing
        )
        {
            // Nothing is drawn for null or empty groups, a non-positive screen size, or the None
            // type.
            if (scanGroups == null || !scanGroups.Any() || screenSize.Width <= 0 || screenSize.Height <= 0
                || visualizationType == ScanGroupVisualizationType.None)
                return;

            var rows = gridDimension.Rows;
            var cols = gridDimension.Columns;

            // screenSize is the size of one screen. Expansion screens are stacked below it by
            // adding rows * screenIdx to the row. Example: 400 high with 4 rows gives 100 per
            // cell, and screen 1 starts at y 400.
            var cellHeight = screenSize.Height / rows;
            var cellWidth = screenSize.Width / cols;
            //Add 2 1/2 pixel from all side and draw only a 5 pixel wide outline
            var spacing = visualizationType == ScanGroupVisualizationType.Outline ? 2.5f : 0;

            // Counts how often each edge is produced, using ScanGroupOutlineLine equality. Only
            // edges counted exactly once are drawn later.
            var linesToDraw = new Dictionary<ScanGroupOutlineLine, int>();

            for (var screenIdx = 0; screenIdx < visibleScreens; ++screenIdx) //For the first screen being displayed as well as each visible screen (visible due to expansion)
            foreach (var scanGroup in scanGroups) // For each scan group
            foreach (var position in scanGroup.GridPositions) //For each cell that has a placement
            {
                // When not editing, cells holding a ScrollingButton are skipped. Placements on
                // expansion screens carry continued row numbers, so the lookup shifts the row.
                // Example: 4 rows, screen 1, row 2 looks up row 6.
                if (!isEditing)
                {
                    // Filter out cell(button) with element of scrollButton
                    var actualGridPosition = new GridPosition(
                        position.Column,
                        position.Row + screenIdx * rows);
                    var actualPlacement = scanGroup.PageLayout.ElementPlacements.FirstOrDefault(ep =>
                        ep.GridPosition.Equals(actualGridPosition));;
                    if (actualPlacement?.Element is Snap.Core.DataModel.Impl.ScrollingButton) continue;
                }

                // In Outline mode the rectangle is inset by the spacing on every side. Example: a
                // cell 100 wide in column 1 gives x 102.5 and width 95. Background mode fills the
                // whole cell.
                var rectX = cellWidth * position.Column + spacing;
                //Offset Y by the number of rows to get to the specific screen of choice
                var rectY = cellHeight * (position.Row + rows * screenIdx) + spacing;
                var rectWidth = (cellWidth - spacing * 2);
                var rectHeight = (cellHeight - spacing * 2);

                var rect = new BritezaRect(rectX, rectY, rectWidth, rectHeight);

                // Background cells are drawn right away. Outline only collects edges here, which
                // are filtered and joined after every cell is visited.
                switch (visualizationType)
                {
                    case ScanGroupVisualizationType.Outline:
                        CalculateOutlines(linesToDraw, rect, screenIdx, scanGroup.Color);
                        break;
                    case ScanGroupVisualizationType.Background:
                        renderBackgroundAction(rect, scanGroup.Color);
                        break;
                    case ScanGroupVisualizationType.None:
                        break;
                }
            }

            if (visualizationType != ScanGroupVisualizationType.Outline) return;

            // Edges produced more than once are dropped entirely.
            var linesToRender = linesToDraw
                .Where(kvp => kvp.Value == 1)
                .Select(kvp => kvp.Key)
                .ToList();

            // Joining segments are appended to this copy. linesToRender stays unchanged because
            // the intersection loop below still queries it.
            var linesToRenderList = new List<ScanGroupOutlineLine>(linesToRender);

            // the 2 lines should already have 2.5px spacing growth from the normal view.
            // instead of doing that again we should use LineCoordinatesNearPoint which helps at an intersection
            void ConnectLines(ScanGroupOutlineLine line1, ScanGroupOutlineLine line2, BritezaPoint sharedPoint)
            {
                var coords1 = line1.LineCoordinatesNearPoint(sharedPoint);
                var coords2 = line2.LineCoordinatesNearPoint(sharedPoint);

                // Collinear lines are bridged by one straight segment between their near ends.
                if (ScanGroupOutlineLine.AreInline(line1, line2))
                {
                    // draw a single line going from line1 to line2
                    linesToRenderList.Add(new ScanGroupOutlineLine(
                        coords1.X, coords1.Y, coords2.X, coords2.Y,
                        line1.Color, renderOrder: 0));
                    return;
                }

                // line1 is horizontal if line2 is vertical, else swap the coords
                var line1Horizontal = line1.IsHorizontal();
                // For a corner, two segments form an L meeting at (ver.X, hoz.Y). One runs along
                // the horizontal line's Y, the other along the vertical line's X.
                var hoz = line1Horizontal ? coords1 : coords2;
                var ver = line1Horizontal ? coords2 : coords1;

                // draw one line going along hoz to where ver is, draw the other line
                // going up to ver
                linesToRenderList.Add(new ScanGroupOutlineLine(
                    hoz.X, hoz.Y, ver.X, hoz.Y,
                    line1.Color, renderOrder: 0));
                linesToRenderList.Add(new ScanGroupOutlineLine(
                    ver.X, ver.Y, ver.X, hoz.Y,
                    line1.Color, renderOrder: 0));
            }

            // I heard you like nested loops. We have nested loops.
            // We look at each line for every x-y coordinate in the grid, and connect lines together where they are all drawn at an intersection
            for (var screenIdx = 0; screenIdx < visibleScreens; ++screenIdx)
            for (var row = 0; row <= rows; ++row)
            for (var col = 0; col <= cols; ++col)
            {
                // The bounds are inclusive, so each screen checks (rows + 1) * (cols + 1) corners,
                // outer border included. The points sit on the un-inset grid.
                var point = new BritezaPoint(cellWidth * col, cellHeight * (row + rows * screenIdx));

                var linesAtPoint = linesToRender.Where(line => line.ContainsPoint(point)).ToList();

                // Each pair appears in both orders. Only distinct lines of the same color are
                // joined, so different groups are never linked.
                var pairs = from line1 in linesAtPoint
                    from line2 in linesAtPoint
                    where !line1.Equals(line2) && line1.Color.Equals(line2.Color)
                    select new Tuple<ScanGroupOutlineLine, ScanGroupOutlineLine>(line1, line2);

                var connectedPairs = new List<Tuple<ScanGroupOutlineLine, ScanGroupOutlineLine>>();
                // The reverse-order check makes each unordered pair connect once per point. The
                // list restarts at every point.
                foreach (var (line1, line2) in pairs)
                {
                    //Check reverse pair exists
                    if (connectedPairs.Any(t => t.Item1.Equals(line2) && t.Item2.Equals(line1))) continue;

                    // draw lines from line1 to line2
                    ConnectLines(line1, line2, point);
                    connectedPairs.Add(new Tuple<ScanGroupOutlineLine, ScanGroupOutlineLine>(line1, line2));
                }
            }

            // The width of 5 matches the comment on the 2.5 inset above. Change the two values
            // together.
            renderLinesAction(linesToRenderList, 5);
        }

        /// <summary>
        /// Adds the four edges of one cell rectangle, each with render order screenIdx + 1, and
        /// increments each edge's count.
        /// </summary>
        private static void CalculateOutlines(IDictionary<ScanGroupOutlineLine, int> linesToDraw, BritezaRect bounds, int screenIdx, BritezaColor color)
        {
            var lines = new[]
            {
                new ScanGroupOutlineLine( bounds.Left, bounds.Top, (bounds.Left + bounds.Width), bounds.Top, color,screenIdx + 1), // horizontal at top
                new ScanGroupOutlineLine( bounds.Left, (bounds.Top + bounds.Height), (bounds.Left + bounds.Width), (bounds.Top + bounds.Height), color,screenIdx + 1), // horizontal at bottom
                new ScanGroupOutlineLine( bounds.Left, bounds.Top, bounds.Left, (bounds.Top + bounds.Height), color,screenIdx + 1), // vertical at left
                new ScanGroupOutlineLine( (bounds.Left + bounds.Width), bounds.Top, (bounds.Left + bounds.Width), (bounds.Top + bounds.Height), color,screenIdx + 1) // vertical at right
            };

            foreach (var line in lines)
            {
                if (linesToDraw.TryGetValue(line, out var count))
                {
                    linesToDraw[line] = ++count;
                }
                else
                {
                    linesToDraw[line] = 1;
                }
            }
        }
    }
}
