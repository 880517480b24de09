/*
 * Holds the undoable edit operations for a page layout, each implementing IEditOperation.
 * ExecuteAndInvert applies a change to the in-memory layout and flips the operation, so the next
 * call undoes it and the call after that redoes it. Persist then writes whichever state is current
 * to storage. The composite operations (screen update, shrink-to-avoid, batch) run their
 * sub-operations once, inserting each at the front of a list so the list ends up in undo order,
 * and reverse that list after every replay. The scan-group operations change the layout's scan
 * groups and raise ScanGroupsUpdated so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Briteza.DataStructures;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout : IPersistable, INotifyPropertyChanged
    {
        /// <summary>
        /// Brings a layout's screens into line with its content. It works out the last screen
        /// holding an active element and, under button navigation, puts a scroll-down button on
        /// every earlier screen and turns stray ones on later screens into ghost buttons. It then
        /// sets ContentScreens to match. The whole edit is recorded as one undoable list of
        /// sub-operations.
        /// </summary>
        private class UpdateScreensOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            /// <summary>
            /// This ghost button is left out of every ghost-button search below, so the edit never
            /// moves or replaces it.
            /// </summary>
            private readonly ElementPlacement _reservedElementPlacement;

            /// <summary>
            /// Stays null until the first ExecuteAndInvert. That null is how the class tells a
            /// first run, which builds the sub-operations, from a replay.
            /// </summary>
            private List<IEditOperation> _operations;

            public UpdateScreensOperation(PageLayout pageLayout, ElementPlacement reservedElementPlacement, string descriptionKey)
            {
                DescriptionKey = descriptionKey;
                _pageLayout = pageLayout;
                _reservedElementPlacement = reservedElementPlacement;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            /// <summary>
            /// On replays, runs the stored sub-operations in list order and then reverses the list.
            /// The first undo therefore starts from the last step applied, and the next call redoes
            /// the steps in their first order.
            /// </summary>
            public void ExecuteAndInvert()
            {
                if (_operations == null)
                {
                    FirstTimeExecuteAndInvert();
                    return;
                }

                foreach (var subOperation in _operations)
                {
                    subOperation.ExecuteAndInvert();
                }

                _operations.Reverse();
            }

            /// <summary>
            /// Writes nothing if the operation has never run, because the sub-operation list does
            /// not exist yet.
            /// </summary>
            public void Persist()
            {
                if (_operations != null)
                {
                    _operations.ReversePersist();
                }
            }

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion

            /// <summary>
            /// Builds and applies the sub-operations in one pass. Each step runs at once and is
            /// inserted at index 0, so the finished list is in reverse order, ready for the first
            /// undo.
            /// </summary>
            private void FirstTimeExecuteAndInvert()
            {
                _operations = new List<IEditOperation>();

                // An element counts as content only if it is visible and is neither a scrolling
                // button nor a ghost button.
                Func<ElementPlacement, bool> activeElementPlacement = ep => ep.Visible && !(ep.Element is ScrollingButton) && !(ep.Element is GhostButton);

                var gridCollection = _pageLayout.GetGridCollection();

                // This is the index of the last screen, not a count. For example, with TotalRows
                // 24 and 6 rows per screen, 24 / 6 - 1 gives 3, so screens 0 to 3 exist.
                var contentScreens = gridCollection.TotalRows / _pageLayout.PageLayoutSetting.GridDimension.Rows - 1;

                // Scans from the last screen down to screen 1 and stops at the first one with
                // content. Screen 0 is never tested, so a layout with no content beyond it keeps
                // the final screen at 0.
                var finalContentScreen = 0;
                for (var screen = contentScreens; screen > 0; screen--)
                {
                    if (_pageLayout.ScreenElementPlacements(screen).Any(activeElementPlacement))
                    {
                        finalContentScreen = screen;
                        break;
                    }
                }

                if (_pageLayout.PageLayoutSetting.UseButtonNavigation)
                {
                    // Removes the placement at the given cell and records that removal in the undo
                    // list.
                    Action<GridPosition> resetScrollDownButtonPosition = gridPosition =>
                        {
                            var operation = new RemoveElementPlacementOperation(_pageLayout, gridPosition, string.Empty);
                            operation.ExecuteAndInvert();
                            _operations.Insert(0, operation);
                        };

                    // Creates a scroll-down button placement at the given cell, binds it to this
                    // layout, adds it, and records the add in the undo list.
                    Action<GridPosition> factorNewScrollDownButton = gridPosition =>
                        {
                            var scrollDownButtonElementPlacement = ElementPlacement.Factory(ScrollingButton.ScrollDownButton, gridPosition);
                            scrollDownButtonElementPlacement.__InternalSetPageLayout(_pageLayout);

                            var operation = new AddElementPlacementOperation(_pageLayout, scrollDownButtonElementPlacement, string.Empty);
                            operation.ExecuteAndInvert();
                            _operations.Insert(0, operation);
                        };

                    // Every screen before the final content screen needs a scroll-down button. The
                    // bound is read again on each pass, so raising finalContentScreen further down
                    // this loop makes the loop cover more screens.
                    for (var screen = 0; screen < finalContentScreen; screen++)
                    {
                        var downButtonGridPosition = _pageLayout.DownButtonPosition(screen);

                        // Need to make sure there's an element in the place where we want the scroll down button to go
                        IElement existingElement = gridCollection.Get(downButtonGridPosition)?.Element;
                        // A scroll-down button already in place needs no change.
                        if (existingElement != ScrollingButton.ScrollDownButton)
                        {
                            // A null element at the cell means a spanning placement covers it.
                            // That placement is shrunk so the cell gets a placement of its own,
                            // and the cell is read again afterwards.
                            if (existingElement == null)
                            {
                                GridPosition occupyingGridPosition = downButtonGridPosition;
                                var occupyingElementPlacement = gridCollection.GetOccupyingItem(ref occupyingGridPosition);
                                var shrinkToAvoidOperation = new ShrinkToAvoidOperation(_pageLayout,
                                                                                        occupyingElementPlacement.GridPosition,
                                                                                        occupyingElementPlacement.GridSpan,
                                                                                        downButtonGridPosition,
                                                                                        string.Empty);
                                shrinkToAvoidOperation.ExecuteAndInvert();
                                _operations.Insert(0, shrinkToAvoidOperation);

                                existingElement = gridCollection.Get(downButtonGridPosition).Element;
                            }

                            // A ghost button that is not the reserved one can be replaced
                            // directly: remove it, add the scroll-down button, and move on to the
                            // next screen.
                            if (existingElement == GhostButton.Instance)
                            {
                                GridPosition onGridGhostButton = downButtonGridPosition;
                                if (gridCollection.GetOccupyingItem(ref onGridGhostButton) != _reservedElementPlacement)
                                {
                                    resetScrollDownButtonPosition(downButtonGridPosition);
                                    factorNewScrollDownButton(downButtonGridPosition);
                                    continue;
                                }
                            }

                            // Need to find an off grid position
                            GridPosition offGridPosition;
                            // Any other element (real content, or the reserved ghost button) must
                            // be swapped with a ghost button. The search starts on the current
                            // screen and moves to later screens until it finds one.
                            int occupyingGhostButtonScreen = screen;
                            while (true)
                            {
                                // Once the search passes the last screen, a ghost-button screen is
                                // added and counted, so the search can carry on into it.
                                if (occupyingGhostButtonScreen > contentScreens)
                                {
                                    _pageLayout.AddGhostButtonScreen();
                                    contentScreens++;
                                }

                                var onGridGhostButtons = _pageLayout.ScreenElementPlacements(occupyingGhostButtonScreen).Where(ep => ep.Element == GhostButton.Instance && ep != _reservedElementPlacement).ToList();

                                if (onGridGhostButtons.Any())
                                {
                                    // Takes the ghost button closest to the down-button cell by
                                    // squared distance. For example, with the target at row 5,
                                    // column 3, a ghost at row 4, column 1 scores 1 + 4 = 5 and
                                    // beats one at row 5, column 6, which scores 9.
                                    offGridPosition = onGridGhostButtons.OrderBy(ep => (ep.GridPosition.Column - downButtonGridPosition.Column) * (ep.GridPosition.Column - downButtonGridPosition.Column) + (ep.GridPosition.Row - downButtonGridPosition.Row) * (ep.GridPosition.Row - downButtonGridPosition.Row)).First().GridPosition;
                                    break;
                                }

                                occupyingGhostButtonScreen++;
                            }

                            // The two position lists are parallel. The element at the down-button
                            // cell goes to the ghost's cell, and the ghost comes to the
                            // down-button cell, where the scroll-down button is then added.
                            var sourcePositions = new List<GridPosition> { downButtonGridPosition, offGridPosition };
                            var destinationPositions = new List<GridPosition> { offGridPosition, downButtonGridPosition };
                            var operation = new BasicMoveOperation(_pageLayout, sourcePositions, destinationPositions, string.Empty);
                            operation.ExecuteAndInvert();
                            _operations.Insert(0, operation);

                            factorNewScrollDownButton(downButtonGridPosition);

                            // Update finalcontentscreen
                            if (offGridPosition.Row / _pageLayout.PageLayoutSetting.GridDimension.Rows > finalContentScreen)
                            {
                                var localFinalContentScreen = finalContentScreen;
                                // Only destinations beyond the current final screen that now hold
                                // active content count. DefaultIfEmpty keeps the current value
                                // when there are none.
                                var possibleNew = destinationPositions.Where(gp => (gp.Row / _pageLayout.PageLayoutSetting.GridDimension.Rows) > localFinalContentScreen).Select(gp => gridCollection.Get(gp)).Where(activeElementPlacement).Select(ep => ep.GridPosition.Row / _pageLayout.PageLayoutSetting.GridDimension.Rows).DefaultIfEmpty(finalContentScreen).Max();
                                if (possibleNew > finalContentScreen)
                                {
                                    finalContentScreen = possibleNew;
                                }
                            }
                        }
                    }

                    // Screens from the final content screen onward get no scroll-down button. Any
                    // found there is replaced by adding a ghost button over the same cell.
                    for (var screen = finalContentScreen; screen <= contentScreens; screen++)
                    {
                        var existingElementPlacement = gridCollection.Get(_pageLayout.DownButtonPosition(screen));
                        if (existingElementPlacement != null && existingElementPlacement.Element == ScrollingButton.ScrollDownButton)
                        {
                            ElementPlacement newGhostButton = _pageLayout.FactoryGhostButtonElementPlacement(existingElementPlacement.GridPosition, GhostButton.Instance);
                            var operation = new AddElementPlacementOperation(_pageLayout, newGhostButton, string.Empty);
                            operation.ExecuteAndInvert();
                            _operations.Insert(0, operation);
                        }
                    }
                }

                // ContentScreens is a count, so the last screen's index is turned into a count.
                // For example, a final index of 2 gives 3 screens.
                var updateContentScreensOperation = new UpdateContentScreensOperation(_pageLayout, finalContentScreen + 1, "");
                updateContentScreensOperation.ExecuteAndInvert();
                _operations.Insert(0, updateContentScreensOperation);
            }

            /// <summary>
            /// Swaps the layout's ContentScreens with the stored value. The same call both applies
            /// and undoes the change.
            /// </summary>
            private class UpdateContentScreensOperation : IEditOperation
            {
                private readonly PageLayout _pageLayout;
                private int _contentScreens;

                public UpdateContentScreensOperation(PageLayout pageLayout, int contentScreens, string descriptionKey)
                {
                    _pageLayout = pageLayout;
                    _contentScreens = contentScreens;
                    DescriptionKey = descriptionKey;
                }

                #region Implementation of IEditOperation

                public string DescriptionKey { get; }

                public void ExecuteAndInvert()
                {
                    var temp = _pageLayout.ContentScreens;
                    _pageLayout.ContentScreens = _contentScreens;
                    _contentScreens = temp;
                }

                /// <summary>
                /// Writes nothing to storage; only the in-memory ContentScreens value changes.
                /// </summary>
                public void Persist()
                {
                }

                public bool TryCombine(IEditOperation with, bool simulate = false) => false;

                #endregion
            }
        }

        /// <summary>
        /// Groups caller-supplied sub-operations into one undoable step that is saved in a single
        /// page save transaction.
        /// </summary>
        private class PageLayoutBatchEditOperation : IEditOperation
        {
            private readonly List<IEditOperation> _operations;
            private readonly PageLayout _pageLayout;

            public PageLayoutBatchEditOperation(PageLayout pageLayout, IReadOnlyList<IEditOperation> subOperations, string descriptionKey)
            {
                _pageLayout = pageLayout;
                // Takes a copy of the caller's list, so reversing it in ExecuteAndInvert leaves
                // the caller's list alone.
                _operations = subOperations.ToList();
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            /// <summary>
            /// Runs every sub-operation and then reverses the list. The next call then undoes the
            /// most recent step first. The caller is expected to have ordered the sub-operations
            /// for the first run.
            /// </summary>
            public void ExecuteAndInvert()
            {
                foreach (var subOperation in _operations)
                {
                    subOperation.ExecuteAndInvert();
                }

                _operations.Reverse();
            }

            public void Persist()
            {
                // Saving all sub-operations inside one page save transaction groups their writes
                // together. The callback returns true whatever the sub-operations did.
                _pageLayout.Page.PerformSaveTransaction(() =>
                    {
                        _operations.ReversePersist();
                        return true;
                    });
            }

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion 
        }

        /// <summary>
        /// Shrinks the placement at a given position and span to the largest rectangle that leaves
        /// out one cell. It then fills every cell it gave up, including that one, with ghost
        /// buttons.
        /// </summary>
        private class ShrinkToAvoidOperation : IEditOperation
        {
            private readonly GridPosition _avoidGridPosition;
            private readonly GridPosition _gridPosition;
            private readonly GridSpan _gridSpan;
            private readonly PageLayout _pageLayout;
            private List<IEditOperation> _operations;

            public ShrinkToAvoidOperation(PageLayout pageLayout, GridPosition gridPosition, GridSpan gridSpan, GridPosition avoidGridPosition, string descriptionKey)
            {
                _pageLayout = pageLayout;
                _gridPosition = gridPosition;
                _gridSpan = gridSpan;
                _avoidGridPosition = avoidGridPosition;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public bool TryCombine(IEditOperation op, bool simulate = false) => false;

            public void ExecuteAndInvert()
            {
                // The first run builds the sub-operation list. Later calls replay it and reverse
                // it, following the same pattern as the screen update above.
                if (_operations == null)
                {
                    FirstTimeExecuteAndInvert();
                    return;
                }

                foreach (var subOperation in _operations)
                {
                    subOperation.ExecuteAndInvert();
                }

                _operations.Reverse();
            }

            /// <summary>
            /// Writes nothing until the first run has built the sub-operation list.
            /// </summary>
            public void Persist()
            {
                if (_operations != null)
                {
                    _operations.ReversePersist();
                }
            }

            #endregion

            private void FirstTimeExecuteAndInvert()
            {
                _operations = new List<IEditOperation>();

                GridRect completeGridRect = new GridRect(_gridPosition, _gridSpan);
                // Splits the original rectangle around the cell to avoid and keeps the piece with
                // the largest area. For example, if Divide splits a one-row, four-column span
                // around column 1 into column 0 and columns 2–3, the two-cell piece wins.
                // OrderByDescending is stable, so a tie goes to the piece Divide yields first.
                GridRect largestSubRect = GridRect.Divide(completeGridRect, _avoidGridPosition).OrderByDescending(gridRect => gridRect.GridSpan.Area).First();

                // Every cell of the original rectangle outside the kept piece becomes a ghost
                // button. That includes the avoided cell, so the caller can read a placement there
                // afterwards.
                var ghostGridPositions = completeGridRect.Where(gridPosition => !largestSubRect.Contains(gridPosition));

                // Takes the placement object now, before it is removed, so it can be changed and
                // added back.
                var elementPlacement = _pageLayout.GetGridCollection().Get(_gridPosition);

                // The placement leaves the grid before its position and span change. It returns
                // only after both are set, so the grid collection never indexes it under stale
                // coordinates. Each property change is its own undoable step.
                IEditOperation operation = new RemoveElementPlacementOperation(_pageLayout, _gridPosition, string.Empty);
                operation.ExecuteAndInvert();
                _operations.Insert(0, operation);

                operation = new PropertyEditOperation<ElementPlacement>(elementPlacement, ep => ep.GridPosition, largestSubRect.GridPosition, string.Empty);
                operation.ExecuteAndInvert();
                _operations.Insert(0, operation);

                operation = new PropertyEditOperation<ElementPlacement>(elementPlacement, ep => ep.GridSpan, largestSubRect.GridSpan, string.Empty);
                operation.ExecuteAndInvert();
                _operations.Insert(0, operation);

                operation = new AddElementPlacementOperation(_pageLayout, elementPlacement, string.Empty);
                operation.ExecuteAndInvert();
                _operations.Insert(0, operation);

                foreach (GridPosition gridPosition in ghostGridPositions)
                {
                    operation = new AddElementPlacementOperation(_pageLayout, _pageLayout.FactoryGhostButtonElementPlacement(gridPosition, GhostButton.Instance), string.Empty);
                    operation.ExecuteAndInvert();
                    _operations.Insert(0, operation);
                }
            }
        }

        /// <summary>
        /// Adds one placement to the layout. It remembers the placements the add displaced, so an
        /// undo can put them back.
        /// </summary>
        private class AddElementPlacementOperation : IEditOperation
        {
            private readonly ElementPlacement _elementPlacement;
            private readonly PageLayout _pageLayout;

            /// <summary>
            /// Records whether the operation has ever run, so Persist does nothing for an operation
            /// that was never applied.
            /// </summary>
            private bool _executed;
            private IReadOnlyList<ElementPlacement> _removedElementPlacements;
            /// <summary>
            /// True means the add is currently applied and the next call undoes it. Persist reads
            /// the flag in the same sense.
            /// </summary>
            private bool _reverse;

            public AddElementPlacementOperation(PageLayout pageLayout, ElementPlacement elementPlacement, string descriptionKey)
            {
                _pageLayout = pageLayout;
                _elementPlacement = elementPlacement;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                // Undo removes the added placement at its own position and then adds back, one by
                // one, the placements the first add displaced.
                if (_reverse)
                {
                    _pageLayout.RemoveElementPlacement(_elementPlacement.GridPosition, null, out _, out IReadOnlyList<ElementPlacement> removedElementPlacements);
                    foreach (var removedElementPlacement in _removedElementPlacements)
                    {
                        _pageLayout.AddElementPlacement(removedElementPlacement, out IReadOnlyList<ElementPlacement> reAddedEelementPlacements);
                    }
                }
                else
                {
                    // The displaced placements are captured here, on the forward run. Undo and
                    // Persist use them afterwards.
                    _pageLayout.AddElementPlacement(_elementPlacement, out _removedElementPlacements);
                }

                _executed = true;
                _reverse = !_reverse;
            }

            public void Persist()
            {
                if (!_executed)
                    return;

                // The add is currently applied: save the new placement and delete the ones it
                // displaced. The other branch does the opposite.
                if (_reverse)
                {
                    _elementPlacement.Save(true);
                    foreach (var removedElementPlacement in _removedElementPlacements)
                    {
                        removedElementPlacement.Remove();
                    }
                }
                else
                {
                    _elementPlacement.Remove();
                    foreach (var removedElementPlacement in _removedElementPlacements)
                    {
                        removedElementPlacement.Save(true);
                    }
                }
            }

            public bool TryCombine(IEditOperation op, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Removes whatever placement sits at a grid position. An optional factory supplies
        /// replacement placements for the freed space. The removed placement is kept so undo can
        /// restore it.
        /// </summary>
        private class RemoveElementPlacementOperation : IEditOperation
        {
            private readonly GridPosition _gridPosition;
            private readonly PageLayout _pageLayout;
            private readonly Func<GridPosition, ElementPlacement> _replacementFactory;

            private ElementPlacement _elementPlacement;
            private bool _executed;
            private IReadOnlyList<ElementPlacement> _replacementElementPlacements;
            private bool _reverse;

            public RemoveElementPlacementOperation(PageLayout pageLayout, GridPosition gridPosition, string descriptionKey, Func<GridPosition, ElementPlacement> replacementFactory = null)
            {
                _pageLayout = pageLayout;
                _gridPosition = gridPosition;
                DescriptionKey = descriptionKey;
                _replacementFactory = replacementFactory;
                _reverse = false;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                // Undo adds back the placement captured on the forward run.
                if (_reverse)
                {
                    _pageLayout.AddElementPlacement(_elementPlacement, out IReadOnlyList<ElementPlacement> removedElementPlacements);
                }
                else
                {
                    // The forward run captures both the removed placement and any replacements the
                    // factory produced. Both are needed by undo and Persist.
                    _pageLayout.RemoveElementPlacement(_gridPosition, _replacementFactory, out _elementPlacement, out _replacementElementPlacements);
                }

                _executed = true;
                _reverse = !_reverse;
            }

            public void Persist()
            {
                if (!_executed)
                    return;

                // The removal is currently applied: delete the old placement from storage and save
                // its replacements. Otherwise delete the replacements and save the original.
                // Without a factory, the replacement list may be null, which is why it is checked.
                if (_reverse)
                {
                    _elementPlacement.Remove();
                    if (_replacementElementPlacements != null)
                    {
                        foreach (var replacementElementPlacement in _replacementElementPlacements)
                        {
                            replacementElementPlacement.Save(true);
                        }
                    }
                }
                else
                {
                    if (_replacementElementPlacements != null)
                    {
                        foreach (var replacementElementPlacement in _replacementElementPlacements)
                        {
                            replacementElementPlacement.Remove();
                        }
                    }
                    _elementPlacement.Save(true);
                }
            }

            public bool TryCombine(IEditOperation op, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Removes a whole page layout from its page. ExecuteAndInvert only flips a flag; the
        /// removal or restore happens in Persist.
        /// </summary>
        private class RemovePageLayoutOperation : IEditOperation
        {
            private readonly Page _ownerPage;
            private readonly PageLayout _pageLayout;
            private readonly PageLayoutSetting _setting;
            private bool _delete;
            /// <summary>
            /// True only after a removal has been written by Persist. An undo before that point
            /// therefore has nothing to restore in storage.
            /// </summary>
            private bool _removed;

            public RemovePageLayoutOperation(PageLayout pageLayout, string descriptionKey)
            {
                _pageLayout = pageLayout;
                _ownerPage = _pageLayout.Page;
                _setting = pageLayout.PageLayoutSetting;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert() => _delete = !_delete;

            /// <summary>
            /// When the flag says delete, the layout is detached from the page and deleted.
            /// </summary>
            public void Persist()
            {
                if (_delete)
                {
                    _ownerPage.__InternalRemovePageLayout(_pageLayout);
                    _pageLayout.Remove();
                    _removed = true;
                }
                else if (_removed)
                {
                    _ownerPage.__InternalAddPageLayout(_pageLayout);
                    // On undo after a persisted removal, the layout is re-attached to the page and
                    // saved again.
                    _pageLayout.Save(true);
                    _removed = false;
                }
            }

            public bool TryCombine(IEditOperation op, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Moves the placements at a list of positions to a parallel list of positions. This also
        /// allows swaps, such as A to B together with B to A.
        /// </summary>
        private class BasicMoveOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;

            private IReadOnlyList<GridPosition> _currentPositions;
            private IReadOnlyList<GridPosition> _toPositions;

            public BasicMoveOperation(PageLayout pageLayout, IReadOnlyList<GridPosition> fromPositions, IReadOnlyList<GridPosition> toPositions, string descriptionKey)
            {
                _pageLayout = pageLayout;
                _currentPositions = fromPositions;
                _toPositions = toPositions;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                // Every source row must exist before its placement is read. Ghost-button screens
                // are added until the grid covers it. For example, row 13 with 12 total rows adds
                // screens until TotalRows is above 13.
                SpanningGridCollection<ElementPlacement> gridCollection = _pageLayout.GetGridCollection();

                List<ElementPlacement> elementPlacements = new List<ElementPlacement>();
                foreach (var currentPosition in _currentPositions)
                {
                    while (gridCollection.TotalRows <= currentPosition.Row)
                    {
                        _pageLayout.AddGhostButtonScreen();
                    }
                    // All placements are collected before any moves. In a swap, each source is
                    // read before the other placement overwrites it.
                    elementPlacements.Add(gridCollection.Get(currentPosition));
                }

                for (int i = 0; i < elementPlacements.Count; i++)
                {
                    // Each placement's own GridPosition is set to its destination, then the grid
                    // collection moves the cells, so both agree.
                    elementPlacements[i].__InternalSetGridPosition(_toPositions[i]);
                }

                gridCollection.Move(_currentPositions, _toPositions);

                // Swapping the two lists makes the next call move everything back.
                var temp = _toPositions;
                _toPositions = _currentPositions;
                _currentPositions = temp;
            }

            public void Persist()
            {
                // After ExecuteAndInvert, _currentPositions holds where the placements now sit, so
                // these are the placements to save. Empty cells give null and are skipped.
                var elementPlacements = _currentPositions.Select(position => _pageLayout.ElementPlacements.Get(position));

                // All stops at the first Save that returns false, and that result is passed back
                // to the transaction.
                _pageLayout.Page.PerformSaveTransaction(() => elementPlacements.Where(ep => ep != null).All(ep => ep.Save(true)));
            }

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion 
        }

        /// <summary>
        /// Creates a scan group with a given color on the first run and removes it again on undo.
        /// </summary>
        private class AddScanGroupOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly BritezaColor _scanGroupColor;
            private ScanGroup _groupToAdd;
            private ScanGroup _groupToRemove;

            public AddScanGroupOperation(PageLayout pageLayout, BritezaColor scanGroupColor, string descriptionKey)
            {
                _pageLayout = pageLayout;
                _scanGroupColor = scanGroupColor;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                // With no group held, a new one is made from the layout's factory. Each run after
                // an undo therefore creates a fresh group rather than re-adding the old object.
                if (_groupToAdd == null)
                {
                    _groupToAdd = _pageLayout.FactoryScanGroup();
                    _groupToAdd.Color = _scanGroupColor;
                    _groupToRemove = _groupToAdd;
                }
                else
                {
                    // Undo removes the group from the layout's list and clears _groupToAdd.
                    // _groupToRemove keeps the reference so Persist can delete it.
                    _pageLayout.GetScanGroups().Remove(_groupToRemove);
                    _groupToAdd = null;
                }

                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            /// <summary>
            /// Saves the group while it is added; after an undo, deletes the last group created, if
            /// any.
            /// </summary>
            public void Persist()
            {
                if (_groupToAdd != null)
                {
                    _groupToAdd.Save(true);
                }
                else
                {
                    _groupToRemove?.Remove();
                }
            }

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Copies every scan group of another layout into this one. The copies are made once, in
        /// the constructor.
        /// </summary>
        private class CopyScanGroupsOperation : IEditOperation
        {
            private readonly List<ScanGroup> _copyScanGroups;
            private readonly PageLayout _thisPageLayout;
            private bool _invert;

            public CopyScanGroupsOperation(PageLayout thisPageLayout, PageLayout copyFromPageLayout, string descriptionKey)
            {
                _thisPageLayout = thisPageLayout ?? throw new ArgumentNullException();
                if (copyFromPageLayout == null)
                    throw new ArgumentNullException();
                DescriptionKey = descriptionKey;

                _copyScanGroups = new List<ScanGroup>();
                foreach (var scanGroup in copyFromPageLayout.ScanGroups)
                {
                    // Deep copies are bound to this layout, so the two layouts share no group
                    // objects. Later changes to the source do not reach the copies.
                    var tempScanGroup = scanGroup.DeepCopy();
                    tempScanGroup.__InternalSetPageLayout(_thisPageLayout);
                    _copyScanGroups.Add(tempScanGroup);
                }
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            /// <summary>
            /// Adds all copies on one call and removes the same objects on the next, toggling with
            /// _invert.
            /// </summary>
            public void ExecuteAndInvert()
            {
                foreach (var scanGroup in _copyScanGroups)
                {
                    if (!_invert)
                        _thisPageLayout.GetScanGroups().Add(scanGroup);
                    else
                        _thisPageLayout.GetScanGroups().Remove(scanGroup);
                }

                _invert = !_invert;
                _thisPageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            /// <summary>
            /// Saves the whole layout rather than the individual groups.
            /// </summary>
            public void Persist() => _thisPageLayout.Save(true);

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Empties a layout's scan groups, and restores the set held when the operation was
        /// created.
        /// </summary>
        private class ClearScanGroupsOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly IEnumerable<ScanGroup> _scanGroups;
            private bool _clear;

            public ClearScanGroupsOperation(PageLayout pageLayout, string descriptionKey)
            {
                _pageLayout = pageLayout ?? throw new ArgumentNullException();
                DescriptionKey = descriptionKey;
                // Captured at construction; undo puts this set back.
                _scanGroups = _pageLayout.ScanGroups;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                _clear = !_clear;
                if (_clear)
                    _pageLayout.SetScanGroups(Enumerable.Empty<ScanGroup>());
                else
                    _pageLayout.SetScanGroups(_scanGroups);
                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            /// <summary>
            /// When cleared, each captured group is deleted from storage. The layout is saved in
            /// both states.
            /// </summary>
            public void Persist()
            {
                if (_clear)
                {
                    foreach (var scanGroup in _scanGroups)
                    {
                        scanGroup.Remove();
                    }
                }

                _pageLayout.Save(true);
            }

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Removes one scan group, which must belong to the layout, or the constructor throws
        /// ArgumentException.
        /// </summary>
        private class DeleteScanGroupOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            private bool _delete;

            public DeleteScanGroupOperation(PageLayout pageLayout, ScanGroup groupToDelete, string descriptionKey)
            {
                if (!pageLayout.ScanGroups.Contains(groupToDelete))
                    throw new ArgumentException();
                _pageLayout = pageLayout;
                _scanGroup = groupToDelete;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                _delete = !_delete;
                var scanGroups = _pageLayout.GetScanGroups();
                if (_delete)
                    scanGroups.Remove(_scanGroup);
                else
                    scanGroups.Add(_scanGroup);
                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            /// <summary>
            /// Deletes the removed group when the deletion is applied, then saves every group still
            /// in the layout.
            /// </summary>
            public void Persist()
            {
                if (_delete)
                    _scanGroup?.Remove();

                foreach (var scanGroup in _pageLayout.GetScanGroups())
                {
                    scanGroup.Save(true);
                }
            }

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Changes a scan group's color. The old color is kept in the same field, so each call
        /// swaps the two values.
        /// </summary>
        private class ChangeScanGroupColorOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            private BritezaColor _color;

            public ChangeScanGroupColorOperation(PageLayout pageLayout, ScanGroup scanGroup, BritezaColor newColor, string descriptionKey)
            {
                if (!pageLayout.ScanGroups.Contains(scanGroup))
                    throw new ArgumentException();
                _pageLayout = pageLayout;
                _scanGroup = scanGroup;
                _color = newColor;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                var tempColor = _scanGroup.Color;
                _scanGroup.Color = _color;
                _color = tempColor;
                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            public void Persist() => _scanGroup.Save(true);

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion
        }

        /// <summary>
        /// Flips the group's StayInside flag. Flipping it twice restores it, so the operation needs
        /// no stored state.
        /// </summary>
        private class ToggleStayInScanGroupOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;

            public ToggleStayInScanGroupOperation(PageLayout pageLayout, ScanGroup scanGroup, string descriptionKey)
            {
                if (!pageLayout.ScanGroups.Contains(scanGroup))
                    throw new ArgumentException();
                _pageLayout = pageLayout;
                _scanGroup = scanGroup;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                _scanGroup.StayInside = !_scanGroup.StayInside;
                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            public void Persist() => _scanGroup.Save(true);

            public bool TryCombine(IEditOperation with, bool simulate = false) => false;

            #endregion
        }

        private partial class ChangeScanGroupAudioCueTextOperation : IEditOperation
        {
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            private string _audioCueText;

            /// <summary>
            /// Sets a scan group's audio cue text. The constructor throws ArgumentException if the
            /// group is not in the layout, and each call swaps the new and old text.
            /// </summary>
            public ChangeScanGroupAudioCueTextOperation(PageLayout pageLayout, ScanGroup scanGroup, string newText, string descriptionKey)
            {
                if (!pageLayout.ScanGroups.Contains(scanGroup))
                    throw new ArgumentException();
                _pageLayout = pageLayout;
                _audioCueText = newText;
                _scanGroup = scanGroup;
                DescriptionKey = descriptionKey;
            }

            #region Implementation of IEditOperation

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                var tempAudioCue = _scanGroup.AudioCue;
                _scanGroup.AudioCue = _audioCueText;
                _audioCueText = tempAudioCue;
                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            public void Persist() => _scanGroup.Save(true);

            #endregion
        }
    }
}
