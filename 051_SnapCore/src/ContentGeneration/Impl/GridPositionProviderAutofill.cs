/*
 * Works out the output grid cells that a button should occupy when content is laid out from an
 * input page layout onto an output page layout, driven by the button tag's attributes and the page
 * tag's replicate attributes. GetPositions finds the input-layout positions of visible buttons
 * that match the button tag and expands each one through ExpandPosition into a column, a row, the
 * rest of a screen, or a single cell. It then keeps extending the final screen, row or column onto
 * the following space when the page tag asks for it. All results are produced lazily, and in the
 * replicate modes the sequence has no end of its own, so callers decide how many positions to
 * take.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;

namespace Snap.Core.ContentGeneration.Impl
{
	/// <summary>
	/// This is the GridPositionProvider Helper class that figures out what we have to do from a combination of the page in, button in, and page out tags.
	/// </summary>
	
	public class GridPositionProviderAutofill : IGridPositionProvider<GridPosition>
    {
	    GridPosition InitialPosition { get; }
        IContentTag PageInTag { get; }
        IContentTag ButtonInTag { get; }
        PageLayout PageLayoutIn { get; }
        PageLayout PageLayoutOut { get; }

	    /// <summary>
	    /// A null page tag becomes an empty SnapTagRoot, so attribute lookups always have a tag to
	    /// read. The button tag must be non-null because its SerializedTag is read, and it is
	    /// stored rebuilt from that serialized form rather than as passed.
	    /// </summary>
	    public GridPositionProviderAutofill(GridPosition initialPosition, IContentTag pageInTag, IContentTag buttonInTag,PageLayout pageLayoutIn,PageLayout pageLayoutOut)
        {
            var snapContentTagHelper = new SnapContentTagHelper();
            InitialPosition = initialPosition;
            PageInTag = pageInTag ?? new SnapTagRoot();
            ButtonInTag = snapContentTagHelper.DeserializeContentTag(buttonInTag.SerializedTag);
            PageLayoutIn = pageLayoutIn;
            PageLayoutOut = pageLayoutOut;
        }

		/// <summary>
		/// Each enumeration restarts GetPositions from scratch, so it re-reads both layouts at that
		/// moment.
		/// </summary>
		public IEnumerator<GridPosition> GetEnumerator()
		{
			return GetPositions().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

	    public IEnumerable<GridPosition> GetPositions()
	    {
	        var pageInAttributes = SnapTagBase.GetContentAttributeEnums(PageInTag?.TagAttributes, typeof(PageAttribute)).ToList();
	        var btnInAttributes = SnapTagBase.GetContentAttributeEnums(ButtonInTag?.TagAttributes, typeof(BtnAttribute)).ToList();
	        var btnsSameTag = SnapContentTagUtils.GetVisibleButtonsInLayout(PageLayoutIn);
	        // The seed positions are the input-layout cells of visible buttons whose serialized
	        // tag matches the button tag; everything below is derived from them.
	        var btnsPositionsSameTag = SnapContentTagUtils.GetButtonPositionsInLayout(SnapContentTagUtils.FilterButtonsBySerializedTag(ButtonInTag, btnsSameTag).ToList(), PageLayoutIn).ToList();
	        // Only the first pass below can start at the first empty cell; the replicate passes
	        // call ExpandPosition with its default of false.
	        var bStartAtFirstEmpty = btnInAttributes.Contains(BtnAttribute.AutofillPage);
	        foreach (var position in btnsPositionsSameTag)
	        {
	            foreach (var p in ExpandPosition(position, ButtonInTag, pageInAttributes, PageLayoutOut, PageLayoutIn, bStartAtFirstEmpty))
	            {
	                yield return p;
	            }
	        }

	        // Only one replicate mode is used, checked in the order final page, final row, final
	        // column; with none of them the sequence ends after the seed expansion.
	        if (pageInAttributes.Contains(PageAttribute.ReplicateFinalPage))
	        {
	            //replicate final tiles on next page 
	            var tilesOnBottomRow = SnapContentTagUtils.FilterPositionsByFinalScreen(btnsPositionsSameTag, PageLayoutIn);
	            if (!tilesOnBottomRow.Any())
	            {
	                yield break;
	            }
	            var positionsOnScreenNPlusOne = new List<GridPosition>(tilesOnBottomRow);
	            // There is no exit from this loop: each turn shifts the previous turn's positions
	            // one screen further on in the output layout, so enumeration continues until the
	            // caller stops.
	            while (true)
	            {
	                positionsOnScreenNPlusOne = SnapContentTagUtils.SamePositionsOnNextScreen(positionsOnScreenNPlusOne, PageLayoutOut).ToList();
	                foreach (var position in positionsOnScreenNPlusOne)
	                {
	                    foreach (var p in ExpandPosition(position, ButtonInTag, pageInAttributes, PageLayoutOut, PageLayoutIn))
	                    {
	                        yield return p;
	                    }
	                }
	            }
	        }
	        else if (pageInAttributes.Contains(PageAttribute.ReplicateFinalRow))
	        {
	            var positionsOnScreenNPlusOne = SnapContentTagUtils.FilterPositionsByFinalRow(btnsPositionsSameTag, PageLayoutIn).ToList();
	            if (!positionsOnScreenNPlusOne.Any())
	            {
	                yield break;
	            }
	            while (true)
	            {
	                // Rows are advanced using the input layout, and because the page attributes
	                // contain ReplicateFinalRow, ExpandPosition fills each shifted position down
	                // its column to the end of its screen.
	                positionsOnScreenNPlusOne = SnapContentTagUtils.SamePositionsInNextRow(positionsOnScreenNPlusOne, PageLayoutIn).ToList();
	                foreach (var position in positionsOnScreenNPlusOne)
	                {
	                    foreach (var p in ExpandPosition(position, ButtonInTag, pageInAttributes, PageLayoutOut, PageLayoutIn))
	                    {
	                        yield return p;
	                    }
	                }
	            }
	        }
	        else if (pageInAttributes.Contains(PageAttribute.ReplicateFinalCol))
	        {
	            var positionsOnScreenNPlusOne = SnapContentTagUtils.FilterPositionsByFinalCol(btnsPositionsSameTag, PageLayoutIn).ToList();
	            if (!positionsOnScreenNPlusOne.Any())
	            {
	                yield break;
	            }
	            while (true)
	            {
	                var startingPositions = new List<GridPosition>(positionsOnScreenNPlusOne);
	                // For example, if the rightmost starting position is in column 1 of a 4-column
	                // output layout, the inner loop shifts the positions right three times
	                // (nextColIdx 1, 2, 3) before moving the original starting set to the next
	                // screen.
	                int nextColIdx = SnapContentTagUtils.FarthestRightButtonCol(PageLayoutOut, positionsOnScreenNPlusOne);
	                while (nextColIdx < PageLayoutOut.PageLayoutSetting.GridDimension.Columns)
	                {
	                    positionsOnScreenNPlusOne = SnapContentTagUtils.SamePositionsInNextCol(positionsOnScreenNPlusOne, PageLayoutIn).ToList();
	                    foreach (var position in positionsOnScreenNPlusOne)
	                    {
	                        foreach (var p in ExpandPosition(position, ButtonInTag, pageInAttributes, PageLayoutOut, PageLayoutIn))
	                        {
	                            yield return p;
	                        }
	                    }
	                    nextColIdx++;
	                }
	                //goto next page
	                positionsOnScreenNPlusOne = SnapContentTagUtils.SamePositionsOnNextScreen(startingPositions, PageLayoutOut).ToList();
	            }
	        }
	    }

	    /// <summary>
	    /// Turns one seed position into output positions. The button attributes are read from
	    /// btnInTag, and the page's ReplicateFinalRow and ReplicateFinalCol act like AutofillCol
	    /// and AutofillRow. Branches are tried in the order shown, so AutofillCol wins over
	    /// AutofillRow, and both win over AutofillPage.
	    /// </summary>
	    static IEnumerable<GridPosition> ExpandPosition(GridPosition initialPosition, IContentTag btnInTag, List<Enum> pageAttributes,  PageLayout layoutOut, PageLayout layoutTemplate, bool bStartAtFirstEmpty = false)
	    {
	        var btnAttributes = SnapTagBase.GetContentAttributeEnums(btnInTag.TagAttributes, typeof(BtnAttribute)).ToList();
	        // With no button attributes and no row or column replication, the seed is copied
	        // unchanged, and here the up-navigation cell is not skipped.
	        if (!btnAttributes.Any() && !pageAttributes.Contains(PageAttribute.ReplicateFinalRow) && !pageAttributes.Contains(PageAttribute.ReplicateFinalCol))
	        {
	            yield return new GridPosition(initialPosition.Column, initialPosition.Row); //same button in output
	            yield break;
	        }
	        if (btnAttributes.Contains(BtnAttribute.AutofillCol) || pageAttributes.Contains(PageAttribute.ReplicateFinalRow))
	        {
	            // A seed column past the output layout's width yields nothing rather than failing.
	            if (initialPosition.Column > layoutOut.PageLayoutSetting.GridDimension.Columns - 1)
	            {
	                yield break;
	            }
	            // Goes from the seed row to the last row of the same screen. For example, with 4
	            // rows per screen, seed row 5 runs rows 5 to 7.
	            for (var row = initialPosition.Row; row <= MaxRowIndexOnScreen(initialPosition, layoutOut); row++)
	            {
	                var position = new GridPosition(initialPosition.Column, row);
	                if (!SnapContentTagUtils.IsUpNavButtonPosition(position, layoutOut))
	                {
	                    yield return position;
	                }
	            }
	        }
	        else if (btnAttributes.Contains(BtnAttribute.AutofillRow) || pageAttributes.Contains(PageAttribute.ReplicateFinalCol))
	        {
	            if (initialPosition.Column > layoutOut.PageLayoutSetting.GridDimension.Columns - 1)
	            {
	                yield break;
	            }
	            for (var col = initialPosition.Column; col < layoutOut.PageLayoutSetting.GridDimension.Columns; col++)
	            {
	                var position = new GridPosition(col, initialPosition.Row);
	                if (!SnapContentTagUtils.IsUpNavButtonPosition(position, layoutOut))
	                {
	                    yield return position;
	                }
	            }
	        }
	        else if (btnAttributes.Contains(BtnAttribute.AutofillPage))
	        {
	            // In page-fill mode an out-of-range column is an error, unlike the column and row
	            // modes above.
	            if (initialPosition.Column > layoutOut.PageLayoutSetting.GridDimension.Columns - 1)
	            {
	                throw new IndexOutOfRangeException($"GridPositionProviderAutofill.ScreenPositions: initial position is out of range for this layout; Column={initialPosition.Column}");
	            }

	            if (!bStartAtFirstEmpty)
	            {
	                foreach (var p in ExpandAutofillPosition(initialPosition, layoutOut).Where(position => !SnapContentTagUtils.IsPositionTaken(position, layoutOut, layoutTemplate)))
	                {
	                    yield return p;
	                }
	            }
	            else
	            {
	                // The start is the first empty cell after the last output button of the same
	                // tag type. It then steps forward with NextPositionInLayout until
	                // IsPositionTaken reports a free cell for the output layout against the
	                // template.
	                var btnsSameTag = SnapContentTagUtils.GetVisibleButtonsInLayout(layoutOut);
	                var btnPositionsSameTag = SnapContentTagUtils.GetButtonPositionsInLayout(SnapContentTagUtils.FilterButtonsByTagType(btnInTag, btnsSameTag).ToList(), layoutOut).ToList();
	                var firstEmptyAfterLastElementPlacement = SnapContentTagUtils.FirstEmptyPositionAfterLastElementPlacement(btnPositionsSameTag, layoutOut);
	                while (SnapContentTagUtils.IsPositionTaken(firstEmptyAfterLastElementPlacement, layoutOut, layoutTemplate))
	                {
	                    firstEmptyAfterLastElementPlacement = SnapContentTagUtils.NextPositionInLayout(firstEmptyAfterLastElementPlacement, layoutOut);
	                }
	                foreach (var p in ExpandAutofillPosition(firstEmptyAfterLastElementPlacement, layoutOut).Where(gridPosition => !SnapContentTagUtils.IsPositionTaken(gridPosition, layoutOut, layoutTemplate)))
	                {
	                    yield return p;
	                }
	                // If that start lies on a different screen index than the seed has in the
	                // template, the same start is expanded again with start-at-first-empty set,
	                // and its positions follow the ones above.
	                if (SnapContentTagUtils.ScreenIndexForPosition(firstEmptyAfterLastElementPlacement, layoutOut) != SnapContentTagUtils.ScreenIndexForPosition(initialPosition, layoutTemplate))
	                {
	                    foreach (var position in ExpandPosition(firstEmptyAfterLastElementPlacement, btnInTag, pageAttributes, layoutOut, layoutTemplate, true))
	                    {
	                        yield return position;
	                    }
	                }
	            }
	        }
	        else 
	        {
	            // Place the button in an output position which is a clone of the button's input position on the input layout
	            var newPosition = new GridPosition(initialPosition.Column, initialPosition.Row);
	            // Covers tags whose attributes match none of the branches above: the seed cell is
	            // kept unless it is the output layout's up-navigation position.
	            if (!SnapContentTagUtils.IsUpNavButtonPosition(newPosition, layoutOut))
	            {
	                yield return newPosition;   
	            }
	        }
	    }

	    /// <summary>
	    /// Yields every cell from the start to the end of its screen, row by row. For example, with
	    /// 3 columns, 2 rows and start (2,0), it yields (2,0), (0,1), (1,1), (2,1).
	    /// </summary>
	    private static IEnumerable<GridPosition> ExpandAutofillPosition(GridPosition initialPosition, PageLayout layoutOut)
	    {
		    for (var row = initialPosition.Row; row <= MaxRowIndexOnScreen(initialPosition, layoutOut); row++)
		    {
			    for (var col = initialPosition.Column; col < layoutOut.PageLayoutSetting.GridDimension.Columns; col++)
			    {
				    yield return new GridPosition(col, row);
			    }
			    // Only the column is reset; the row bound stays fixed because MaxRowIndexOnScreen
			    // still sees the original row.
			    initialPosition = new GridPosition(0, initialPosition.Row); //rows after the first start at column 0
		    }
	    }

	    /// <summary>
	    /// Returns the last row index of the screen containing the position, with screens stacked
	    /// as blocks of Rows rows. For example, with Rows = 4 and row 5: 4*(1+5/4)-1 = 4*2-1 = 7.
	    /// </summary>
	    private static int MaxRowIndexOnScreen(GridPosition position, PageLayout layout)
	    {
	        var rows = layout.PageLayoutSetting.GridDimension.Rows;
	        var rowIndex = position.Row;
	        return rows*(1 + rowIndex/rows) - 1;
	    }
    }
}
