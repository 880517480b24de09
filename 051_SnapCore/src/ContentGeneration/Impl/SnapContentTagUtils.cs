using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    ///     Helper methods for some common operations on SnapContentTag strings.
    /// </summary>
    public static class SnapContentTagUtils
    {
        public static readonly Tuple<string, string> ContentAttributeParamDelimiters =
            new Tuple<string, string>("(", ")");

        /// <summary>
        /// Tags are joined by ".", and each tag's attributes follow it after ",". So "a,x.b,y"
        /// holds the tags "a,x" and "b,y".
        /// </summary>
        public const string ContentTagSeparator = ".";
        public const string ContentAttributeSeparator = ",";

        /// <summary>
        ///     Returns the sequence of <see cref="Button" />s which have tags equal to the given <see cref="tag" />.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static IEnumerable<Button> FilterButtonsBySerializedTag(IContentTag tag,
            IEnumerable<Button> buttons)
        {
            // Select and Where are deferred, so this catch only sees errors raised while building
            // the query, such as a null buttons. DeserializeContentTag runs later, when the caller
            // enumerates the result.
            try
            {
                // A null tag matches buttons whose tag deserializes to null or has a null
                // SerializedTag, since both sides then compare as null.
                return buttons
                    .Select(btn => new {btn, btnTag = new SnapContentTagHelper().DeserializeContentTag(btn?.ContentTag)})
                    .Where(a => a.btnTag?.SerializedTag == tag?.SerializedTag).Select(a => a.btn);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Button>();
            }
        }

        /// <summary>
        ///     Returns the sequence of <see cref="Button" />s which have tags of equal type to the given
        ///     <see cref="btnInTag" />.
        /// </summary>
        /// <param name="btnInTag"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static IEnumerable<Button> FilterButtonsByTagType(IContentTag btnInTag, IEnumerable<Button> buttons)
        {
            // As above, the catch covers building the deferred query only, not deserialization
            // during enumeration. A null btnInTag matches buttons whose tag or TagType is null.
            try
            {
                return buttons
                    .Select(btnIn => new {btnIn, btnTag = new SnapContentTagHelper().DeserializeContentTag(btnIn?.ContentTag)})
                    .Where(a => a.btnTag?.TagType == btnInTag?.TagType)
                    .Select(a => a.btnIn);
            }
            catch (Exception)
            {
                return Enumerable.Empty<Button>();
            }
        }

        /// <summary>
        ///     Returns the sequence of <see cref="GridPosition" />s in the given <see cref="PageLayout" /> at which the given
        ///     <see cref="Button" />s are placed.
        ///     The sequence of <see cref="GridPosition" />s in the returned enumeration is equal in length the number of
        ///     <see cref="Button" />s in the given <see cref="Button" /> enumeration.
        /// </summary>
        /// <param name="buttons"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> GetButtonPositionsInLayout(IEnumerable<Button> buttons,
            PageLayout layout)
        {
            foreach (Button button in buttons)
            {
                ElementPlacement foundElement = null;
                // The exception is thrown and caught in the same try, so a button with no
                // placement, or a null button, is skipped and the result can hold fewer positions
                // than buttons. Any other error here, such as a null layout, likewise skips the
                // button.
                try
                {
                    foundElement = layout.ElementPlacements.FirstOrDefault(placement =>
                        placement.Element is ElementReference element && element.Element == button);
                    if (foundElement == null && button != null)
                    {
                        throw new MissingMemberException(string.Format(
                            "SnapContentTagUtils.GetButtonPositionsInLayout: layout does not have an ElementPlacement for ButtonId={0}",
                            button.Id));
                    }
                }
                catch (Exception)
                {
                }

                if (foundElement != null)
                {
                    yield return new GridPosition(foundElement.GridPosition.Column, foundElement.GridPosition.Row);
                }
            }
        }

        /// <summary>
        ///     Returns the sequence of visible <see cref="Button" />s which a contained in the given
        ///     <see cref="PageLayout" />.
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<Button> GetVisibleButtonsInLayout(PageLayout layout)
        {
            return layout.ElementPlacements.Where(placement =>
                    placement.Visible && placement.Element is ElementReference element &&
                    element.ElementType == ElementType.Button)
                .Select(placement => (Button) ((ElementReference) placement.Element).Element);
        }

        /// <summary>
        ///     Returns the sequence of buttons on the last screen of the layout from the given button position
        ///     sequence.
        /// </summary>
        /// <param name="buttonPositions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> FilterPositionsByFinalScreen(IEnumerable<GridPosition> buttonPositions,
            PageLayout layout)
        {
            // Materialized once so the emptiness test and the filter do not enumerate the caller's
            // sequence twice.
            IList<GridPosition> buttonPosList = buttonPositions as IList<GridPosition> ?? buttonPositions.ToList();

            // This is an iterator, so nothing runs until the result is enumerated; an empty input
            // then yields nothing without reading the layout.
            if (!buttonPosList.Any())
            {
            }
            else
            {
                // The final screen comes from the farthest-down visible button in the layout, not
                // from the given positions. A Rows of 0 makes MaxScreenIndex divide by zero.
                int finalScreenIndex = MaxScreenIndex(layout);
                int firstRowIndexOnFinalScreen = FirstRowIndexOnNthScreen(layout, finalScreenIndex);
                // Keeps rows in [final * Rows, (final + 1) * Rows). With 4 rows and the lowest
                // visible button in row 9, the final screen is 2 and rows 8 to 11 pass.
                int firstRowIndexBeyondFinalScreen = FirstRowIndexOnNthScreen(layout, finalScreenIndex + 1);
                foreach (GridPosition position in buttonPosList.Where(position =>
                    position.Row >= firstRowIndexOnFinalScreen && position.Row < firstRowIndexBeyondFinalScreen))
                {
                    yield return new GridPosition(position.Column, position.Row);
                }
            }
        }

        /// <summary>
        ///     Returns the sequence of buttons on the last row of the layout from the given button position
        ///     sequence.
        /// </summary>
        /// <param name="buttonPositions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> FilterPositionsByFinalRow(IEnumerable<GridPosition> buttonPositions,
            PageLayout layout)
        {
            IList<GridPosition> buttonPosList = buttonPositions as IList<GridPosition> ?? buttonPositions.ToList();

            if (!buttonPosList.Any())
            {
            }
            else
            {
                IEnumerable<Button> visibleButtons = GetVisibleButtonsInLayout(layout);
                // The final row is the lowest row among all visible buttons in the layout. With no
                // visible buttons it is 0, so only row-0 positions pass.
                int finalRowIndex = FarthestDownButtonRow(layout, GetButtonPositionsInLayout(visibleButtons, layout));
                foreach (GridPosition position in buttonPosList.Where(position => position.Row == finalRowIndex))
                {
                    yield return new GridPosition(position.Column, position.Row);
                }
            }
        }

        /// <summary>
        ///     Returns the sequence of buttons in the last column of the layout from the given button position
        ///     sequence.
        /// </summary>
        /// <param name="buttonPositions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> FilterPositionsByFinalCol(IEnumerable<GridPosition> buttonPositions,
            PageLayout layout)
        {
            IList<GridPosition> buttonPosList = buttonPositions as IList<GridPosition> ?? buttonPositions.ToList();

            if (!buttonPosList.Any())
            {
            }
            else
            {
                IEnumerable<Button> visibleButtons = GetVisibleButtonsInLayout(layout);
                // The final column is the rightmost among all visible buttons in the layout; with
                // none it is 0.
                int finalColIndex = FarthestRightButtonCol(layout, GetButtonPositionsInLayout(visibleButtons, layout));
                foreach (GridPosition position in buttonPosList.Where(position => position.Column == finalColIndex))
                {
                    yield return new GridPosition(position.Column, position.Row);
                }
            }
        }

        /// <summary>
        ///     Returns the buttons positions directly below (same column, one screen lower) the given buttons
        ///     positions.
        /// </summary>
        /// <param name="positions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> SamePositionsOnNextScreen(IEnumerable<GridPosition> positions,
            PageLayout layout)
        {
            // Moves each position down by one screen's row count: with 4 rows, (2,1) becomes
            // (2,5).
            return positions.Select(position =>
                new GridPosition(position.Column, position.Row + layout.PageLayoutSetting.GridDimension.Rows));
        }

        /// <summary>
        ///     Returns the buttons positions directly below (same column, one row lower) the given buttons
        ///     positions.
        /// </summary>
        /// <param name="positions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> SamePositionsInNextRow(IEnumerable<GridPosition> positions,
            PageLayout layout)
        {
            return positions.Select(position => new GridPosition(position.Column, position.Row + 1));
        }

        /// <summary>
        ///     Returns the buttons positions directly right (same row, one column right) the given buttons positions.
        /// </summary>
        /// <param name="positions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static IEnumerable<GridPosition> SamePositionsInNextCol(IEnumerable<GridPosition> positions,
            PageLayout layout)
        {
            return positions.Select(position => new GridPosition(position.Column + 1, position.Row));
        }

        /// <summary>
        ///     Returns the column value of the (visible) button positioned farthest right in the given layout.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="buttonPositions"></param>
        /// <returns></returns>
        public static int FarthestRightButtonCol(PageLayout layout, IEnumerable<GridPosition> buttonPositions)
        {
            // Seeded with 0, so an empty sequence returns 0 and negative columns never win.
            return buttonPositions.Aggregate(0, (current, btnInPosition) =>
                btnInPosition.Column > current ? btnInPosition.Column : current);
        }

        /// <summary>
        ///     Returns the grid position of the next empty position beyond the last used element placement
        ///     position in the given layout.
        /// </summary>
        /// <param name="buttonPositions"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static GridPosition FirstEmptyPositionAfterLastElementPlacement(
            IEnumerable<GridPosition> buttonPositions,
            PageLayout layout)
        {
            if (buttonPositions == null || !buttonPositions.Any())
            {
                return new GridPosition(0, 0);
            }

            int layoutCols = layout.PageLayoutSetting.GridDimension.Columns;
            // Ranks positions in reading order as Row * Columns + Column. With 5 columns, (3,1)
            // scores 8 and (0,2) scores 10, so (0,2) wins; on equal scores the earlier position is
            // kept.
            GridPosition largestPos = buttonPositions.Aggregate((current, position) =>
                position.Row * layoutCols + position.Column >
                current.Row * layoutCols + current.Column
                    ? position
                    : current);

            // The scan starts at the farthest position itself and walks forward while a placement
            // occupies the slot, wrapping to column 0 of the next row. If the farthest position
            // has no placement, it is returned unchanged. With 3 columns and placements at (1,0)
            // and (2,0), the result is (0,1).
            GridPosition nextPos = largestPos;
            while (layout.ElementPlacements.Get(nextPos) != null)
            {
                if (nextPos.Column >= layoutCols - 1)
                {
                    nextPos = new GridPosition(0, nextPos.Row + 1);
                }
                else
                {
                    nextPos = new GridPosition(nextPos.Column + 1, nextPos.Row);
                }
            }

            return nextPos;
        }

        /// <summary>
        ///     Serialize a string collection into a tag string.
        /// </summary>
        /// <param name="tagList"></param>
        /// <returns></returns>
        public static string SerializeTagStringCollection(List<string> tagList)
        {
            // A null or empty list, or a null first entry, gives the empty string; ["a", "b"]
            // gives "a.b".
            string serializedTags = tagList?.FirstOrDefault();
            if (serializedTags == null)
            {
                return string.Empty;
            }

            foreach (string tag in tagList.Skip(1))
            {
                serializedTags += ContentTagSeparator + tag;
            }

            return serializedTags;
        }

        /// <summary>
        ///     Deserialize a tag string into a string collection.
        /// </summary>
        /// <param name="serializedTags"></param>
        /// <returns></returns>
        public static List<string> DeserializeTagCollection(string serializedTags)
        {
            // Empty segments are dropped, so "a..b" and ".a.b." both give ["a", "b"]. Null gives
            // an empty list.
            return serializedTags?.Split(ContentTagSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                       ?.ToList() ?? new List<string>();
        }

        /// <summary>
        ///     Pop the last tag or its last configuration field in the serialized string
        /// </summary>
        /// <param name="serializedTags"></param>
        /// <returns></returns>
        public static string PopLastTagField(string serializedTags)
        {
            // Cuts at whichever separator comes last, dropping either the last attribute or the
            // last tag. "a.b,c" gives "a.b", "a.b" gives "a", and "a" gives the empty string. A
            // null input throws.
            int lastFieldSeparatorIndex = serializedTags.LastIndexOf(ContentAttributeSeparator, StringComparison.Ordinal);
            int lastTagSeparatorIndex = serializedTags.LastIndexOf(ContentTagSeparator, StringComparison.Ordinal);
            if (lastFieldSeparatorIndex == -1 && lastTagSeparatorIndex == -1)
            {
                return string.Empty;
            }

            int seperatorIndex = Math.Max(lastFieldSeparatorIndex, lastTagSeparatorIndex);
            return serializedTags.Substring(0, seperatorIndex);
        }

        public static string PopLastTag(string serializedTags)
        {
            // Cuts at the last ".", so the last tag goes with all its attributes: "a,x.b,y" gives
            // "a,x". A single tag gives the empty string.
            int lastTagSeparatorIndex = serializedTags.LastIndexOf(ContentTagSeparator, StringComparison.Ordinal);
            if (lastTagSeparatorIndex == -1)
            {
                return string.Empty;
            }

            int seperatorIndex = lastTagSeparatorIndex;
            return serializedTags.Substring(0, seperatorIndex);
        }

        public static string PopFirstTag(string serializedTags)
        {
            // Drops the first tag and its ".": "a.b.c" gives "b.c", and a single tag gives the
            // empty string.
            int firstTagSeparatorIndex = serializedTags.IndexOf(ContentTagSeparator, StringComparison.Ordinal);
            if (firstTagSeparatorIndex == -1)
            {
                return string.Empty;
            }

            int seperatorIndex = firstTagSeparatorIndex;
            return serializedTags.Substring(seperatorIndex + 1, serializedTags.Length - seperatorIndex - 1);
        }

        public static string PopLastAttribute(string serializedTags)
        {
            int lastFieldSeparatorIndex =
                serializedTags.LastIndexOf(ContentAttributeSeparator, StringComparison.Ordinal);
            // Unlike the other Pop methods, a string with no "," comes back unchanged. "a.b,c,d"
            // gives "a.b,c", and "a.b" gives "a.b".
            return lastFieldSeparatorIndex != -1 ? serializedTags.Substring(0, lastFieldSeparatorIndex) : serializedTags;
        }

        /// <summary>
        ///     Pop all of the attributes from the last tag in the serialized string
        /// </summary>
        /// <param name="serializedTags"></param>
        /// <returns></returns>
        public static string PopLastTagAttributes(string serializedTags)
        {
            if (string.IsNullOrEmpty(serializedTags))
            {
                return string.Empty;
            }

            // Only the last tag loses its attributes: "a,x.b,y,z" gives "a,x.b". Rebuilding the
            // string drops empty segments, so "a..b,y" gives "a.b". A string made only of "."
            // leaves an empty list, which makes Last throw.
            List<string> tagList = DeserializeTagCollection(serializedTags);
            string currTag = tagList.Last();
            while (currTag.Contains(ContentAttributeSeparator))
            {
                currTag = SnapContentTagUtils.PopLastAttribute(currTag);
            }

            tagList[tagList.Count - 1] = currTag;

            return SnapContentTagUtils.SerializeTagStringCollection(tagList);
        }

        /// <summary>
        ///     Returns the screen index corresponding to the given <see cref="position" /> in the given
        ///     <see cref="layout" />
        /// </summary>
        /// <param name="position"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static int ScreenIndexForPosition(GridPosition position, PageLayout layout)
        {
            int row = position.Row;
            int rowsInGrid = layout.PageLayoutSetting.GridDimension.Rows;
            // Integer division: with 4 rows per screen, row 9 is on screen 2. A Rows of 0 maps
            // every row to screen 0.
            return rowsInGrid == 0 ? 0 : row / rowsInGrid;
        }

        /// <summary>
        ///     Returns true if the given <see cref="position" /> matches the position for the UpNavigation button in
        ///     the given <see cref="layout" />.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static bool IsUpNavButtonPosition(GridPosition position, PageLayout layout)
        {
            if (!layout.PageLayoutSetting.UseButtonNavigation)
            {
                return false;
            }

            int screenIndex = ScreenIndexForPosition(position, layout);
            // The first screen never has an up button, whatever UpButtonPosition returns for it.
            return position.Equals(layout.UpButtonPosition(screenIndex)) && screenIndex != 0;
        }

        /// <summary>
        ///     Returns true if the given <see cref="position" /> matches the position for the DownNavigation button in
        ///     the given <see cref="layout" />.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static bool IsDownNavButtonPosition(GridPosition position, PageLayout layout)
        {
            if (!layout.PageLayoutSetting.UseButtonNavigation)
            {
                return false;
            }

            int screenIndex = ScreenIndexForPosition(position, layout);
            return position.Equals(layout.DownButtonPosition(screenIndex));
        }

        /// <summary>
        ///     Returns true if the given <see cref="GridPosition" /> matches a SnapTagEmpty button position in the given
        ///     <see cref="PageLayout" />.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static bool IsForceEmptyPosition(GridPosition position, PageLayout layout)
        {
            ElementPlacement elementPlacement = layout.ElementPlacements.Get(position);
            Button button = (elementPlacement?.Element as ElementReference)?.GetAs<Button>();
            if (elementPlacement == null || button == null)
            {
                return false;
            }

            IContentTag tag = new SnapContentTagHelper().DeserializeContentTag(button.ContentTag);
            // Only a visible placement of a button whose tag is SnapTagEmpty counts; a hidden one
            // leaves the slot free.
            return elementPlacement.Visible && tag is SnapTagEmpty;
        }

        /// <summary>
        ///     Returns true if the given <see cref="GridPosition" /> is a taken position in the given
        ///     <see cref="PageLayout" />.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="layoutOut"></param>
        /// <param name="layoutTemplate"></param>
        /// <returns></returns>
        public static bool IsPositionTaken(GridPosition position, PageLayout layoutOut, PageLayout layoutTemplate)
        {
            // Forced-empty slots are read from the template, while navigation and occupied slots
            // are read from the layout being filled.
            if (IsForceEmptyPosition(position, layoutTemplate))
            {
                return true;
            }

            if (IsUpNavButtonPosition(position, layoutOut))
            {
                return true;
            }

            return layoutOut.ElementPlacements.Get(position) != null;
        }

        /// <summary>
        ///     Returns the next <see cref="GridPosition" /> in the given <see cref="PageLayout" />.
        ///     This should be used to search for/validate empty positions in a given page.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static GridPosition NextPositionInLayout(GridPosition position, PageLayout layout)
        {
            // Wraps to column 0 of the next row with no bound on rows, so the walk crosses from
            // one screen into the next. With 4 columns, (3,2) becomes (0,3).
            int column = position.Column + 1;
            int row = position.Row;
            if (column >= layout.PageLayoutSetting.GridDimension.Columns)
            {
                return new GridPosition(0, row += 1);
            }

            return new GridPosition(column, row);
        }

        #region Helper

        /// <summary>
        ///     Returns the row value of the (visible) button positioned farthest down in the given layout.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="buttonPositions"></param>
        /// <returns></returns>
        private static int FarthestDownButtonRow(PageLayout layout, IEnumerable<GridPosition> buttonPositions)
        {
            return buttonPositions.Aggregate(0, (current, btnInPosition) =>
                btnInPosition.Row > current ? btnInPosition.Row : current);
        }

        /// <summary>
        ///     Given a page index, returns the index of the first row that should be on that page
        ///     based on the layout's GridDimension.
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        private static int FirstRowIndexOnNthScreen(PageLayout layout, int pageIndex)
        {
            return pageIndex * layout.PageLayoutSetting.GridDimension.Rows;
        }

        /// <summary>
        ///     Returns the index of the final screen for the given <see cref="PageLayout" />
        /// </summary>
        /// <param name="layoutIn"></param>
        /// <returns></returns>
        private static int MaxScreenIndex(PageLayout layoutIn)
        {
            IEnumerable<Button> visibleButtons = GetVisibleButtonsInLayout(layoutIn);
            int farthestButtonRow = FarthestDownButtonRow(layoutIn, GetButtonPositionsInLayout(visibleButtons, layoutIn));

            return farthestButtonRow / layoutIn.PageLayoutSetting.GridDimension.Rows;
        }

        #endregion Helper
    }
}
