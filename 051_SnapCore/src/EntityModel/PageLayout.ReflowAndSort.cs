using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout : IPersistable
    {
        /// <summary>
        /// Moves the item so it ends just before the destination column and shifts every placement
        /// between the old and new spots by the item's column span, wrapping across row ends. It
        /// changes nothing itself. On any rejection it marks the destination Invalid and returns
        /// it; otherwise it hands back a factory for the move.
        /// </summary>
        private GridCursorPosition ProposeRepositionOperation_BeforeColumnInsert(GridPosition
                itemPosition,
            GridCursorPosition destination,
            string operationDescriptionKey,
            out Func<IEditOperation> operationFactory)
        {
            // The factory stays null on every Invalid return, so callers must check
            // GridInsertionType before invoking it.
            operationFactory = null;

            var gridCollection = GetGridCollection();
            var columnCount = PageLayoutSetting.GridDimension.Columns;
           
            var item = gridCollection.Get(itemPosition);
            if (item?.Element == null)
            {
                destination.GridInsertionType = GridInsertionType.Invalid;
                return destination;
            }

            // The shifts below move other placements by exactly the item's column span, so the
            // vacated width and the inserted width must match.
            if (!item.GridSpan.Equals(destination.GridSpan))
            {
                destination.GridInsertionType = GridInsertionType.Invalid;
                return destination;
            }

            var fromPositions = new List<GridPosition>();
            var toPositions = new List<GridPosition>();

            // Row-major sequential index. With 4 columns, (row 1, column 2) gives 1 * 4 + 2 = 6.
            // Comparing the two indexes picks the direction: an earlier item pulls the placements
            // in between backwards, and a later item pushes them forwards.
            var itemPositionIndex = itemPosition.Row * columnCount + itemPosition.Column;
            var destPositionIndex = destination.GridPosition.Row * columnCount + destination.GridPosition.Column;

            if (itemPositionIndex < destPositionIndex)
            {
                // On a forward move the item lands immediately left of the destination, so the
                // placement ending at column - 1 is the last one that has to shift back.
                var leftDestPosition = new GridPosition(destination.GridPosition.Column - 1,
                    destination.GridPosition.Row);
                // leftDestPosition is passed by ref, and the span check below reads it as the
                // start column of the occupying placement.
                var leftDestItem = gridCollection.GetOccupyingItem(ref leftDestPosition);
                // An empty cell or a scrolling button directly left of the destination rejects the
                // move rather than shifting into or over it.
                if (leftDestItem == null || leftDestItem.Element is ScrollingButton)
                {
                    destination.GridInsertionType = GridInsertionType.Invalid;
                    return destination;
                }
                // Rejects a left neighbour that reaches into the destination column. For example,
                // a neighbour starting at column 2 with span 2 against destination column 3 gives
                // 2 + 2 = 4 > 3.
                if (leftDestPosition.Column + leftDestItem.GridSpan.ColumnSpan > destination.GridPosition.Column)
                {
                    destination.GridInsertionType = GridInsertionType.Invalid;
                    return destination;
                }
                // Rows listed in downSpannedRows are treated as one column narrower in every wrap
                // calculation below.
                if (!TryGetReflowPlacements(itemPosition, leftDestPosition, out var reflowPlacements, out var downSpannedRows))
                {
                    destination.GridInsertionType = GridInsertionType.Invalid;
                    return destination;
                }

                // The first reflow entry is the moved item itself; only the placements after it
                // shift back.
                foreach (var placement in reflowPlacements.Skip(1))
                {
                    var potentialOldPosition = placement.GridPosition;
                    var newPos = new GridPosition(potentialOldPosition.Column - item.GridSpan.ColumnSpan, potentialOldPosition.Row);
                    // A negative column wraps to the end of the previous row. With 4 columns and
                    // span 1, a placement at (row 2, column 0) goes to (row 1, column 3), or to
                    // column 2 if row 1 is down-spanned.
                    if (newPos.Column < 0)
                    {
                        // A placement that would straddle the left edge cannot wrap whole. For
                        // example, column -1 with span 2 gives -1 + 2 = 1 > 0, which is rejected.
                        if (newPos.Column + placement.GridSpan.ColumnSpan > 0)
                        {
                            destination.GridInsertionType = GridInsertionType.Invalid;
                            return destination;
                        }

                        var previousColCount = downSpannedRows.Contains(newPos.Row - 1) ? columnCount - 1 : columnCount;
                        newPos = new GridPosition(previousColCount + newPos.Column, newPos.Row - 1);
                    }

                    toPositions.Add(newPos);
                    fromPositions.Add(potentialOldPosition);
                }

                // Destination column 3 with span 1 puts the item at column 2.
                var newItemPosition =
                    new GridPosition(destination.GridPosition.Column - item.GridSpan.ColumnSpan,
                        destination.GridPosition.Row);
                
                // A negative column means the item cannot end before the destination on that row.
                if (newItemPosition.Column < 0)
                {
                    destination.GridInsertionType = GridInsertionType.Invalid;
                    return destination;
                }

                toPositions.Add(newItemPosition);
                fromPositions.Add(itemPosition);
            }
            else
            {

                // Account for horizontal need to fit onto the page: item spans beyond a column count should reflow to below
                // Find the row which needs to be flowed out of.
                if (!TryGetReflowPlacements(destination.GridPosition, itemPosition, out var outOfBoundElements, out var downSpannedRows))
                {
                    destination.GridInsertionType = GridInsertionType.Invalid;
                    return destination;
                }

                // On a backward move the last reflow entry is the item itself; every other
                // placement shifts forward by the item's span.
                foreach (var placement in outOfBoundElements.ExceptLast())
                {
                    var potentialNewPosition = placement.GridPosition;
                    var newPos = new GridPosition(potentialNewPosition.Column + item.GridSpan.ColumnSpan, potentialNewPosition.Row);
                    // The wrap width comes from the row the placement starts on. With 4 columns
                    // and span 1, column 3 becomes 4 >= 4, so it moves to column 0 of the next
                    // row.
                    var currentColCount = downSpannedRows.Contains(newPos.Row) ? columnCount - 1 : columnCount;
                    if (newPos.Column >= currentColCount)
                    {
                        newPos = new GridPosition(newPos.Column - currentColCount, potentialNewPosition.Row + 1);
                    }

                    // Rejects a placement that would run past the row width after shifting,
                    // instead of splitting it.
                    if (newPos.Column + placement.GridSpan.ColumnSpan > currentColCount)
                    {
                        destination.GridInsertionType = GridInsertionType.Invalid;
                        return destination;
                    }

                    toPositions.Add(newPos);
                    fromPositions.Add(potentialNewPosition);
                }

                var potentialDestPos = destination.GridPosition;
                // The item must fit whole on the destination row, and down-spanned rows are one
                // column narrower.
                var destColumnCount = downSpannedRows.Contains(potentialDestPos.Row) ? columnCount - 1 : columnCount;
                if (potentialDestPos.Column + item.GridSpan.ColumnSpan > destColumnCount)
                {
                    destination.GridInsertionType = GridInsertionType.Invalid;
                    return destination;
                }

                toPositions.Add(potentialDestPos);
                // The item's source is recorded as the last reflow entry, which is the item's own
                // position.
                fromPositions.Add(outOfBoundElements.Last().GridPosition);
            }

            // fromPositions[i] moves to toPositions[i], so both lists must stay paired index by
            // index.
            Debug.Assert(fromPositions.Count == toPositions.Count);

            // Deferred so that proposing a move never alters the grid. The closure captures both
            // lists, so they must not be modified after this point.
            operationFactory = () => FactoryRepositionOperation(fromPositions, toPositions, operationDescriptionKey);

            return destination;
        }

        /// <summary>
        /// Moves the placement at each fromPositions[i] to toPositions[i] as one edit. The moved
        /// item's own source is the last entry of fromPositions.
        /// </summary>
        private IEditOperation FactoryRepositionOperation(IReadOnlyList<GridPosition> fromPositions, IReadOnlyList<GridPosition> toPositions, string operationDescriptionKey)
        {
            return new ElementPlacementMoveOperation(this, fromPositions, toPositions, fromPositions.Last(), operationDescriptionKey);
        }

        /// <summary>
        /// Collects, in row-major order, the placements that start between firstPosition and
        /// lastPosition (both included). Rows whose last cell is covered by a one-column placement
        /// starting on an earlier row go into downSpannedRows. It fails when such a placement covers
        /// any other cell of the rows walked, when a placement starting before firstPosition reaches
        /// into the walk, when a collected placement spans more than one row, or when a cell of the
        /// walk holds nothing.
        /// </summary>
        private bool TryGetReflowPlacements(GridPosition firstPosition, GridPosition lastPosition,
            out List<ElementPlacement> reflowPlacements, out HashSet<int> downSpannedRows)
        {
            reflowPlacements = new List<ElementPlacement>();
            downSpannedRows = new HashSet<int>();

            var gridCollection = GetGridCollection();
            var columnCount = gridCollection.Columns;
            var firstIndex = firstPosition.Row * columnCount + firstPosition.Column;
            var lastIndex = lastPosition.Row * columnCount + lastPosition.Column;

            for (var index = firstIndex; index <= lastIndex; index++)
            {
                var position = new GridPosition(index % columnCount, index / columnCount);
                var placement = gridCollection.Get(position);
                if (placement != null)
                {
                    if (placement.GridSpan.RowSpan > 1)
                    {
                        return false;
                    }

                    reflowPlacements.Add(placement);
                    continue;
                }

                if (!gridCollection.GetPositionOfOccupyingItem(position, out var occupyingPosition))
                {
                    return false;
                }

                // Cells covered by a placement starting on the same row are part of that
                // placement's span and shift with it, as long as it starts inside the walk.
                if (occupyingPosition.Row == position.Row)
                {
                    if (occupyingPosition.Row * columnCount + occupyingPosition.Column < firstIndex)
                    {
                        return false;
                    }

                    continue;
                }

                if (position.Column != columnCount - 1 || gridCollection.Get(occupyingPosition).GridSpan.ColumnSpan != 1)
                {
                    return false;
                }

                downSpannedRows.Add(position.Row);
            }

            return true;
        }

        /// <summary>
        /// Places elementPlacement and drops every placement lying wholly inside its rectangle.
        /// Those dropped placements are returned so the caller can restore them. It throws if the
        /// rectangle crosses a screen boundary or only partly covers an existing placement.
        /// </summary>
        private void AddElementPlacement(ElementPlacement elementPlacement, out IReadOnlyList<ElementPlacement> previousElementPlacements)
        {
            int screen;
            if (!GetScreen(elementPlacement.GridRect, out screen)) throw
                new ArgumentOutOfRangeException(
                    $"Attempted to add a spanned {nameof(ElementPlacement)} ({elementPlacement.GridRect}) at a position that crosses a screen boundary");

            var collection = GetGridCollection();

            // This is an exclusive bottom edge. Row 3 with row span 2 needs 5 rows to exist.
            var bottomRowNeedOccupying = elementPlacement.GridPosition.Row + elementPlacement.GridSpan.RowSpan;
            while (collection.TotalRows < bottomRowNeedOccupying )
            {
                AddGhostButtonScreen();
            }

            var existingElementPlacementsInArea = collection.IntersectingItemPositions(elementPlacement.GridRect)
                .Select(gp => collection.Get(gp)).ToList();

            // This check runs before any removal, so a throw leaves existing placements untouched.
            // Ghost screens added above stay in place.
            var unalignedReplacementRect =
                existingElementPlacementsInArea.Where(rep => !elementPlacement.GridRect.Contains(rep.GridRect))
                    .FirstOrDefault();

            if (unalignedReplacementRect != null)
            {
                throw new ArgumentOutOfRangeException(
                    $"Attempted to replace {nameof(ElementPlacement)} ({unalignedReplacementRect.GridRect}) with {nameof(ElementPlacement)} ({elementPlacement.GridRect})");
            }

            // Removal comes before the add so the new placement's cells are free when it is
            // inserted.
            collection.Remove(existingElementPlacementsInArea.Select(ep => ep.GridPosition));
            collection.Add(elementPlacement, elementPlacement.GridPosition);

            previousElementPlacements = existingElementPlacementsInArea;
        }

        /// <summary>
        /// Removes the placement at gridPosition. When a factory is given, each cell of the removed
        /// rectangle gets its own factory-made placement. addedElementPlacements is null when no
        /// factory is passed.
        /// </summary>
        private void RemoveElementPlacement(GridPosition gridPosition,
            Func<GridPosition, ElementPlacement> elementPlacementFactory,
            out ElementPlacement removedElementPlacement,
            out IReadOnlyList<ElementPlacement> addedElementPlacements)
        {
            var collection = GetGridCollection();
            while (collection.TotalRows < gridPosition.Row)
            {
                AddGhostButtonScreen();
            }

            removedElementPlacement = collection.Remove(gridPosition);
            if (elementPlacementFactory != null)
            {
                var elementsToAdd = new List<ElementPlacement>();

                // One placement per covered cell, so removing a 2x2 placement adds 4.
                foreach (var addPosition in removedElementPlacement.GridRect)
                {
                    var ghostPlacement = elementPlacementFactory(addPosition);
                    elementsToAdd.Add(ghostPlacement);
                }

                collection.Add(elementsToAdd, elementsToAdd.Select(ep => ep.GridPosition));

                addedElementPlacements = elementsToAdd;
            }
            else
            {
                addedElementPlacements = null;
            }
        }

        /// <summary>This method is strictly intended for use in injecting layout logic into MVP for Builder and as such while I have put some effort in
        /// to ensuring this method can handle being passed in new ElementPlacement collections, it has not been fully vetted. 
        /// 
        /// This method is in no way intended to be (nor should it) for normal prod usage. It exists simply so we can have layout functions that apply 
        ///  per-language without having to best guess what the remote language buttons are when using older pages.
        /// </summary>
        public void __Util_CollapseHolesForLayout(List<ElementPlacement> elementsToReflow, Func<IElement, bool> validationFunc, Action<string> logAction, bool rightToLeft = false)
        {
            var allElementPlacements = ElementPlacements;

            // An empty list returns at once. A null list means the visible placements failing
            // validationFunc are used instead.
            if (elementsToReflow != null && !elementsToReflow.Any())
                return;

            var localElementsToReflow = elementsToReflow;
            // probably never used... if all elements passed in are valid chance is they should have already been collapsed leaving us with
            // nothing to do here.
            var elementIterator = elementsToReflow == null ?
                GetElementPlacementIterator(allElementPlacements, false, rightToLeft,
                    ep => !validationFunc(ep.Element) && ep.Visible) :
                    // when is a good example of this being used where the input list of ElementPlacements comes from a manually
                    // constructed EP collection outside of the one actually being used on this layout... yikes that sounds bad but isn't really, I promise.
                GetElementPlacementIterator(allElementPlacements, false, rightToLeft,
                    localElementsToReflow.Contains);
            elementsToReflow = elementIterator;

            // The remove and add operations below cast to ElementReference, so other element kinds
            // are dropped here.
            elementsToReflow.RemoveAll(ep => ep.Element is ElementReference == false);

            if (elementsToReflow.Count == 0)
            {
                // nothing to do.
                return;
            }

            if (!elementsToReflow.Any())
            {
                // nothing to do
                return;
            }

            var addPlacementIdx = 0;
            var usingNavButtons = PageLayoutSetting.UseButtonNavigation;

            // All removals finish before any re-add, so every freed cell is available when
            // refilling in sequence.
            Page.PerformSaveTransaction(() =>
            {
                // Start replacing elements
                foreach (var removePlacement in elementsToReflow)
                {
                    var removeOperation = FactoryRemoveElementOperation((ElementReference)removePlacement.Element);
                    removeOperation.ExecuteAndInvert();
                    removeOperation.Persist();
                }

                foreach (var placement in elementsToReflow)
                {
                    var sourcePosition = default(GridPosition);
                    var foundFreePosition = false;
                    // addPlacementIdx carries over between elements, so each scan resumes where
                    // the last one stopped. Each element takes the next free sequential cell.
                    if (addPlacementIdx < allElementPlacements.Maximum)
                    {
                        for (; addPlacementIdx < allElementPlacements.Maximum; addPlacementIdx++)
                        {
                            // will always return a position not occupied by an element placement.
                            if (allElementPlacements.PositionGridOccupied(allElementPlacements.SequentialIndexToGridPosition(addPlacementIdx)))
                            {
                                continue;
                            }

                            sourcePosition = allElementPlacements.SequentialIndexToGridPosition(addPlacementIdx);
                            foundFreePosition = true;
                            break;
                        }
                    }

                    if (!foundFreePosition)
                    {
                        // Once no free cell remains below Maximum, positions come from a
                        // generator. The navigation generator is used when button navigation is
                        // on.
                        sourcePosition = usingNavButtons ? allElementPlacements.NavigationGridGenerator() : allElementPlacements.AlignedGridGenerator();
                    }

                    var element = placement.Element;

                    var addOperation = FactoryAddElementOperation((ElementReference) element, sourcePosition);
                    addOperation.ExecuteAndInvert();
                    addOperation.Persist();
                }

                return true;
            });

            // Ghost buttons are collected after compaction so that the second transaction can
            // remove them and put placeholders back.
            var ghostButtonElementPlacements = GetElementPlacementIterator(allElementPlacements, false, rightToLeft,
                ep => ep.Element is GhostButton);
            var ghostButtonIdx = 0;
            Page.PerformSaveTransaction(() =>
            {
                // Leftover Navigation buttons need to be removed
                foreach (var removePlacement in ghostButtonElementPlacements)
                {
                    var removeOperation = FactoryRemoveElementOperation((ElementReference)removePlacement.Element);
                    removeOperation.ExecuteAndInvert();
                    removeOperation.Persist();
                }

                // They're not always sequential anymore, so best not to try resorting ... because it's probably going
                // to be wrong.... so instead we'll just manually "compact" in 1 to N positions.
                if (ghostButtonElementPlacements.Any())
                {
                    foreach (var pos in allElementPlacements.SequentialGridPositionIterator())
                    {
                        if (allElementPlacements.PositionGridOccupied(pos))
                        {
                            continue;
                        }

                        var procureOperation = FactoryAddElementOperation(new ReferenceGhostButton(null, "SNAP.PROCURE_ADDL_BUTTONS"), pos);
                        procureOperation.ExecuteAndInvert();
                        procureOperation.Persist();

                        // At most as many placeholders are added as ghost buttons were removed.
                        if (++ghostButtonIdx >= ghostButtonElementPlacements.Count)
                        {
                            break;
                        }
                    }
                }

                return true;
            });
        }

        /// <summary>This method is strictly intended for use in injecting layout logic into MVP for Builder and as such while I have put some effort in
        /// to ensuring this method can handle being passed in new ElementPlacement collections, it has not been fully vetted. 
        /// 
        /// This method is in no way intended to be (nor should it) for normal prod usage. It exists simply so we can have layout functions that apply 
        ///  per-language without having to best guess what the remote language buttons are when using older pages.
        /// </summary>
        public List<ElementPlacement> __Util_AlphabetizeLayout(Func<IElement, bool> validationFunc, Func<ElementPlacement, ElementPlacement, int> elementPlacementContentComparer, Action<string> logAction, bool rightToLeft = false)
        {
            // Sorts the placements that pass validationFunc or are invisible. Sorted element i is
            // written into the position the i-th original placement held, so the set of used cells
            // stays the same while the contents reorder. It returns null when nothing qualifies.
            var totalElementPlacements = ElementPlacements;
            var validElementPlacementsForMoving = GetElementPlacementIterator(totalElementPlacements, false, rightToLeft,
                ep => validationFunc(ep.Element) || !ep.Visible);

            validElementPlacementsForMoving.RemoveAll(ep => ep.Element is ElementReference == false);
            if (!validElementPlacementsForMoving.Any())
            {
                return null;
            }

            var sortedRelevantElementPlacements = new List<ElementPlacement>();
            // Sorting a copy keeps validElementPlacementsForMoving in its original order, and that
            // order supplies the target positions below.
            sortedRelevantElementPlacements.AddRange(validElementPlacementsForMoving);

            sortedRelevantElementPlacements.Sort(new __Util_AlphaVisibilityComparer(validationFunc, elementPlacementContentComparer));


            // First we remove all the ElementPlacements at once without regard for position, then we add them in sorted order
            // the reason is that one swap operation will sometimes overwrite another due to the dynamic reflow
            // Unlike __Util_CollapseHolesForLayout we don't yet have the immunity to re-ordering with dynamic reflow (thanks to the text engine)
            // and there is probably no reasonably clean way to add it. because we are intentially passing the logic entirely into this class rather than
            // letting the caller manipulate the layout (like builder or online submit might) ... idk.
            Page.PerformSaveTransaction(() =>
            {
                // Start replacing elements
                foreach (var removePlacement in validElementPlacementsForMoving)
                {
                    var removeOperation = FactoryRemoveElementOperation((ElementReference)removePlacement.Element);
                    removeOperation.ExecuteAndInvert();
                    removeOperation.Persist();
                }

                return true;
            });

            Page.PerformSaveTransaction(() =>
            {
                var i = 0;
                for (; i < validElementPlacementsForMoving.Count && i < sortedRelevantElementPlacements.Count; i++)
                {
                    var placement = sortedRelevantElementPlacements[i];
                    var positionToTakeOver = validElementPlacementsForMoving[i].GridPosition;

                    // Every element is re-added with unit span and its own visibility, so spans of
                    // the originals are not carried over.
                    var addOperation = FactoryAddElementOperation((ElementReference)placement.Element, positionToTakeOver,
                        GridSpan.Unit, placement.Visible);
                    addOperation.ExecuteAndInvert();
                    addOperation.Persist();
                }

                return true;
            });

            return sortedRelevantElementPlacements;
        }

        // Alpha sort ElementPlacements based on content.
        public static int __Util_AlphaSortElementPlacementComparer(ElementPlacement ep1, ElementPlacement ep2)
        {
            var button1 = ep1.Element as IButton;
            var button2 = ep2.Element as IButton;

            if (button1 == null)
            {
                var refButton1 = ep1.Element as ElementReference;
                if(refButton1 != null)
                {
                    button1 = refButton1.Element as IButton;
                }
            }

            if (button2 == null)
            {
                var refButton2 = ep2.Element as ElementReference;
                if (refButton2 != null)
                {
                    button2 = refButton2.Element as IButton;
                }
            }

            if (button1 == null && button2 == null)
            {
                return 0;
            }

            if (button1 == null || button2 == null)
            {
                return button1 != null ? 1 : -1;
            }

            // force labels to move to the end.
            if (string.IsNullOrEmpty(button2.CurrentLabel) && !string.IsNullOrEmpty(button1.CurrentLabel))
                return -1;
            else if(string.IsNullOrEmpty(button1.CurrentLabel) && !string.IsNullOrEmpty(button2.CurrentLabel))
                return 1;
            else if(string.IsNullOrEmpty(button1.CurrentLabel) && string.IsNullOrEmpty(button2.CurrentLabel))
                return 0;

            // Both labels are non-empty at this point.
            var button1Text = new string(button1.CurrentLabel.ToCharArray().Where(c => !char.IsPunctuation(c)).ToArray());
            var button2Text = new string(button2.CurrentLabel.ToCharArray().Where(c => !char.IsPunctuation(c)).ToArray());
            return string.Compare(button1Text, button2Text, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// This compares Label, not CurrentLabel, using ordinal equality. Two non-buttons count as
        /// equal, and a button against a non-button counts as unequal.
        /// </summary>
        public static bool __Util_CompareButtonLabelsOfElements(IElement e1, IElement e2)
        {
            var button1 = e1 as IButton;
            var button2 = e2 as IButton;

            if (button1 == null)
            {
                var refButton1 = e1 as ElementReference;
                if (refButton1 != null)
                {
                    button1 = refButton1.Element as IButton;
                }
            }

            if (button2 == null)
            {
                var refButton2 = e2 as ElementReference;
                if (refButton2 != null)
                {
                    button2 = refButton2.Element as IButton;
                }
            }

            if (button1 == null && button2 == null)
            {
                return true;
            }

            if (button1 == null || button2 == null)
            {
                return false;
            }

            return string.Equals(button1.Label, button2.Label);
        }

        /// <summary>
        /// True only for a button, direct or through an ElementReference, whose Label is null or
        /// empty. Non-buttons give false.
        /// </summary>
        public static bool __Util_IsBlankButtonIElements(IElement element)
        {
            var button = element as IButton;

            if (button == null)
            {
                var refButton = element as ElementReference;
                if (refButton != null)
                {
                    button = refButton.Element as IButton;
                }
            }

            if (button == null)
            {
                return false;
            }

            return string.IsNullOrEmpty(button.Label);
        }

        /// <summary>
        /// In each row, the first and last valid placements swap, then the next pair inward, and so
        /// on. With 4 valid placements the swaps are (0,3) and (1,2); an odd middle one stays put.
        /// It returns null when nothing validates.
        /// </summary>
        public List<ElementPlacement> __Util_ReflectLayoutAcrossCenter(Func<IElement, bool> validationFunc, Action<string> logAction)
        {
            var allElementPlacements = ElementPlacements;
            // This makes the root assumption that 3/4/4/3 is a pretty fine reflow target. Well actually it's just assuming reopening the page
            // after doing a __Util_CollapseHolesForLayout won't quite line it up again after the switch... :/ so bad assumption... just need time to do an implementation.
            var validElementPlacements = allElementPlacements
                .GetIterator(new GridPosition(0, 0), new GridDimension(allElementPlacements.Columns, allElementPlacements.TotalRows), false, true)
                .Where(ep => validationFunc(ep.Element))
                .ToList();
            if (!validElementPlacements.Any())
            {
                return null;
            }

            Page.PerformSaveTransaction(() =>
            {
                // Advance through each row in the collection
                for (var row = 0; row < ElementPlacements.TotalRows; row++)
                {
                    // Take the valid element placements and order them from first to last in the row.
                    var relevantElementPlacements = validElementPlacements.Where(ep => ep.GridPosition.Row == row).OrderBy(ep => ep.GridPosition.Column).ToList();
                    if (relevantElementPlacements.Any())
                    {
                        // Swap the valid position's contents with each other.
                        var rowCount = relevantElementPlacements.Count();
                        for (int lcv = 0, opp = rowCount - 1; lcv < opp; lcv++, opp--)
                        {
                            var first = relevantElementPlacements[lcv];
                            var last = relevantElementPlacements[opp];
                            var swapCursorPos = new GridCursorPosition()
                            {
                                GridInsertionType = GridInsertionType.Swap,
                                GridPosition = last.GridPosition,
                                GridSpan = GridSpan.Unit
                            };
                            // A swap the proposal rejects is skipped and the rest of the row
                            // continues.
                            var reflowOperation = ProposeRepositionOperation(first.GridPosition, swapCursorPos, string.Empty, out var operationFactory);

                            if (reflowOperation.GridInsertionType != GridInsertionType.Invalid)
                            {
                                var proposedOperation = operationFactory();
                                proposedOperation.ExecuteAndInvert();
                                proposedOperation.Persist();
                            }
                        }
                    }
                }

                return true;
            });

            // Re-queried from the layout so the result reflects the positions after the swaps.
            return ElementPlacements
                .GetIterator(new GridPosition(0, 0), new GridDimension(allElementPlacements.Columns, allElementPlacements.TotalRows), false, true)
                .Where(ep => validationFunc(ep.Element))
                .ToList();
        }

        // On success this method returns the layout corresponding to the other language, if it is found it will take 
        // the reference (incoming) layout and reflow buttons into the same pages underneath the other language placements.
        // If it fails to find another layout it returns null. An expected failure might be 3 clusters vs 4 doesn't optically align, so we should use
        // the other langauge layout to align into those cells first, and pack all additional ones after a cursor.
        public List<ElementPlacement> __Util_OtherLanguageOtherLclIdSort(Func<IElement, bool> validationFunc,
            Action<string> errorLogAction,
            Action<string> infoLogAction)
        {
            // Borrow a trick from Snap.Page.GetYouMayKnowPages where you decode the LclId out of the page name. We're going for the reference language at the moment, so the '%' search
            // is an impossible success case.
            var pageSet = Page.PageSet;
            // The other page is found by title. "Food (Spanish)" searches LIKE "Food (%" and
            // "Food" searches LIKE "Food (%"; only the match with the greatest Id is taken.
            var attemptedOtherPageName = Page.Title;

            string otherPageId;
            if (attemptedOtherPageName.Contains("("))
            {
                var refPageName = attemptedOtherPageName.Split('(')[0].Trim();
                otherPageId = pageSet.Execute(con =>
                {
                    var sql =
                        "Select Id from Page WHERE Title LIKE ? AND Title <> ? ORDER BY Id DESC LIMIT 1";
                    return con.ExecuteScalar<string>(sql, refPageName + " (%", attemptedOtherPageName);
                });
            }
            else
            {
                var refPageName = attemptedOtherPageName + " (%";
                otherPageId = pageSet.Execute(con =>
                {
                    var sql =
                        "Select Id from Page WHERE Title LIKE ? ORDER BY Id DESC LIMIT 1";
                    return con.ExecuteScalar<string>(sql, refPageName);
                });
            }

            // A missing match is logged when a logger is given, and the method returns null before
            // anything is changed.
            if (string.IsNullOrEmpty(otherPageId))
            {
                if (errorLogAction != null)
                {
                    errorLogAction("Could not find other page for " + Page.Title + ".");
                }

                return null;
            }

            // The Guid constructor throws FormatException if the stored Id is not in a GUID
            // format.
            var otherPage = new Guid(otherPageId);
            // Only the layout at language level 0 on the other page serves as the reference.
            var referenceLayout =
                pageSet.LoadPage(otherPage, false).PageLayouts.FirstOrDefault(pl => pl.PageLayoutSetting.LanguageLevel == 0);
            if (referenceLayout == null)
            {
                if (errorLogAction != null)
                {
                    errorLogAction("Could not find other page for " + Page.Title + ".");
                }

                return null;
            }


            // For some odd reason ... We need to bypass saving for a moment just to get the layout of the other language capture correctly. I think it's because
            // trying to even request the ElementPlacements of the locally held but not saved pagelayout pushes it into a paradigm where it will start committing/paging out
            // the current pagelayout... but loading that xmlui placement requires indexes that don't exist yet... hence the sqlite crash.
            Mode = PageSetMode.Edit;
            referenceLayout.Mode = PageSetMode.Edit;


            var referenceElementPlacements = GetElementPlacementIterator(referenceLayout.ElementPlacements, false,
                false,
                ep => (validationFunc(ep.Element) && ep.Visible));
            var reflowElementPlacements = GetElementPlacementIterator(ElementPlacements, false,
                false,
                ep => validationFunc(ep.Element) && ep.Visible);

            referenceElementPlacements.RemoveAll(ep => ep.Element is ElementReference == false);
            reflowElementPlacements.RemoveAll(ep => ep.Element is ElementReference == false);

            // With nothing to reflow the method returns null before any transaction runs.
            if (!reflowElementPlacements.Any())
            {
                return null;
            }

            // First we remove all the ElementPlacements items that need to be reflowed
            Page.PerformSaveTransaction(() =>
            {
                // Start removing current elements
                foreach (var removePlacement in reflowElementPlacements)
                {
                    var removeOperation = FactoryRemoveElementOperation((ElementReference)removePlacement.Element);
                    removeOperation.ExecuteAndInvert();
                    removeOperation.Persist();
                }

                return true;
            });

            Page.PerformSaveTransaction(() =>
            {
                return true;
            });

            // Then for the leftovers just let them reflow normally.
            foreach (var ep in reflowElementPlacements.Where(ep => ep.Element is ElementReference))
            {
                // Each removed element is re-added through __Util_MoveElementToEnd in the order
                // the iterator returned it.
                __Util_MoveElementToEnd(this, ep);
            }

            return GetElementPlacementIterator(ElementPlacements, false, false,
                ep => validationFunc(ep.Element));
        }

        // Using a defining layout, will move elements around inside the reference pages so the placements match the best they can on the defining one.
        // working to match the contents of the defining layout on every page in the set. We sort by a few criteria, first we lightly killproof so
        // that the defining page is actually viable to do that with... then we firm sort by the criteria of logically matching ElementPlacements with
        // the reference layout being available per page... so 
        public List<ElementPlacement> __Util_CustomSortLayout(PageLayoutSetting definingLayoutSetting,
            Func<IElement, bool> validationFunc,
            Action<string> infoLogAction,
            Action<string> errorLogAction,
            bool rightToLeft = false)
        {
            // Both log actions are invoked without a null check, so callers must supply them. The
            // defining layout itself is never reordered.
            if (PageLayoutSetting.Equals(definingLayoutSetting))
            {
                infoLogAction($"Skipping custom reflow for defining layout {definingLayoutSetting.Serialize()} on page {Page.Title}");
                return null;
            }

            // The defining layout has to belong to this same page.
            var referenceLayout = Page.PageLayouts.FirstOrDefault(pageLayout => pageLayout.PageLayoutSetting.Equals(definingLayoutSetting));

            // Inj means ye're not passing in a valid definer, you need to log a big exception here.
            if (referenceLayout == null)
            {
                errorLogAction($"Layout with setting {definingLayoutSetting.Serialize()} was not found for page {Page.Title}");
                return null;
            }

            var allElementPlacements = ElementPlacements;
            // This makes the root assumption that 3/4/4/3 is a pretty fine reflow target.
            // Well actually it's just assuming reopening the page won't quite line it up ... hence the GetElementPlacementIterator permissive search and the much later
            // check for ElementReferences
            var reflowElementPlacements = GetElementPlacementIterator(allElementPlacements, false, rightToLeft, ep => validationFunc(ep.Element) || !ep.Visible).ToList();
            reflowElementPlacements.RemoveAll(ep => ep.Element is ElementReference == false);
            if (!reflowElementPlacements.Any())
            {
                return null;
            }

            var referenceElementPlacement = referenceLayout.ElementPlacements.ToList();

            // Row-major order by row, then by column. Column order reverses for right-to-left:
            // (0,1) against (0,3) gives -1 left-to-right and 1 right-to-left.
            Comparison<GridPosition> gridPosSorter = (gp1, gp2) =>
            {
                return gp1.Row < gp2.Row ? -1 :
                    (gp1.Row == gp2.Row ?
                        (gp1.Column < gp2.Column ? (rightToLeft ? 1 : -1) : (gp1.Column == gp2.Column ? 0 : (rightToLeft ? -1 : 1)))
                        : 1);
            };

            var sortedReflowPlacements = new List<ElementPlacement>();
            sortedReflowPlacements.AddRange(reflowElementPlacements);

            // Using all available reference information, we're going to sort these such that when we do mitmoves to fix the broken ElementPlacements the likelihood of us needing to dig a hole and and bump positions backwards are
            // slightly lessened... we should always default to a position move, by moving an element to another position to fix a downstream broken pack, but sometimes... it fails I guess.
            sortedReflowPlacements.Sort((ep1, ep2) =>
            {
                // Elements are matched by Equals with a linear search per comparison, so sorting
                // costs grow with the square of the layout size.
                var ep1Reference = referenceElementPlacement.FirstOrDefault(placement => placement.Element.Equals(ep1.Element));
                var ep2Reference = referenceElementPlacement.FirstOrDefault(placement => placement.Element.Equals(ep2.Element));

                if (ep1Reference == null || ep2Reference == null)
                {
                    errorLogAction("An element exists in one layout but not in another. This should never happen.");
                    return -1;
                }

                // keep visibility values at the front so we verify that 1 page will pass before we try and move everything into it.
                if (ep1.Visible && !ep2.Visible)
                {
                    return -1;
                }
                else if(!ep1.Visible && ep2.Visible)
                {
                    return 1;
                }
                else if(ep1.Visible && ep2.Visible)
                {
                    return gridPosSorter(ep1Reference.GridPosition, ep2Reference.GridPosition);
                }

                // Kind of a borked strageety ... we just reorganize invisible columns behind our visible ones so they stay out of the way.
                if (validationFunc(ep1.Element) && !validationFunc(ep2.Element))
                {
                    return -1;
                }
                else if (!validationFunc(ep1.Element) && validationFunc(ep2.Element))
                {
                    return 1;
                }

                return gridPosSorter(ep1Reference.GridPosition, ep2Reference.GridPosition);
            });

            int listIdx = 0;
            Page.PerformSaveTransaction(() =>
            {
                // Start removing current visible elements
                foreach (var removePlacement in reflowElementPlacements)
                {
                    var removeOperation = FactoryRemoveElementOperation((ElementReference)removePlacement.Element);
                    removeOperation.ExecuteAndInvert();
                    removeOperation.Persist();
                }

                return true;
            });

            Page.PerformSaveTransaction(() =>
            {
                while (listIdx < reflowElementPlacements.Count && listIdx < sortedReflowPlacements.Count)
                {
                    var placement = sortedReflowPlacements[listIdx];
                    // Sorted element i takes the cell the i-th original placement held, at unit
                    // span and with its own visibility.
                    var candidatePosition = reflowElementPlacements[listIdx].GridPosition;

                    var addOperation = FactoryAddElementOperation((ElementReference)placement.Element, candidatePosition, GridSpan.Unit, placement.Visible);
                    addOperation.ExecuteAndInvert();
                    addOperation.Persist();
                    listIdx++;
                }

                return true;
            });

            // Note, sortedReflow placements represent the elements in the context of how they would fit in the alignment pattern we're trying to sort by.
            // Just because... they have differing count to the original ElementPlacement count doesn't mean they can't still be used as a "before"
            return sortedReflowPlacements;
        }

    }
}
