/*
 * Keeps one grid element view model per grid position, mirroring a PageLayout's element
 * placements, and reports every change through the base class's mapped-collection added, removed
 * and moved notifications. Setting Source drops the old layout's subscriptions and view models. It
 * then subscribes to placement changes, to the layout's Mode and to the page set's
 * ButtonModeStateDelegateOwner, and builds view models only for the positions the current mode
 * shows. Later mode and owner changes add or drop view models so the dictionary matches what that
 * mode shows. Placement events are turned into the same dictionary edits and passed on, and
 * Dispose releases the subscriptions.
 */
using System.ComponentModel;
using Snap.Core.EntityModel;
using Snap.Core.Services;
using Snap.Core.ViewModels.Utilities;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Snap.Core.Common;


/// <summary>
/// Only positions held in _items are visible to readers, so an occupied position that has no view
/// model yet reads as absent and Get returns null for it.
/// </summary>
internal class GridElementViewModelCollection
    : NotifyMapppedCollectionChanged<GridElementViewModel, GridPosition>,
        IReadOnlyObservableMappedCollection<GridElementViewModel, GridPosition>,
        IDisposable
{
    /// <summary>
    /// Holds one view model for each position built so far. In Use mode it can hold fewer entries
    /// than the source has occupied positions.
    /// </summary>
    private readonly Dictionary<GridPosition, GridElementViewModel> _items;
    /// <summary>
    /// Called once for each view model the collection creates. GridPosition is set by this class
    /// right after each call, not by the factory.
    /// </summary>
    private readonly Func<ElementPlacement, GridElementViewModel> _viewModelFactory;
    private IDisposable _buttonModeStateDelegateSubscription;
    private IDisposable _elementPlacementsChangedSubscription;
    /// <summary>
    /// Cached copy of the layout's Mode. The PageLayoutMode setter reads the old value before
    /// overwriting it, so it can tell which transition is happening.
    /// </summary>
    private PageSetMode _pageLayoutMode;
    private IDisposable _pageSetModeSubscription;
    private PageLayout _sourcePageLayout;
    /// <summary>
    /// These are the property names handed to SafeWeakSubscribe. The handlers are PropertyChanged
    /// callbacks, so each name has to match the property the page set or layout raises.
    /// </summary>
    private const string _buttonModeStateDelegateOwner = "ButtonModeStateDelegateOwner";
    private const string _mode = "Mode";

    public GridElementViewModelCollection(
        Func<ElementPlacement, GridElementViewModel> viewModelFactory)
    {
        _items = new Dictionary<GridPosition, GridElementViewModel>();
        _viewModelFactory = viewModelFactory ?? throw new ArgumentNullException(nameof(viewModelFactory));
    }

    public PageLayout Source
    {
        get => _sourcePageLayout;
        set
        {
            // Teardown comes first, so listeners see the old content removed before any of the new
            // content is added. With a non-null previous source, all three subscriptions were
            // assigned by this same setter.
            if (_sourcePageLayout != null)
            {
                _elementPlacementsChangedSubscription?.Dispose();
                _elementPlacementsChangedSubscription = null;
                _pageSetModeSubscription.Dispose();
                _pageSetModeSubscription = null;
                _buttonModeStateDelegateSubscription.Dispose();
                _buttonModeStateDelegateSubscription = null;
                // Both lists are built from the unchanged dictionary before Clear, so the i-th
                // removed item pairs with the i-th removed position.
                var removedItems = _items.Select(kvp => kvp.Value).ToList();
                var removedItemPositions = _items.Select(kvp => kvp.Key).ToList();
                _items.Clear();
                // Listeners get a single removal notification covering the whole previous content.
                OnRemovedItems(removedItems, removedItemPositions);
            }

            _sourcePageLayout = value;

            if (_sourcePageLayout != null)
            {
                // All three subscriptions are weak, so they do not keep this collection alive
                // through the layout or page set.
                _elementPlacementsChangedSubscription =
                    _sourcePageLayout.ElementPlacements.WeakSubscribe(OnElementPlacementsChanged);
                _pageSetModeSubscription =
                    ((object)_sourcePageLayout).SafeWeakSubscribe<PageSetMode>(_mode, OnPageSetModeChanged);
                _buttonModeStateDelegateSubscription =
                    ((object)_sourcePageLayout.Page.PageSet).SafeWeakSubscribe<IButtonModeStateDelegateOwner>(_buttonModeStateDelegateOwner,
                        OnButtonModeStateDelegateOwnerChanged);
                // The field is written directly, skipping the PageLayoutMode setter, because that
                // setter would diff against the previous layout's mode and add or remove items
                // that belong to no layout.
                _pageLayoutMode = _sourcePageLayout.Mode;

                // Lazy initialization: Only create ElementPlacementViewModels for positions
                // that are currently visible based on the appropriate visibility filter
                Func<ElementPlacement, bool> initialVisibilityFilter = PageLayoutMode == PageSetMode.Use
                    ? (ElementPlacement ep) => ep != null && ep.IsVisibleForMode(PageLayoutMode)
                    : (ElementPlacement ep) => ep != null;

                // In Use, rows shown on the visible screens, capped at the grid's real height. For
                // example, 2 screens × 4 rows is 8, but with TotalRows 5 only rows 0–4 are
                // scanned. Other modes scan every row.
                var maxVisibleRows = PageLayoutMode != PageSetMode.Use
                    ? _sourcePageLayout.ElementPlacements.TotalRows
                    : Math.Min(
                    _sourcePageLayout.VisibleScreens * _sourcePageLayout.PageLayoutSetting.GridDimension.Rows,
                    _sourcePageLayout.ElementPlacements.TotalRows);
                // Scans a rectangle that starts at the top-left cell, spans every column and
                // covers maxVisibleRows rows, keeping only the positions that pass the filter.
                var positions = _sourcePageLayout.ElementPlacements
                    .GetPositions(initialVisibilityFilter,
                        new GridPosition(0, 0),
                        new GridDimension(_sourcePageLayout.ElementPlacements.Columns, maxVisibleRows))
                    .ToList();

                var addedElementPlacementViewModels = new List<GridElementViewModel>();

                foreach (var position in positions)
                {
                    var elementPlacement = _sourcePageLayout.ElementPlacements.Get(position);
                    var viewModel = _viewModelFactory(elementPlacement);
                    viewModel.GridPosition = position;
                    // The dictionary was just cleared or is still empty, so every scanned position
                    // is new and the indexer only adds.
                    _items[position] = viewModel;
                    addedElementPlacementViewModels.Add(viewModel);
                }


                // The view model list and the position list are filled in the same order, so the
                // base class can pair them by index.
                OnAddedItems(addedElementPlacementViewModels,
                    positions);
            }
        }
    }

    /// <summary>
    /// Setting a new mode reshapes _items. Any mode other than Use fills in every occupied position
    /// that is missing. Entering Use from a full-grid mode trims the view models that Use does not
    /// show. Going from VocabPlannerEdit to Use trims only part of the visible window. Any other
    /// change, such as Use to VocabPlannerEdit, only updates the cached value.
    /// </summary>
    private PageSetMode PageLayoutMode
    {
        get => _pageLayoutMode;
        set
        {
            // Repeated notifications of the same mode do nothing.
            if (_pageLayoutMode == value)
            {
                return;
            }

            var previousPageLayoutMode = _pageLayoutMode;
            _pageLayoutMode = value;

            if (_pageLayoutMode != PageSetMode.Use)
            {
                // Every occupied position in the grid, minus those that already have view models,
                // so no position is created twice.
                var nonVisiblePositions = _sourcePageLayout.ElementPlacements
                    .GetPositions(ep => ep != null)
                    .Except(_items.Keys)
                    .ToList();
                var addedElementPlacementViewModels = new List<GridElementViewModel>();
                foreach (var position in nonVisiblePositions)
                {
                    var elementPlacement = _sourcePageLayout.ElementPlacements.Get(position);
                    var viewModel = _viewModelFactory(elementPlacement);
                    viewModel.GridPosition = position;
                    _items[position] = viewModel;
                    addedElementPlacementViewModels.Add(viewModel);
                }

                OnAddedItems(
                    addedElementPlacementViewModels, nonVisiblePositions);
            }
            else if ((previousPageLayoutMode != PageSetMode.Use &&
                      previousPageLayoutMode != PageSetMode.VocabPlannerEdit))
            {
                // Entering Use from a full-grid mode removes two groups: occupied cells in the
                // visible window that Use hides, and every occupied cell below that window. For
                // example, with 2 screens of 4 rows and TotalRows 10, visibleRows is 8 and
                // remainingRows is 2, so rows 8 and 9 are removed entirely.
                var visibleRows = Math.Min(
                    _sourcePageLayout.VisibleScreens * _sourcePageLayout.PageLayoutSetting.GridDimension.Rows,
                    _sourcePageLayout.ElementPlacements.TotalRows);
                var totalRows = _sourcePageLayout.ElementPlacements.TotalRows;
                var remainingRows = totalRows - visibleRows;
                var removedPositionsInVisibleRowsEnum = _sourcePageLayout.ElementPlacements.GetPositions(
                    ep => ep != null && !ep.IsVisibleForMode(value),
                    new GridPosition(0, 0), new GridDimension(
                        _sourcePageLayout.ElementPlacements.Columns, visibleRows));
                var removedPositionsInRemainingRowsEnum = _sourcePageLayout.ElementPlacements.GetPositions(
                    ep => ep != null, new GridPosition(0, visibleRows),
                    new GridDimension(_sourcePageLayout.ElementPlacements.Columns, remainingRows));

                var removedPositions =
                    removedPositionsInVisibleRowsEnum.Concat(removedPositionsInRemainingRowsEnum).ToList();

                var removedItems = new List<GridElementViewModel>();
                foreach (var position in removedPositions)
                {
                    // The indexer throws if a position has no view model. This branch relies on
                    // the previous non-Use mode having filled in every occupied position.
                    var item = _items[position];
                    _items.Remove(position);
                    removedItems.Add(item);
                }

                OnRemovedItems(removedItems, removedPositions);
            }
            else if (previousPageLayoutMode == PageSetMode.VocabPlannerEdit && _pageLayoutMode == PageSetMode.Use)
            {
                // Only the visible window is considered here, and rows below it are left as they
                // are.
                var visibleRows = Math.Min(
                    _sourcePageLayout.VisibleScreens * _sourcePageLayout.PageLayoutSetting.GridDimension.Rows,
                    _sourcePageLayout.ElementPlacements.TotalRows);

                // Despite its name, this collects the occupied window cells that VocabPlannerEdit
                // hides.
                var visiblePositions = _sourcePageLayout.ElementPlacements.GetPositions(
                    ep => ep != null && !ep.IsVisibleForMode(previousPageLayoutMode),
                    new GridPosition(0, 0), new GridDimension(
                        _sourcePageLayout.ElementPlacements.Columns, visibleRows));

                // These are the window cells hidden in Use, minus those already hidden in
                // VocabPlannerEdit. Only this difference is removed.
                var nonVisiblePositions = _sourcePageLayout.ElementPlacements.GetPositions(
                    ep => ep != null && !ep.IsVisibleForMode(value),
                    new GridPosition(0, 0), new GridDimension(
                        _sourcePageLayout.ElementPlacements.Columns, visibleRows)).Except(visiblePositions)
                    .ToList();

                var removedItems = new List<GridElementViewModel>();
                foreach (var position in nonVisiblePositions)
                {
                    var item = _items[position];
                    _items.Remove(position);
                    removedItems.Add(item);
                }

                OnRemovedItems(removedItems, nonVisiblePositions);
            }
        }
    }

    /// <summary>
    /// Follows the standard dispose pattern. There is no finalizer, so SuppressFinalize has no
    /// effect beyond convention.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Yields view models in dictionary order, which is not row or column order.
    /// </summary>
    public IEnumerator<GridElementViewModel> GetEnumerator()
    {
        return _items.Values.GetEnumerator();
    }

    public int Count => _items.Count;

    public GridElementViewModel Get(GridPosition position)
    {
        if (_items.TryGetValue(position, out var viewModel))
        {
            return viewModel;
        }
        return null;
    }

    /// <summary>
    /// Evaluated lazily and keeps nulls, so the output lines up one-to-one with the input
    /// positions.
    /// </summary>
    public IEnumerable<GridElementViewModel> Get(IEnumerable<GridPosition> positions)
    {
        return positions.Select(Get);
    }

    /// <summary>
    /// Evaluated lazily over the live dictionary. Enumerating it while _items is being changed
    /// throws InvalidOperationException.
    /// </summary>
    public IEnumerable<GridPosition> GetPositions(Func<GridElementViewModel, bool> predicate)
    {
        return _items.Where(kvp => predicate(kvp.Value)).Select(kvp => kvp.Key);
    }


    /// <summary>
    /// Routes each placement change to the matching handler. Any action other than Removed, Moved
    /// or Added throws.
    /// </summary>
    private void OnElementPlacementsChanged(object sender,
        NotifyMappedCollectionChangedEventArgs<ElementPlacement, GridPosition> eventArgs)
    {
        if (eventArgs.Action == NotifyMappedCollectionChangedAction.Removed)
        {
            OnRemovedElementPlacements(eventArgs.RemovedItems, eventArgs.RemovedPositions);
        }
        else if (eventArgs.Action == NotifyMappedCollectionChangedAction.Moved)
        {
            OnMovedElementPlacements(eventArgs.MovedItems, eventArgs.FromPositions, eventArgs.ToPositions);
        }
        else if (eventArgs.Action == NotifyMappedCollectionChangedAction.Added)
        {
            OnAddedElementPlacements(eventArgs.AddedItems, eventArgs.AddedPositions);
        }
        else
        {
            throw new NotImplementedException();
        }
    }

    private void OnPageSetModeChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // Rereads Mode from the layout rather than the event args. The setter ignores a value that
        // has not changed.
        PageLayoutMode = _sourcePageLayout.Mode;
    }

    private void OnButtonModeStateDelegateOwnerChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // The owner only affects which cells Use shows, so other modes, which already hold the
        // full grid, ignore it.
        if (PageLayoutMode != PageSetMode.Use)
        {
            return;
        }

        // When the vocab planner is enabled, occupied cells in the visible window that Use now
        // hides lose their view models.
        if (_sourcePageLayout.Page.PageSet.VocabPlannerEnabled)
        {
            var visibleRows = Math.Min(
                _sourcePageLayout.VisibleScreens * _sourcePageLayout.PageLayoutSetting.GridDimension.Rows,
                _sourcePageLayout.ElementPlacements.TotalRows);
            var hiddenPositions = _sourcePageLayout.ElementPlacements
                .GetPositions(ep => ep != null && !ep.IsVisibleForMode(PageLayoutMode),
                    new GridPosition(0, 0), new GridDimension(
                        _sourcePageLayout.ElementPlacements.Columns, visibleRows)).ToList();

            var removedItems = new List<GridElementViewModel>();
            var removedPositions = new List<GridPosition>();
            foreach (var position in hiddenPositions)
            {
                // TryGetValue skips hidden cells that never had a view model, so only real
                // removals are reported.
                if (_items.TryGetValue(position, out var item))
                {
                    _items.Remove(position);
                    removedItems.Add(item);
                    removedPositions.Add(position);
                }
            }

            OnRemovedItems(removedItems, removedPositions);
        }
        else
        {
            // Lazy initialization: Only create ElementPlacementViewModels that should be visible
            var visibleElementPlacementPositions = _sourcePageLayout.ElementPlacements
                .GetPositions(ep => ep != null && ep.IsVisibleForMode(PageLayoutMode))
                .Except(_items.Keys)
                .ToList();

            // Unlike the initial build in Source, this scans every row rather than just the
            // visible window. Except means the loop below only adds new entries.
            var addedElementPlacementViewModels = new List<GridElementViewModel>();
            foreach (var position in visibleElementPlacementPositions)
            {
                var modelElementPlacement = _sourcePageLayout.ElementPlacements.Get(position);
                var viewModel = _viewModelFactory(modelElementPlacement);
                viewModel.GridPosition = position;
                _items[position] = viewModel;
                addedElementPlacementViewModels.Add(viewModel);
            }

            OnAddedItems(addedElementPlacementViewModels, visibleElementPlacementPositions);
        }
    }

    private void OnRemovedElementPlacements(IReadOnlyList<ElementPlacement> elementPlacements,
        IReadOnlyList<GridPosition> gridPositions)
    {
        // View models are looked up before removal. Positions without a view model are skipped.
        var removedPositions = gridPositions.Where(gp => _items.ContainsKey(gp)).ToList();
        // The view models are read before they are removed from _items, since they cannot be
        // looked up afterwards.
        var removedElementPlacementViewModels = removedPositions.Select(gp => _items[gp]).ToList();
        foreach (var gridPosition in removedPositions)
        {
            _items.Remove(gridPosition);
        }

        OnRemovedItems(removedElementPlacementViewModels, removedPositions);
    }

    private void OnMovedElementPlacements(IReadOnlyList<ElementPlacement> elementPlacements,
        IReadOnlyList<GridPosition> fromPositions, IReadOnlyList<GridPosition> toPositions)
    {
        // Every source position has to hold a view model, or the indexer throws. All entries are
        // removed before any are added back, so swaps work: for A to B and B to A, adding B first
        // would fail while B was still a key.
        var movedElementPlacementViewModels = fromPositions.Select(gp => _items[gp]).ToList();
        foreach (var gridPosition in fromPositions)
        {
            _items.Remove(gridPosition);
        }

        // The i-th destination receives the view model taken from the i-th source position.
        DualForEach(toPositions, movedElementPlacementViewModels,
            (gridPosition, elementPlacementViewModel) =>
            {
                elementPlacementViewModel.GridPosition = gridPosition;
                _items.Add(gridPosition, elementPlacementViewModel);
            });

        OnMovedItems(movedElementPlacementViewModels, fromPositions, toPositions);
    }

    private void OnAddedElementPlacements(IReadOnlyList<ElementPlacement> elementPlacements,
        IReadOnlyList<GridPosition> gridPositions)
    {
        var newElementPlacementViewModels = new List<GridElementViewModel>();
        var newGridPositions = new List<GridPosition>();
        // Every added placement gets a view model whatever the current mode. _items.Add throws if
        // that position already has one.
        DualForEach(elementPlacements, gridPositions,
            (elementPlacement, gridPosition) =>
            {
                var viewModel = _viewModelFactory(elementPlacement);
                viewModel.GridPosition = gridPosition;
                _items.Add(gridPosition, viewModel);
                newElementPlacementViewModels.Add(viewModel);
                newGridPositions.Add(gridPosition);
            });

        OnAddedItems(newElementPlacementViewModels, newGridPositions);
    }

    /// <summary>
    /// Releases all three subscriptions and also detaches OnElementPlacementsChanged directly from
    /// MappedCollectionChanged. The view models stay in _items, and no removal is reported.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _elementPlacementsChangedSubscription?.Dispose();
            _elementPlacementsChangedSubscription = null;
            _pageSetModeSubscription?.Dispose();
            _pageSetModeSubscription = null;
            _buttonModeStateDelegateSubscription?.Dispose();
            _buttonModeStateDelegateSubscription = null;
            if (_sourcePageLayout != null)
            {
                _sourcePageLayout.ElementPlacements.MappedCollectionChanged -= OnElementPlacementsChanged;
                _sourcePageLayout = null;
            }
        }
    }

    /// <summary>
    /// Calls action once for each pair, in order, and stops at the end of the shorter sequence. For
    /// example, with 3 placements and 2 positions, it calls action twice and the third placement is
    /// ignored.
    /// </summary>
    private static void DualForEach<T1, T2>(IEnumerable<T1> e1, IEnumerable<T2> e2, Action<T1, T2> action)
    {
        var e1Enumerator = e1.GetEnumerator();
        var e2Enumerator = e2.GetEnumerator();

        while (e1Enumerator.MoveNext() && e2Enumerator.MoveNext())
        {
            action(e1Enumerator.Current, e2Enumerator.Current);
        }
    }
}
