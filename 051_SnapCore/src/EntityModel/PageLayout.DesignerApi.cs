using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout :  IPersistable, INotifyPropertyChanged
    {
        #region Designer API -- These are API methods for the UIDesignerCalls top-level calls

        public void __Util_FlowFromReferenceLayout(Page targetPage, bool rightToLeft,
            Func<IElement, IElement, bool> elementContentEqualityComparer, Action<string> errorLogAction)
        {
            // layout lookup or creation:
            // Get a non-ghost layout matching the properties of this layout, if it exists
            // I know this is an invasive solution, but if there is one layout, as there is now in all cases,
            // the layout created is not useful. If it doesn't exist, then the page is fubar
            var targetLayout = targetPage.PageLayouts.FirstOrDefault(tpl => tpl.PageLayoutSetting.Equals(PageLayoutSetting));
            if (targetLayout == null)
            {
                // First throws InvalidOperationException if the target page has no layouts. The
                // synthesized layout is added and saved before any edit operation runs against it.
                targetLayout = Synthesize(PageLayoutSetting, targetPage.PageLayouts.First());
                targetPage.__InternalAddPageLayout(targetLayout);
                targetPage.Save(true);
            }

            // Both layouts are switched to Edit before any edit operation is created on them.
            Mode = PageSetMode.Edit;
            targetLayout.Mode = PageSetMode.Edit;

            // Get all element placements in this layout that match static button criteria 
            var navButtonElements = targetLayout.PageLayoutSetting.UseButtonNavigation;
            // The null-conditional skips null placements, so every kept Element is an
            // ElementReference and the casts below always succeed.
            var allRefStaticElementPlacements = ElementPlacements.Where(ep => ep?.Element is ElementReference).ToList();
            var allRefStaticElements = allRefStaticElementPlacements.Select(ep => ep.Element);
            var allTargetStaticElements = targetPage.Elements.Where(e => !(e is GhostButton));

            // Of all of the target page's static elements, only the ones with no element placement
            // are available to put in the first part of the layout
            var allTargetStaticElementPlacements = targetLayout.ElementPlacements.Where(ep => (ep?.Element is ElementReference)).ToList();
            var visibleTargetStaticElementPlacements = allTargetStaticElementPlacements.Where(ep => ep.Visible).ToList();
            var hiddenTargetStaticElementPlacements = allTargetStaticElementPlacements.Where(ep => !ep.Visible).ToList();
            // Blank labels are only logged; the flow still goes ahead with them.
            if (allRefStaticElements.Where(element => element.TryGetAs<Button>(out Button button) && string.IsNullOrEmpty(button.Label)).Any())
            {
                errorLogAction("One or more blank buttons were found on the reference page.");
            }

            // Now make the flow element placement iterator out of the target layout's element placements. For layout operations
            // we have to create an element placement iterator early to compare against the existing element placements.

            var flowElementPlacements = GetElementPlacementIterator(targetLayout.ElementPlacements, false, rightToLeft, ep => ep?.Element is ElementReference);

            Page.PerformSaveTransaction(() =>
            {
                // Add all buttons from this layout that are static to the end of the new layout
                foreach (var elementPlacement in allRefStaticElementPlacements)
                {
                    // Reference buttons are added at the same position, span and visibility they
                    // have in this layout.
                    var operation = targetLayout.FactoryAddElementOperation(
                        (ElementReference)elementPlacement.Element,
                        elementPlacement.GridPosition, elementPlacement.GridSpan, elementPlacement.Visible, "");
                    operation.ExecuteAndInvert();
                    operation.Persist();
                }

                return true;
            });

            // Fill the target layout with ghost buttons to allow potential expandability and match the size of the last screen in the reference layout
            while (targetLayout.ElementPlacements.TotalRows < this.ElementPlacements.TotalRows)
            {
                targetLayout.AddGhostButtonScreen();
            }

            Page.PerformSaveTransaction(() =>
            {
                targetLayout.UpdateLastScreen();
                return true;
            });

            // Count "flowable" buttons in this layout and fill target layout with ghost buttons until
            // the capacity is past that number, also counting the navigation buttons in the ghost button
            // screens.

            var numberOfFlowableButtons = visibleTargetStaticElementPlacements.Count + // existing ref buttons in this layout
                                          hiddenTargetStaticElementPlacements.Count + // invisible buttons
                                          flowElementPlacements.Count; // blank ghost buttons in this layout

            // Cells per screen. In navigation mode two of them are taken off for the navigation
            // buttons.
            var layoutSettingsGridSgerace = targetLayout.PageLayoutSetting.GridDimension.Columns * targetLayout.PageLayoutSetting.GridDimension.Rows;
            var columnOrRowCountInGhostButtons = 0;
            if (navButtonElements)
            {
                // In button navigation mode, two cells per screen are taken by the navigation buttons.
                layoutSettingsGridSgerace -= 2;

                // Every screen after the first one needs room for a pair of navigation buttons.
                var buttonNavColumnsPerScreen = 2;
                // Rounds up, so a partial screen counts. With a 4 x 3 grid, 12 - 2 = 10 cells are
                // usable, so 23 flowable buttons need 3 screens. That reserves (3 - 1) * 2 = 4
                // extra cells for navigation.
                var numberOfScreensRequired = (int)Math.Ceiling((double)numberOfFlowableButtons / layoutSettingsGridSgerace);
                columnOrRowCountInGhostButtons = (numberOfScreensRequired - 1) * buttonNavColumnsPerScreen;
            }

            // Add screens of ghost buttons until there is room for all flowable buttons
            while (targetLayout.ElementPlacements.Count() <= numberOfFlowableButtons + columnOrRowCountInGhostButtons)
            {
                targetLayout.AddGhostButtonScreen();
            }

            // Now get an iterator for all the Ghost Buttons, which will be filled with the rest of the buttons
            var ghostElementIterator = GetElementPlacementIterator(targetLayout.ElementPlacements, false, rightToLeft, ep => ep?.Element is GhostButton);

            using (var iter = ghostElementIterator.GetEnumerator())
            {
                // If the transaction reports failure, the method returns here and the last-screen
                // update below is not run.
                if (!(Page.PerformSaveTransaction(() => // remove old ghostbuttons and rearrange this page's contents
                    {
                        // Set visible flowable buttons up to fill any holes in ghost button screen
                        foreach (var vep in visibleTargetStaticElementPlacements)
                        {
                            // When the ghost iterator runs out, the remaining placements are
                            // skipped, not placed. One enumerator is shared across all three
                            // loops, so visible buttons fill first, then hidden ones, then flowed
                            // ones.
                            if (iter.MoveNext() != true)
                                continue;
                            var operation = targetLayout.FactoryAddElementOperation(
                                (ElementReference)vep.Element,
                                iter.Current.GridPosition,
                                iter.Current.GridSpan, true, "");
                            operation.ExecuteAndInvert();
                            operation.Persist();
                        }

                        // Set invisible flowable buttons next
                        foreach (var isvep in hiddenTargetStaticElementPlacements)
                        {
                            if (iter.MoveNext() != true)
                                continue;
                            var operation = targetLayout.FactoryAddElementOperation(
                                (ElementReference)isvep.Element,
                                iter.Current.GridPosition,
                                iter.Current.GridSpan, false, "");
                            operation.ExecuteAndInvert();
                            operation.Persist();
                        }

                        // Set blank ghost buttons to flow existing reference buttons
                        foreach (var rep in flowElementPlacements)
                        {
                            if (iter.MoveNext() != true)
                                continue;
                            // The flow list was filtered on ElementReference, so this as-cast
                            // never yields null.
                            var operation = targetLayout.FactoryAddElementOperation(
                                rep.Element as ElementReference,
                                iter.Current.GridPosition,
                                iter.Current.GridSpan, rep.Visible, "");
                            operation.ExecuteAndInvert();
                            operation.Persist();
                        }

                        return true;
                    })))
                {
                    return;
                }

                Page.PerformSaveTransaction(() =>
                {
                    targetLayout.UpdateLastScreen();
                    return true;
                });
            }
        }

        public void __Util_RepositionFromLayoutMap(Page targetPage, List<Tuple<ElementPlacement, ElementPlacement>> labelMap, List<Tuple<ElementPlacement, ElementPlacement>> positionMap, Func<IElement, IElement, bool> elementContentEqualityComparer, Action<string> infoLogAction, Action<string> errorLogAction)
        {
            // layout lookup or creation:
            // Get a non-ghost layout matching the properties of this layout, if it exists
            // I know this is an invasive solution, but if there is one layout, as there is now in all cases,
            // the layout created is not useful. If it doesn't exist, then the page is fubar
            var targetLayout = targetPage.PageLayouts.FirstOrDefault(tpl => tpl.PageLayoutSetting.Equals(PageLayoutSetting));
            // Unlike the flow method, a missing target layout is only logged and skipped; nothing
            // is synthesized.
            if (targetLayout == null)
            {
                errorLogAction($"Target layout for page {targetPage.Title} does not exist for layout R: {PageLayoutSetting.GridDimension.Rows}, C: {PageLayoutSetting.GridDimension.Columns}, N: {PageLayoutSetting.UseButtonNavigation}. Skipping layout.");
                return;
            }

            Mode = PageSetMode.Edit;
            targetLayout.Mode = PageSetMode.Edit;

            // Scan page for elements not in the target page
            var extraTargetElements = positionMap.Where(t => t.Item1 == null && t.Item2 != null).Select(t => t.Item2.Element);
            // ToList takes the snapshot before the clear below removes these placements.
            // extraTargetElements itself is lazy and reads only positionMap.
            var extraTargetElementPlacements = targetLayout.ElementPlacements.Where(tep => extraTargetElements.Contains(tep.Element)).ToList();

            // Clear target layout
            Page.PerformSaveTransaction(() =>
            {
                IEditOperation operation;
                // ToList lets the loop remove placements without changing the collection it is
                // reading. Only ElementReference placements are removed, and ghosts stay.
                foreach (var targetElementPlacements in targetLayout.ElementPlacements.Where(ep => ep.Element is ElementReference).ToList())
                {
                    operation = targetLayout.FactoryRemoveElementOperation(
                        (ElementReference)targetElementPlacements.Element,
                        "");
                    operation.ExecuteAndInvert();
                    operation.Persist();
                }

                return true;
            });

            // Keeps a pair when either side holds an ElementReference. Pairs whose target side is
            // null are skipped below.
            var filteredLabelMap = labelMap.Where(t => (t.Item1 != null && t.Item1.Element is ElementReference) ||
                                                       (t.Item2 != null && t.Item2.Element is ElementReference));

            // Insert "lmap-added elements" in target layout edit ghost button directly
            // Step 1: Read positionMap, add shared elements in the same position (via positionMap) in the target page into the layout, except skip any missing elements (match pages by object)
            Page.PerformSaveTransaction(() =>
            {
                foreach (var mapPair in filteredLabelMap)
                {
                    if (mapPair.Item2 != null)
                    {
                        ElementReference targetElementReference;

                        // We're looking for an element in the target elements that matches the mapped sourceLayout element, or one provided in the target position map,
                        // as we need to use the target version of the page. (This will find the FIRST such element -- not the ordinal match. We are assuming only one page item
                        // exists that matches e.g. "Blank in app". There are other places in the app where that assumption is also made, so this is not on that's likely to
                        // break an application)
                        if (mapPair.Item1 == null)
                        {
                            // New element addition -- we need to take the target page's copy of the element and add it to the layout, not the source page's version of the element.
                            // it can be different in rare cases (e.g. button with captions does not have a caption)
                            targetElementReference = targetPage.Elements.OfType<ElementReference>().FirstOrDefault(reference => elementContentEqualityComparer(reference, mapPair.Item2?.Element));
                            if (targetElementReference == null)
                            {
                                errorLogAction("Could not find an added element in the label map. This should never happen.");
                                continue;
                            }
                        }
                        else
                        {
                            // Existing element move: find the target element at the source layout element placement position to move. This will be
                            // the correct copy of the element even if the element lies to the right of the centered element.
                            targetElementReference = positionMap.FirstOrDefault(t => t.Item1 != null && t.Item1.Equals(mapPair.Item1))?.Item2?.Element as ElementReference;
                            if (targetElementReference == null)
                            {
                                infoLogAction($"No target element found at position R {mapPair.Item1.GridPosition.Row} C {mapPair.Item1.GridPosition.Column}. Moving on.");
                                continue;
                            }
                        }

                        // Find the map label in the target page as the element in the edit operation. There's a bit of a journey here: if we find
                        // a match we need to use the *copy* of the element in the target page as the targetElementReference, assuming this is a target
                        // page add operation. It's important to do that to avoid losing fields that are different between the maps in the original
                        // labelMap's version of the element reference, but which should be updated where feasible.
                        var mapPositionTarget = ElementPlacements.FirstOrDefault(ep => ep.Element.Equals(mapPair.Item2.Element));
                        if (mapPositionTarget == null)
                        {
                            errorLogAction("Could not find map element " + mapPair.Item2.Element + " in modified page. This should never happen.");
                        }
                        else
                        {
                            // Makes sure the row exists before the add by appending ghost screens
                            // as needed.
                            EnsureEmptyGridPositionExists(targetLayout, mapPositionTarget.GridPosition);
                            var operation = targetLayout.FactoryAddElementOperation(targetElementReference, mapPositionTarget.GridPosition, GridSpan.Unit, mapPositionTarget.Visible, "");
                            operation.ExecuteAndInvert();
                            operation.Persist();
                        }
                    }
                }

                return true;
            });

            // Insert any remaining added target elements, either not added via labelMap or removed in the above process because their position overlaps another target element
            Page.PerformSaveTransaction(() =>
            {
                // Attempt to add extra elements, if there's no space, move the existing element to the end of the layout
                foreach (var extraTargetElementPlacement in extraTargetElementPlacements)
                {
                    // Is there an element in the way? If so, move it to the end of the list as an ignored button and continue
                    if (targetLayout.ElementPlacements.FirstOrDefault(tep => tep.GridPosition.Equals(extraTargetElementPlacement.GridPosition))?.Element is ElementReference)
                    {
                        // Fix drop target button placement
                        infoLogAction($"Position {extraTargetElementPlacement.GridPosition} occupied for ignored target element {extraTargetElementPlacement.Element}. Moving to the end.");

                        __Util_MoveElementToEnd(targetLayout, extraTargetElementPlacement);
                    }
                    else
                    { // Add the element via an edit operation
                        EnsureEmptyGridPositionExists(targetLayout, extraTargetElementPlacement.GridPosition);
                        var operation = targetLayout.FactoryAddElementOperation((ElementReference)extraTargetElementPlacement.Element, extraTargetElementPlacement.GridPosition, GridSpan.Unit, extraTargetElementPlacement.Visible, "");
                        operation.ExecuteAndInvert();
                        operation.Persist();
                    }
                }

                return true;
            });
        }

        #region Element Placement Commands
        // this provides a mapping from two different page layouts' element placements. The source element placement should be
        // from a different page, or null if it doesn't exist for a label in the target. Set mapLayout2 to be the target layout
        // to clarify the meaning of the position maps if you need to use these for updating data a layout at a time.
        // Use cases include preserving labels between dynamic pages as you modify them, or moving elements between different
        // labels as you move elements around in a layout. For the layout element application case, you would
        // create a position map first, then apply the position maps en masse so as not to lose data.
        public static List<Tuple<ElementPlacement, ElementPlacement>> __Util_CreateElementPlacementLabelMap(PageLayout mapLayout1, PageLayout mapLayout2, Func<IElement, IElement, bool> elementContentEqualityComparer, Func<IElement, bool> isBlankElement, Action<string> errorLogAction)
        {
            var mapList = new List<Tuple<ElementPlacement, ElementPlacement>>();
            // Returns null, not an empty list, when the settings differ or either page has blank
            // elements, so callers must check for null.
            if (mapLayout1.PageLayoutSetting.Equals(mapLayout2.PageLayoutSetting) != true)
            {
                errorLogAction("__Util_CreateElementPlacementLabelMap: PageLayoutSettings are different for input layout settings.");
                return null;
            }

            // Both iterators skip empty cells and run left to right. Blank elements are filtered
            // out before any comparison.
            var layout1Eps = GetElementPlacementIterator(mapLayout1.ElementPlacements, true, false, ep => ep?.Element is ElementReference && !isBlankElement(ep.Element)); // Get layout's source element placements
            var layout2Eps = GetElementPlacementIterator(mapLayout2.ElementPlacements, true, false, ep => ep?.Element is ElementReference && !isBlankElement(ep.Element)); // Get layout's target element placements

            // This checks every element on both pages, not just the placed ones, so a single blank
            // anywhere on either page cancels the map.
            var mapLayout1HasBlank = mapLayout1.Page.Elements.Any(e => (isBlankElement(e)) == true);
            var mapLayout2HasBlank = mapLayout2.Page.Elements.Any(e => (isBlankElement(e)) == true);
            if (mapLayout1HasBlank || mapLayout2HasBlank)
            {
                errorLogAction("__Util_CreateElementPlacementLabelMap: One of the map layouts contains one or more empty elements.");
                return null;
            }

            // Handle new elements in the nth placement (newly added?)
            // Also covers positions overrun into second copy of useful index, but old element didn't match label content
            var newElementsInTarget = layout2Eps.Where(mep => layout1Eps.Any(sep => elementContentEqualityComparer(sep.Element, mep.Element)) != true).Select( // Find all new labels added after all same-labels, set them into the mapList
                mep => new Tuple<ElementPlacement, ElementPlacement>(null, mep));
            mapList.AddRange(newElementsInTarget);

            var removedElementsInTarget = layout1Eps.Where(sep => layout2Eps.Any(mep => elementContentEqualityComparer(mep.Element, sep.Element)) != true).Select(
                sep => new Tuple<ElementPlacement, ElementPlacement>(sep, null));
            mapList.AddRange(removedElementsInTarget);

            // Now the final bit... match old labels with new but possibly different positions
            var sameElementsInModified = layout1Eps.Where(
                sep => layout2Eps.Any(mep => elementContentEqualityComparer(mep.Element, sep.Element))).Select(
                    sep => new Tuple<ElementPlacement, ElementPlacement>(sep, layout2Eps.First(mep => elementContentEqualityComparer(mep.Element, sep.Element))));
            mapList.AddRange(sameElementsInModified);


            return mapList;
        }

        // this provides a mapping from two different page layouts' element placements. The source element placement should be
        // from a different page, or null if it doesn't exist for a label in the target. Set mapLayout2 to be the target layout
        // to clarify the meaning of the position maps if you need to use these purely for updating data en masse.
        // Use cases include preserving positions between Any different dynamic layout.
        // Use cases include preserving labels between cells, so they stay in the same order (including movement types)
        // between layouts when going for source to target.
        public static List<Tuple<ElementPlacement, ElementPlacement>> __Util_CreateElementPlacementPositionMap(PageLayout mapLayout1, PageLayout mapLayout2, Action<string> errorLogAction)
        {
            var mapList = new List<Tuple<ElementPlacement, ElementPlacement>>();
            if (mapLayout1.PageLayoutSetting.Equals(mapLayout2.PageLayoutSetting) != true)
            {
                errorLogAction("__Util_CreateElementPlacementPositionMap: PageLayoutSettings are different for input layout settings.");
                return null;
            }
            var layout1Eps = GetElementPlacementIterator(mapLayout1.ElementPlacements, true, false, ep => ep?.Element is ElementReference); // Get layout's source element placements
            var layout2Eps = GetElementPlacementIterator(mapLayout2.ElementPlacements, true, false, ep => ep?.Element is ElementReference); // Get layout's target element placements

            // Find all new positions added at end of layouts
            var newPositionsInTarget = layout2Eps.Where(mep => layout1Eps.Any(sep => sep.GridPosition.Equals(mep.GridPosition)) != true).Select( // Find all positions only present in the target, set them into the mapList
                mep => new Tuple<ElementPlacement, ElementPlacement>(null, mep));
            mapList.AddRange(newPositionsInTarget);

            // Find all missing positions (old not in new)
            var missingPositionsInTarget = layout1Eps.Where(sep => layout2Eps.Any(mep => mep.GridPosition.Equals(sep.GridPosition)) != true).Select(
                sep => new Tuple<ElementPlacement, ElementPlacement>(sep, null));
            mapList.AddRange(missingPositionsInTarget);

            // Now the final bit... match old positions with the same positions in the new layout
            var samePositions = layout1Eps.Where(
                sep => layout2Eps.Any(mep => mep.GridPosition.Equals(sep.GridPosition))).Select(
                    sep => new Tuple<ElementPlacement, ElementPlacement>(sep, layout2Eps.First(mep => mep.GridPosition.Equals(sep.GridPosition))));
            mapList.AddRange(samePositions);

            return mapList;
        }

        /// <summary>
        /// Works in Edit mode and leaves the layout in Edit mode afterwards.
        /// </summary>
        public static void __Util_MoveElementToEnd(PageLayout layout, ElementPlacement elementPlacementToMove)
        {
            IEditOperation operation;
            layout.Mode = PageSetMode.Edit;

            // Remove any existing element first
            if (layout.ElementPlacements.Contains(elementPlacementToMove))
            {
                operation = layout.FactoryRemoveElementOperation(elementPlacementToMove.Element, "");
                operation.ExecuteAndInvert();
                operation.Persist();
            }

            var lastElementIterator = layout.ElementPlacements.GetIterator(new GridPosition(0, 0), new GridDimension(layout.ElementPlacements.Columns, layout.ElementPlacements.TotalRows), false, true);
            // Last throws when no ElementReference remains in the layout. The search runs in
            // left-to-right order, so "last" means the furthest cell in that order.
            var lastOccupiedElementPosition = lastElementIterator.Last(ep => ep.Element is ElementReference).GridPosition;
            // Wraps to the next row after the final column. With 4 columns, a last element at
            // column 3, row 2 moves to column 0, row 3.
            var newPositionToMoveElementTo = lastOccupiedElementPosition.Column == layout.PageLayoutSetting.GridDimension.Columns - 1
                ? new GridPosition(0, lastOccupiedElementPosition.Row + 1)
                : new GridPosition(lastOccupiedElementPosition.Column + 1, lastOccupiedElementPosition.Row);

            EnsureEmptyGridPositionExists(layout, newPositionToMoveElementTo);

            operation = layout.FactoryAddElementOperation(elementPlacementToMove.Element, newPositionToMoveElementTo, GridSpan.Unit, elementPlacementToMove.Visible, "");
            operation.ExecuteAndInvert();
            operation.Persist();
        }
        #endregion Element Placement Commands

        private static List<ElementPlacement> GetElementPlacementIterator(IReadOnlyGridCollection<ElementPlacement> sourceElementPlacements, bool skipEmpty, bool rightToLeft, Func<ElementPlacement, bool> filterFunc)
        {
            // Right-to-left starts at the rightmost column and passes a negated column count.
            // Returning a list lets callers enumerate the result repeatedly without re-running the
            // iterator.
            var startingGridPosition = rightToLeft ? new GridPosition(sourceElementPlacements.Columns - 1, 0) : new GridPosition(0, 0);
            var gridDimension = rightToLeft ? new GridDimension(-sourceElementPlacements.Columns, sourceElementPlacements.TotalRows) : new GridDimension(sourceElementPlacements.Columns, sourceElementPlacements.TotalRows);
            return sourceElementPlacements.GetIterator(startingGridPosition, gridDimension, skipEmpty, true).Where(filterFunc).ToList();
        }

        private static void EnsureEmptyGridPositionExists(PageLayout layout, GridPosition position)
        {
            // Adds ghost screens until the row index falls inside TotalRows (the last valid row is
            // TotalRows - 1). This relies on each added screen increasing TotalRows.
            while (position.Row > layout.ElementPlacements.TotalRows - 1)
            {
                layout.AddGhostButtonScreen();
            }
        }

        public static PageLayout Synthesize(PageLayoutSetting settings, PageLayout fromLayout)
        {
            if (settings.UseButtonNavigation)
            {
                // Navigation needs at least 2 rows and at least 3 cells. Smaller grids throw
                // ArgumentException, which also reaches the flow method through its Synthesize
                // call.
                if (settings.GridDimension.Rows < 2 || settings.GridDimension.Rows * settings.GridDimension.Columns < 3)
                {
                    throw new ArgumentException($"Attempt to synthesize impossible navigation button layout with {nameof(settings.GridDimension)} {settings.GridDimension}");
                }
            }
            // Calculate settings of using one page layout for another.
            // Create a page layout with the user's desired settings
            var result = new PageLayout();
            result.PageLayoutSetting = settings;
            result.Page = fromLayout.Page;
            result.Mode = PageSetMode.Use;

            var ignoredElementPlacements = new List<ElementPlacement>();
            var fromRows = fromLayout.PageLayoutSetting.GridDimension.Rows;
            var toRows = result.PageLayoutSetting.GridDimension.Rows;
            var toColumns = result.PageLayoutSetting.GridDimension.Columns;
            var resultCollection = result.GetGridCollection();
            if (result.PageLayoutSetting.UseButtonNavigation)
            {
                // i is the number of source screens, rounded up: with TotalRows 10 and 4 rows per
                // screen, i = 13 / 4 = 3. Every screen after the first (j = 1 and 2 here) gets a
                // scroll-up button, and none is added for a single-screen layout.
                for (int i = (fromLayout.ElementPlacements.TotalRows + fromLayout.PageLayoutSetting.GridDimension.Rows - 1) / fromLayout.PageLayoutSetting.GridDimension.Rows, j = 1; j < i; j++)
                {
                    var upButtonPlacement = ElementPlacement.Factory(ScrollingButton.ScrollUpButton, result.UpButtonPosition(j), true);
                    upButtonPlacement.__InternalSetPageLayout(result);
                    resultCollection.Add(upButtonPlacement, upButtonPlacement.GridPosition);
                }
            }
            foreach (var fromEp in fromLayout.ElementPlacements)
            {
                if (!(fromEp.Element is ElementReference elementReference))
                    continue;
                // calculate potential flip/compression/consolidation demands per page layout for elements we can fit within the bounds of the new setup
                // skip all other elements (a "ignore" bucket).
                var originalColumn = fromEp.GridPosition.Column;
                // Buttons starting beyond the target column count, or below the target row count
                // within their screen, are set aside and re-added after the screens are updated.
                if (originalColumn >= toColumns)
                {
                    // the element was out of bounds, don't switch it over
                    // it will go into the discard pile
                    ignoredElementPlacements.Add(fromEp);
                    continue;
                }
                // The original page column and row: different code paths according to layout requirements
                var originalPageIndex = fromEp.GridPosition.Row / fromRows; // 0,1,2,3...
                var originalRowWithinPage = fromEp.GridPosition.Row - (fromRows) * (originalPageIndex); // relative to page start (0) 0,1,2...
                if (originalRowWithinPage >= toRows)
                {
                    // the element was out of bounds, don't switch it over
                    // it will go into the discard pile
                    ignoredElementPlacements.Add(fromEp);
                    continue;
                }
                var resultRow = originalRowWithinPage + (toRows * originalPageIndex); // i.e. page 2 from new dims would have a differnet index
                var resultColumn = originalColumn; // columns are always the same

                // Spans are clipped to the target screen. A button at row 2 spanning 2 rows in a
                // 3-row target keeps 3 - 2 = 1 row, and columns are clipped the same way against
                // toColumns.
                int resultRowSpan = originalRowWithinPage + fromEp.GridSpan.RowSpan > toRows ? toRows - originalRowWithinPage : fromEp.GridSpan.RowSpan;
                int resultColumnSpan = fromEp.GridPosition.Column + fromEp.GridSpan.ColumnSpan > toColumns ? toColumns - fromEp.GridPosition.Column : fromEp.GridSpan.ColumnSpan;

                var originalRect = new GridRect(originalColumn, resultRow, resultColumnSpan, resultRowSpan);

                if (result.PageLayoutSetting.UseButtonNavigation)
                {
                    if (originalPageIndex > 0)
                    {
                        // We are on continuation pages - we need thereforth to check the buttons for overwriting the up button
                        var buttonNavUpButtonPosition = result.UpButtonPosition(originalPageIndex);
                        if (originalRect.Contains(buttonNavUpButtonPosition))
                        {
                            // If we overlap the up button, if the original grid reference position is not overlapping the button
                            // reduce the grid size to the largest part left after splitting around the button.
                            if (!originalRect.GridPosition.Equals(buttonNavUpButtonPosition))
                            {
                                // When the button spans the up-button cell but does not start on
                                // it, only the largest rectangle left after splitting around that
                                // cell is kept. A button that starts on the up-button cell is
                                // ignored and re-added after the screens are updated.
                                originalRect = GridRect.Divide(originalRect, buttonNavUpButtonPosition).OrderByDescending(gr => gr.GridSpan.Area).First();
                            }
                            else
                            {
                                // we can't use the position, so we ignore it.
                                ignoredElementPlacements.Add(fromEp);
                                continue;
                            }
                        }

                    }
                }

                var newEp = ElementPlacement.Factory(elementReference, originalRect.GridPosition, originalRect.GridSpan, fromEp.Visible);
                newEp.__InternalSetPageLayout(result);
                resultCollection.Add(newEp, newEp.GridPosition);
            }

            result.Mode = PageSetMode.Edit; // edit mode is needed for the edit operations on the new layout
            // Screens are updated before the ignored placements are added, so those are placed
            // into the updated screen structure. Those adds are executed but Persist is not called
            // on them here.
            new UpdateScreensOperation(result, null, "").ExecuteAndInvert();
            result.UpdateLastScreen();
            // Add all ignored buttons at their position on the corresponding page of the new layout
            foreach (var ignoredElementPlacement in ignoredElementPlacements)
            {
                var elementReference = ((ElementReference)(ignoredElementPlacement.Element));
                var originalRowWithinPage = ignoredElementPlacement.GridPosition.Row / fromRows;
                var newRow = ignoredElementPlacement.GridPosition.Row - (fromRows * originalRowWithinPage) + (toRows * originalRowWithinPage);
                var editOperation = result.FactoryAddElementOperation(elementReference, new GridPosition(ignoredElementPlacement.GridPosition.Column, newRow), ignoredElementPlacement.GridSpan, ignoredElementPlacement.Visible, "");
                editOperation.ExecuteAndInvert();
            }
            result.Mode = PageSetMode.Use;
            return result;
        }
        #endregion
    }
}
