/*
 * Adds to PageLayout the undoable edits that put elements on the grid, take them off, move, resize
 * or hide them, plus a helper that lays out a message bar page. Each operation class subclasses
 * PageLayoutOperationBase and builds its work in FirstTimeExecuteAndInvert from smaller
 * operations, such as placement add/remove, property edits and BasicMoveOperation, handed in
 * sequence to ExecuteInvertAndAddOperation. Empty cells hold GhostButton placements: adding an
 * element takes over ghost cells, and removing one puts a ghost back. MessageBarLayoutHelper
 * empties the grid and rebuilds it, with the message window and the chosen command buttons on row
 * 0 and every other placement stacked in column 0 of the rows below, hidden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;

namespace Snap.Core.EntityModel;

public partial class PageLayout : IPersistable, INotifyPropertyChanged
{
    private static readonly OneToManyQuery<PageLayout, ElementPlacement> ElementPlacementsQuery = new OneToManyQuery<PageLayout, ElementPlacement>(layout => layout.ElementPlacements);

    private static readonly OneToManyQuery<PageLayout, ScanGroup> ScanGroupsQuery = new OneToManyQuery<PageLayout, ScanGroup>(p => p.ScanGroups);


    /// <summary>
    /// Orders rects by row ascending, then by left column ascending; for example (row 0, col 2)
    /// sorts before (row 1, col 0).
    /// </summary>
    public static IComparer<GridRect> GridRectComparerL2RT2B = new GridRectComparerL2RT2BImpl();

    /// <summary>
    /// Orders rects by row ascending, then by right edge (Column + ColumnSpan) descending. In one
    /// row, a rect at column 3 with span 1 (edge 4) sorts before one at column 0 with span 2 (edge
    /// 2). Rects sharing a right edge compare as equal even when their left columns differ.
    /// </summary>
    public static IComparer<GridRect> GridRectComparerR2LT2B = new GridRectComparerR2LT2BImpl();

    #region private classes

    private class GridRectComparerL2RT2BImpl : IComparer<GridRect>
    {
        public int Compare ( GridRect x, GridRect y )
        {
            return x.GridPosition.Row < y.GridPosition.Row ? - 1 :
                x.GridPosition.Row > y.GridPosition.Row ? 1 :
                x.GridPosition.Column < y.GridPosition.Column ? - 1 :
                x.GridPosition.Column > y.GridPosition.Column ? 1 :
                0;
        }
    }

    private class GridRectComparerR2LT2BImpl : IComparer<GridRect>
    {
        public int Compare ( GridRect x, GridRect y )
        {
            return x.GridPosition.Row < y.GridPosition.Row ? - 1 :
                x.GridPosition.Row > y.GridPosition.Row ? 1 :
                x.GridPosition.Column + x.GridSpan.ColumnSpan < y.GridPosition.Column + y.GridSpan.ColumnSpan ? 1 :
                x.GridPosition.Column + x.GridSpan.ColumnSpan > y.GridPosition.Column + y.GridSpan.ColumnSpan ? -1 :
                0;
        }
    }

    private class RemoveElementOperation : PageLayoutOperationBase
    {
        private readonly IElement _element;

        /// <summary>
        /// A PersistedElement is swapped for its ElementReference so that the reference comparison
        /// against placement elements in FirstTimeExecuteAndInvert can match.
        /// </summary>
        public RemoveElementOperation ( PageLayout pageLayout, IElement element, string descriptionKey )
            : base ( pageLayout, descriptionKey, null )
        {
            if ( element is PersistedElement persistedElement )
                element = persistedElement.ElementReference;
            _element = element;
        }

        protected override void FirstTimeExecuteAndInvert ()
        {
            // Only the first placement holding this exact element instance is removed; if none
            // holds it, no sub-operation is added and the operation does nothing.
            var ep = PageLayout.GetGridCollection ().FirstOrDefault ( p => p.Element == _element );
            if ( ep != null )
            {
                // The factory lambda receives the freed grid position and returns a GhostButton
                // placement, so the emptied cell is refilled with a ghost.
                var operation = new RemoveElementPlacementOperation ( PageLayout, ep.GridPosition, string.Empty, gp => PageLayout.FactoryGhostButtonElementPlacement ( gp, Snap.Core.DataModel.Impl.GhostButton.Instance ) );
                ExecuteInvertAndAddOperation ( operation );
            }
        }
    }

    private class AddElementOperation : PageLayoutOperationBase
    {
        private readonly IElement _element;
        private readonly GridPosition _gridPosition;
        private readonly GridSpan _gridSpan;
        private readonly bool _visible;

        public AddElementOperation ( PageLayout pageLayout, IElement element, GridPosition gridPosition,
                                         GridSpan gridSpan, bool visible, string descriptionKey )
            : base ( pageLayout, descriptionKey, null )
        {
            // Unwrapped for the same reason as in RemoveElementOperation: the stored placement
            // must hold the ElementReference, not the persisted wrapper.
            if ( element is PersistedElement persistedElement )
                element = persistedElement.ElementReference;
            _element = element;
            _gridPosition = gridPosition;
            _visible = visible;
            // Each span dimension is clamped to the grid; on a 4x3 grid a requested 6x2 span
            // becomes 4x2.
            var columns = gridSpan.ColumnSpan > PageLayout.PageLayoutSetting.GridDimension.Columns ? PageLayout.PageLayoutSetting.GridDimension.Columns : gridSpan.ColumnSpan;
            var rows = gridSpan.RowSpan > PageLayout.PageLayoutSetting.GridDimension.Rows ? PageLayout.PageLayoutSetting.GridDimension.Rows : gridSpan.RowSpan;
            // With button navigation on, a span that would cover the whole grid is shrunk by one
            // column, or by one row when the grid has only one column. So 4x3 on a 4x3 grid
            // becomes 3x3, and 1x3 on a 1x3 grid becomes 1x2.
            if ( PageLayout.PageLayoutSetting.UseButtonNavigation )
            {
                if ( columns == PageLayout.PageLayoutSetting.GridDimension.Columns )
                {
                    if ( rows == PageLayout.PageLayoutSetting.GridDimension.Rows )
                    {
                        if ( PageLayout.PageLayoutSetting.GridDimension.Columns > 1 )
                        {
                            columns = PageLayout.PageLayoutSetting.GridDimension.Columns - 1;
                        }
                        else
                        {
                            rows = PageLayout.PageLayoutSetting.GridDimension.Rows - 1;
                        }
                    }
                }
            }
            _gridSpan = new GridSpan ( columns, rows );
        }

        protected override void FirstTimeExecuteAndInvert ()
        {
            var gridCollection = PageLayout.GetGridCollection ();
            GridPosition gridPosition;
            // A single cell uses the requested position when it holds a ghost; otherwise it uses
            // the nearest ghost by squared distance. First() throws InvalidOperationException when
            // the grid has no ghost at all.
            if ( _gridSpan.Area == 1 )
            {
                if ( gridCollection.Get(_gridPosition)?.Element == Snap.Core.DataModel.Impl.GhostButton.Instance )
                {
                    gridPosition = _gridPosition;
                }
                else
                {
                    gridPosition = gridCollection.GetPositions ( ep => ep != null && ep.Element == Snap.Core.DataModel.Impl.GhostButton.Instance ).OrderBy ( gp => gp.DistanceSquared ( _gridPosition ) ).First ();
                }
            }
            else
            {
                // Multi-cell spans take the nearest ghost anchor whose whole rect is free; First()
                // throws when no anchor qualifies.
                gridPosition = GetGhostButtonPositionsWithSpace().First();
            }
            // Create new ElementPlacement from the information given to us.
            var elementPlacement = ElementPlacement.Factory ( _element, gridPosition, _gridSpan, _visible );
            // The new placement is tied to this layout before the add operation places it on the
            // grid.
            elementPlacement.__InternalSetPageLayout ( PageLayout );

            // Create an AddElementPlacement operation from the newly
            // created ElementPlacement that our caller can invert and
            // execute for us.
            var addOperation = new AddElementPlacementOperation ( PageLayout, elementPlacement, string.Empty );
            ExecuteInvertAndAddOperation ( addOperation );
        }

        /// <summary>
        /// Lazily yields ghost positions, nearest to the requested position first, at which a rect
        /// of _gridSpan anchored there passes GetScreen and covers only ghost cells. The HashSet
        /// lets each covered cell be checked in constant time.
        /// </summary>
        private IEnumerable<GridPosition> GetGhostButtonPositionsWithSpace ()
        {
            var gridCollection = PageLayout.GetGridCollection ();
            var ghostButtonPositions = new HashSet<GridPosition> ( gridCollection.GetPositions ( ep => ep?.Element == Snap.Core.DataModel.Impl.GhostButton.Instance ) );
            foreach ( var gp in ghostButtonPositions.OrderBy ( gp => gp.Distance ( _gridPosition ) ) )
            {
                var rect = new GridRect ( gp, _gridSpan );
                if ( PageLayout.GetScreen ( rect, out _ ) )
                {
                    if ( rect.All ( p => ghostButtonPositions.Contains ( p ) ) )
                        yield return gp;
                }
            }
        }
    }

    private class ElementPlacementVisibilityOperation : PageLayoutOperationBase
    {
        private readonly PropertyEditOperation<ElementPlacement> _visibilityOperation;

        public ElementPlacementVisibilityOperation ( PageLayout pageLayout, ElementPlacement elementPlacement, bool visible, string descriptionKey )
            : base ( pageLayout, descriptionKey, null )
        {
            // Built once in the constructor, so the edit targets the placement passed in, whatever
            // position it holds later.
            _visibilityOperation = new PropertyEditOperation<ElementPlacement> ( elementPlacement, ep => ep.Visible, visible, string.Empty );
        }

        protected override void FirstTimeExecuteAndInvert ()
        {
            ExecuteInvertAndAddOperation ( _visibilityOperation );
        }
    }

    private class ElementPlacementMoveOperation : PageLayoutOperationBase
    {
        private readonly BasicMoveOperation _basicMoveOperation;

        /// <summary>
        /// fromPositions and toPositions are parallel lists: entry i moves from fromPositions[i] to
        /// toPositions[i]. Unlike the other operations here, this one passes reservedPosition
        /// through to the base class.
        /// </summary>
        public ElementPlacementMoveOperation ( PageLayout pageLayout, IReadOnlyList<GridPosition> fromPositions, IReadOnlyList<GridPosition> toPositions, GridPosition? reservedPosition, string descriptionKey )
            : base ( pageLayout, descriptionKey, reservedPosition )
        {
            _basicMoveOperation = new BasicMoveOperation ( pageLayout, fromPositions, toPositions, string.Empty );
        }

        protected override void FirstTimeExecuteAndInvert ()
        {
            ExecuteInvertAndAddOperation ( _basicMoveOperation );
        }
    }

    private class ScrollDownButtonSwapOperation : PageLayoutOperationBase
    {
        private readonly GridPosition _itemPosition;
        private readonly GridPosition _scrollDownPosition;

        public ScrollDownButtonSwapOperation ( PageLayout pageLayout, GridPosition itemPosition, GridPosition scrollDownPosition, string descriptionKey )
            : base ( pageLayout, descriptionKey, null )
        {
            _itemPosition = itemPosition;
            _scrollDownPosition = scrollDownPosition;
        }

        protected override void FirstTimeExecuteAndInvert ()
        {
            // First a ghost placement is added at the scroll-down position; a single move then
            // exchanges the contents of the two positions. The paired lists send item to
            // scrollDown and scrollDown to item in one BasicMoveOperation.
            var ghostButtonElemPlacement = this.PageLayout.FactoryGhostButtonElementPlacement( this._scrollDownPosition, Snap.Core.DataModel.Impl.GhostButton.Instance );
            var addOperation = new AddElementPlacementOperation( this.PageLayout, ghostButtonElemPlacement, string.Empty );
            this.ExecuteInvertAndAddOperation( addOperation );
            var moveFromPositions = new List<GridPosition> { _itemPosition, _scrollDownPosition};
            var moveToPositions = new List<GridPosition> { _scrollDownPosition, _itemPosition };
            var moveOperation = new BasicMoveOperation( this.PageLayout, moveFromPositions, moveToPositions, string.Empty );
            this.ExecuteInvertAndAddOperation( moveOperation );
        }
    }

    private class ResizeElementPlacementOperation : PageLayoutOperationBase
    {
        private readonly IReadOnlyList<GridPosition> _addGhostButtonPositions;
        private readonly IReadOnlyList<GridPosition> _deleteGhostButtonPositions;
        private readonly IReadOnlyList<GridPosition> _moveFromPositions;
        private readonly IReadOnlyList<GridPosition> _moveToPositions;
        private readonly GridPosition _newGridPosition;
        private readonly GridSpan _newGridSpan;
        private readonly ElementPlacement _targetElementPlacement;
        private readonly GridPosition _targetGridPosition;

        public ResizeElementPlacementOperation ( PageLayout pageLayout, GridPosition targetGridPosition, GridPosition newGridPosition, GridSpan newGridSpan, IReadOnlyList<GridPosition> deleteGhostButtonPositions, IReadOnlyList<GridPosition> moveFromPositions, IReadOnlyList<GridPosition> moveToPositions, IReadOnlyList<GridPosition> addGhostButtonPositions, string descriptionKey )
            : base ( pageLayout, descriptionKey, null )
        {
            _targetGridPosition = targetGridPosition;
            // The target placement is looked up when the operation is constructed, not when it
            // executes, so the grid must hold it at targetGridPosition at construction time.
            _targetElementPlacement = pageLayout.ElementPlacements.Get ( _targetGridPosition );
            _newGridPosition = newGridPosition;
            _newGridSpan = newGridSpan;
            _deleteGhostButtonPositions = deleteGhostButtonPositions;
            _moveFromPositions = moveFromPositions;
            _moveToPositions = moveToPositions;
            _addGhostButtonPositions = addGhostButtonPositions;
        }

        /// <summary>
        /// The target leaves the grid first, and its position and span are edited while it is
        /// detached. It is added back only after the listed ghosts are deleted and the other
        /// placements are moved. Its new rect is therefore claimed only once those cells are
        /// cleared, and ghosts then fill the cells it vacated.
        /// </summary>
        protected override void FirstTimeExecuteAndInvert ()
        {
            ExecuteInvertAndAddOperation ( new RemoveElementPlacementOperation ( PageLayout, _targetGridPosition, string.Empty, null ) );
            ExecuteInvertAndAddOperation ( new PropertyEditOperation<ElementPlacement>( _targetElementPlacement, ep => ep.GridPosition, _newGridPosition, string.Empty ) );
            ExecuteInvertAndAddOperation ( new PropertyEditOperation<ElementPlacement>( _targetElementPlacement, ep => ep.GridSpan, _newGridSpan, string.Empty ) );
            foreach ( var deleteGhostButtonPosition in _deleteGhostButtonPositions )
                ExecuteInvertAndAddOperation ( new RemoveElementPlacementOperation ( PageLayout, deleteGhostButtonPosition, string.Empty, null ) );
            ExecuteInvertAndAddOperation ( new BasicMoveOperation ( PageLayout, _moveFromPositions, _moveToPositions, string.Empty ) );
            ExecuteInvertAndAddOperation ( new AddElementPlacementOperation ( PageLayout, _targetElementPlacement, string.Empty ) );
            foreach ( var addGhostButtonPosition in _addGhostButtonPositions )
                ExecuteInvertAndAddOperation ( new AddElementPlacementOperation ( PageLayout, PageLayout.FactoryGhostButtonElementPlacement ( addGhostButtonPosition, Snap.Core.DataModel.Impl.GhostButton.Instance ), string.Empty ) );
        }
    }

    #endregion

    #region MessageBar Members
    /// <summary>
    /// Two unchecked casts: this throws InvalidCastException if the placement's element is not an
    /// ElementReference or the referenced element is not a Button.
    /// </summary>
    internal static Button GetElementReferenceButton(ElementPlacement ep ) => ( Button ) ( ( ElementReference ) ep.Element ).Element;
    public static class MessageBarLayoutHelper
    {
        /// <summary>
        /// Membership set over the command types in Page.MessageBarLeftToRightOrder, used for quick
        /// "is this a message bar command" checks.
        /// </summary>
        private static readonly HashSet<Type> MessageBarCommandTypes = new HashSet<Type> ( Page.MessageBarLeftToRightOrder );

        /// <summary>
        /// Matches on exact runtime type (GetType equality), so a subclass of commandType does not
        /// count. Placements without a button are skipped, and the first match in iterator order
        /// wins.
        /// </summary>
        private static ElementPlacement GetElementPlacementWithCommandType ( PageLayout pageLayout, Type commandType )
        {
            return pageLayout.GetGridCollection ().GetIterator ().FirstOrDefault ( ep =>
            {
                var button = ep.GetButton ();
                if ( button == null ) return false;
                return button.CommandSequence.Commands.Any ( command => command.GetType () == commandType );
            } );
        }

        /// <summary>
        /// Yields count positions in row-major order, wrapping to column 0 of the next row once col
        /// reaches columns. Starting at (2,0) with 3 columns and a count of 4 gives (2,0), (0,1),
        /// (1,1), (2,1); with 1 column, every position lands in column 0 of successive rows.
        /// </summary>
        private static IEnumerable<GridPosition> SerialGridPositions ( GridPosition firstPosition, int columns, int count )
        {
            var col = firstPosition.Column;
            var row = firstPosition.Row;
            while ( count-- > 0 )
            {
                if ( col >= columns )
                {
                    col = 0;
                    row++;
                }
                yield return new GridPosition ( col, row );
                col++;
            }
        }

        private static bool PlaceItem ( ElementPlacement elementPlacement, GridPosition gridPosition )
        {
            return PlaceItem ( elementPlacement, gridPosition, GridSpan.Unit );
        }

        /// <summary>
        /// Writes the position and span directly and adds the placement to the grid collection, so
        /// the caller must already have removed it from its old cell. Returns true only for
        /// ElementReference elements whose position or span actually changed.
        /// </summary>
        private static bool PlaceItem ( ElementPlacement elementPlacement, GridPosition gridPosition, GridSpan gridSpan )
        {
            var oldGridPosition = elementPlacement.GridPosition;
            var oldGridSpan = elementPlacement.GridSpan;
            elementPlacement.__InternalSetGridPosition ( gridPosition );
            elementPlacement.__InternalSetGridSpan ( gridSpan );
            elementPlacement.PageLayout.GetGridCollection ().Add ( elementPlacement, gridPosition );
            return
                elementPlacement.Element is ElementReference && (
                    !oldGridPosition.Equals ( gridPosition ) || !oldGridSpan.Equals ( gridSpan )
                );
        }

        /// <summary>
        /// Makes each ElementReference placement visible exactly when it sits on row 0, and reports
        /// whether any flag was flipped.
        /// </summary>
        private static bool UpdateMessageBarElementPlacementVisibilities ( PageLayout pageLayout )
        {
            var layoutChanged = false;
            foreach ( var ep in pageLayout.GetGridCollection ().GetIterator ().Where ( ep => ep.Element is ElementReference ) )
            {
                var visible = ep.GridPosition.Row == 0;
                if ( ep.Visible != visible )
                {
                    ep.__InternalSetVisible ( visible );
                    layoutChanged = true;
                }
            }
            return layoutChanged;
        }


        /// <summary>
        /// Collects, from visible placements only, the first message bar command type found in each
        /// referenced button's command sequence. Elements that are not ElementReferences to Buttons
        /// add nothing.
        /// </summary>
        public static HashSet<Type> GetEnabledMessageBarCommandTypesBasedOnVisibility ( PageLayout pageLayout )
        {
            var commandStatusInMessageBar = new HashSet<Type>();
            foreach ( var ep in pageLayout.GetGridCollection () )
            {
                if ( ! ep.Visible )
                    continue;
                var button = ( ep.Element as ElementReference )?.Element as Button;
                var commandHandlerType = button == null ? null : button.CommandSequence.Commands.Select( commandHandler => commandHandler.GetType () ).FirstOrDefault( type => MessageBarCommandTypes.Contains(type));
                if ( commandHandlerType != null )
                    commandStatusInMessageBar.Add ( commandHandlerType );
            }
            return commandStatusInMessageBar;
        }

        private static bool UpdateLayoutForMessageBar ( PageLayout pageLayout, HashSet<Type> enabledCommandHandlerTypes )
        {
            var gridCollection = pageLayout.GetGridCollection ();
            var columns = pageLayout.PageLayoutSetting.GridDimension.Columns;
            // The layout is switched to PageSetMode.Use for the rebuild, and the saved mode is
            // restored after the transaction returns.
            var mode = pageLayout.Mode;
            pageLayout.Mode = PageSetMode.Use;
            var changed = gridCollection.PerformTransaction ( () =>
            {
                var layoutChanged = false;

                // Indexes message bar entities by their command type,
                // and separates out unused message bar items (from the current page)
                // whose type we'll need to construct.
                var indexedElementPlacements = new Dictionary<Type, ElementPlacement> ();
                // Message bar command types that have no placement on the grid but do have a
                // matching button on the page are queued here, so a placement can be created for
                // them later.
                var buttonsToConstruct = new List<Tuple<Type, Button>> ();
                foreach ( var messageBarCommandType in MessageBarCommandTypes )
                {
                    var elementPlacement = GetElementPlacementWithCommandType(pageLayout, messageBarCommandType );
                    if ( elementPlacement == null )
                    {
                        // This message bar command type is already missing, see if the page has a good one for us.
                        var button = pageLayout.Page.Buttons.FirstOrDefault( b => b.CommandSequence.Commands.Any( cmd => cmd.GetType () == messageBarCommandType ) );
                        if ( button != null )
                            buttonsToConstruct.Add ( new Tuple<Type, Button> ( messageBarCommandType, button ) );
                    }
                    else
                    {
                        indexedElementPlacements.Add ( messageBarCommandType, elementPlacement );
                    }
                }

                // Clears out the grid.  All it needs to start with is a pre-existing set of
                // MessageWindow ElementPlacements.

                gridCollection.Remove ( indexedElementPlacements.Values.Select ( ep => ep.GridPosition ) );
                // Requires a MessageWindow placement in the grid; the next line dereferences it
                // without a null check.
                var messageWindowPlacement = gridCollection.GetIterator().Where( ep => ep.Element.ElementType == ElementType.MessageWindow ).FirstOrDefault ();
                gridCollection.Remove ( messageWindowPlacement.GridPosition );
                // After this removal the grid is empty. allElementPlacements holds every placement
                // that is neither an indexed command placement nor the message window, in iterator
                // order.
                var allElementPlacements = gridCollection.GetIterator ().ToList ();
                gridCollection.Remove ( allElementPlacements.Select ( elementPlacement => elementPlacement.GridPosition ) );

                // Decides which command message types to use based on the grid width.

                var potentialSpeakMessageWidth = columns - Page.MinMessageWindowWidth;
                IReadOnlyList<Type> commandMessageTypes;
                // With no spare width, no command button goes on row 0. All command types join the
                // overflow, and the message window itself is appended to the stacked placements
                // below.
                if ( potentialSpeakMessageWidth <= 0 )
                {
                    // If there's no room, we don't fit message command buttons.
                    commandMessageTypes = Page.MessageBarLeftToRightOrder;
                    allElementPlacements.Add ( messageWindowPlacement );
                }
                else
                {
                    // Picks enabled types in priority order, up to the spare width; the other
                    // types, in left-to-right order, go to the overflow rows.
                    var typesToUse = new HashSet<Type> ( Page.MessageBarPriorityOrder.Where( t => enabledCommandHandlerTypes.Contains(t)).Take( potentialSpeakMessageWidth ) );
                    commandMessageTypes = Page.MessageBarLeftToRightOrder.Where( type => ! typesToUse.Contains( type ) ).ToList();
                    // The window spans the columns not taken by chosen buttons; 6 columns with 3
                    // chosen types gives a span of 3. The span is computed before
                    // SpeakMessageWindow is removed from the set, so it still counts.
                    var gridSpan = new GridSpan ( columns - typesToUse.Count, 1 );
                    GridPosition gridPosition;
                    // Example with 6 columns and chosen types {SpeakMessageWindow, A, B}: Speak
                    // goes to column 0, the window spans columns 1–3, and col starts at 4, putting
                    // A at 4 and B at 5. Without Speak, the window starts at 0 and the three
                    // buttons take columns 3–5.
                    if ( typesToUse.Remove ( typeof ( SpeakMessageWindow ) ) )
                    {
                        // If it's there in the first place, it goes in the first slot, followed right away by the MessageWindow.
                        if ( indexedElementPlacements.TryGetValue ( typeof ( SpeakMessageWindow ), out var elementPlacement ) )
                            layoutChanged |= PlaceItem ( elementPlacement, new GridPosition ( 0, 0 ) );
                        gridPosition = new GridPosition(1, 0);
                    }
                    else
                    {
                        gridPosition = new GridPosition ( 0, 0 );
                    }
                    var col = gridPosition.Column + gridSpan.ColumnSpan;
                    foreach (var messageType in Page.MessageBarLeftToRightOrder.Where(typesToUse.Contains))
                        if ( indexedElementPlacements.TryGetValue ( messageType, out var elementPlacement ) )
                            layoutChanged |= PlaceItem(elementPlacement, new GridPosition ( col++, 0 ));
                    layoutChanged |= PlaceItem ( messageWindowPlacement, gridPosition, gridSpan );
                }

                // Determines and places the remaining elements.
                var remainingElementPlacements = commandMessageTypes.Where ( indexedElementPlacements.ContainsKey )
                    .Select ( type => indexedElementPlacements[type] )
                    .Concat ( allElementPlacements )
                    .ToList ();
                // A single column from row 1 down, one slot for each overflow placement and each
                // button still to construct.
                var gridPositions = SerialGridPositions ( new GridPosition(0, 1), 1, remainingElementPlacements.Count + buttonsToConstruct.Count );
                var remainingElementPlacementEnumerator = remainingElementPlacements.GetEnumerator ();
                var buttonsToConstructEnumerator = buttonsToConstruct.GetEnumerator ();
                // Existing placements fill the first slots and new placements for the queued page
                // buttons take the rest. The new ones are created with visible set to false, and
                // any non-null result counts as a change.
                foreach ( var gridPosition in gridPositions )
                {
                    if ( remainingElementPlacementEnumerator.MoveNext () )
                    {
                        var ep = remainingElementPlacementEnumerator.Current;
                        layoutChanged |= PlaceItem(ep, gridPosition);
                    }
                    else if ( buttonsToConstructEnumerator.MoveNext () )
                    {
                        var tuple = buttonsToConstructEnumerator.Current;
                        var button = tuple.Item2;
                        layoutChanged |= pageLayout.FactoryElementPlacement ( button, gridPosition, false ) != null;
                    }
                }
                // The enumerators are taken manually so that two sources can feed one loop, which
                // is why they are disposed explicitly here.
                remainingElementPlacementEnumerator.Dispose();
                buttonsToConstructEnumerator.Dispose ();

                // The row-0 visibility pass runs last so that it sees final positions, hiding
                // everything placed below row 0.
                layoutChanged |= UpdateMessageBarElementPlacementVisibilities ( pageLayout );
                return layoutChanged;
            });
            pageLayout.Mode = mode;
            return changed;
        }

        public static PageLayout FactoryMessageBarPageLayout ( Page messageBarPage, PageLayoutSetting pageLayoutSetting )
        {
            // A page without elements gets the bare layout from FactoryPageLayout, with no message
            // bar arrangement.
            var pageLayout = messageBarPage.FactoryPageLayout ( pageLayoutSetting );
            if ( messageBarPage.Elements.Count == 0 )
                return pageLayout;

            var elements = messageBarPage.Elements.ToList ();
            // The elements first go down in page order, row-major across the configured column
            // count and visible; Zip pairs each element with one position, since both sequences
            // have the same length.
            var gridPositions = SerialGridPositions ( new GridPosition ( 0, 0 ), pageLayoutSetting.GridDimension.Columns, elements.Count );
            foreach ( var tuple in elements.Zip ( gridPositions, ( element, position ) => new Tuple<IElement, GridPosition> ( element, position ) ) )
            {
                var element = tuple.Item1;
                var gridPosition = tuple.Item2;
                pageLayout.FactoryElementPlacement( element, gridPosition, true);
            }

            // In addition to creating a pageLayout with the elements on the message bar page,
            // we set it up to behave like any message bar pageLayout, automatically replacing items
            // based on the number of grid columns.
            UpdateLayoutForMessageBar ( pageLayout, new HashSet<Type> ( MessageBarCommandTypes ) );
            // UpdateLayoutForMessageBar is given every message bar command type as enabled, so on
            // a fresh layout the choice of row-0 buttons depends only on priority order and grid
            // width, not on current visibility.
            return pageLayout;
        }

    }
    #endregion
}
