/*
 * Presents a list of grid items as a vertical stack of screens. The layout synthesizer places the
 * items into cells sized by GridRect's column and row span. The screen count follows from the
 * highest row used, and the scroll commands move ScreenIndex between screens. Layout is recomputed
 * whenever GridRect changes, and whenever the source changes if the source raises
 * CollectionChanged. UpdateFrames then works out the height of one screen from the layout values
 * and hands it to each laid-out item, while accessibility exposes only the active items that lie
 * wholly on the current screen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Content;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Common;

public class ScrollableGridPageViewModel : SnapViewModelBase,
                                  IGridItem,
                                  IDisposable,
                                  IGridItemCollection
{
    private readonly IGridItemLayoutSynthesizer _layoutSynthesizer;

    private readonly Action<PageUiState, PageType> _notifyPageUiStateChanged;
    private GridRect                               _gridRect;

    /// <summary>
    /// The cast selects the IEnumerable overload. The collection keeps its change notifications
    /// because that constructor checks for INotifyCollectionChanged at run time.
    /// </summary>
    public ScrollableGridPageViewModel(ReadOnlyObservableCollection<IGridItem> gridItemsSource,
                                       IGridItemLayoutSynthesizer               layoutSynthesizer,
                                       NavigationType                           navigationType,
                                       Action<PageUiState, PageType>            notifyPageUiStateChanged) : this(
        (IEnumerable<IGridItem>)gridItemsSource,
        layoutSynthesizer,
        navigationType,
        notifyPageUiStateChanged)
    {
    }

    public ScrollableGridPageViewModel(IEnumerable<IGridItem>        gridItemsSource,
                                       IGridItemLayoutSynthesizer    layoutSynthesizer,
                                       NavigationType                navigationType,
                                       Action<PageUiState, PageType> notifyPageUiStateChanged)
    {
        GridItemsSource           = gridItemsSource;
        _layoutSynthesizer        = layoutSynthesizer;
        NavigationType            = navigationType;
        _notifyPageUiStateChanged = notifyPageUiStateChanged;

        // Only a source that raises CollectionChanged gets an automatic relayout. The constructor
        // itself lays nothing out, so LaidOutGridItems stays null until GridRect is first set to a
        // new value or a collection change arrives.
        if (GridItemsSource is INotifyCollectionChanged observableCollection)
        {
            observableCollection.CollectionChanged += OnGridItemsChanged;
        }

        // Both commands step ScreenIndex by one through its private setter, and that setter raises
        // change notifications for the same CanScrollUp and CanScrollDown values the commands
        // test.
        ScrollUpCommand = new MvxCommand(() => ScreenIndex--, () => CanScrollUp);

        ScrollDownCommand = new MvxCommand(() => ScreenIndex++, () => CanScrollDown);
    }

    public IEnumerable<IGridItem> GridItemsSource { get; }

    public IEnumerable<IGridItem> LaidOutGridItems
    {
        get => _laidOutGridItems;
        private set
        {
            if (Equals(_laidOutGridItems, value))
            {
                return;
            }

            _laidOutGridItems = value;
            RaisePropertyChanged(nameof(LaidOutGridItems));
        }
    }

    public int NumScreens
    {
        get => _numScreens;
        private set
        {
            // CanScrollDown and ContentHeight are computed from this value, so their notifications
            // are raised with it.
            if (_numScreens == value)
                return;

            _numScreens = value;
            RaisePropertyChanged(nameof(CanScrollDown));
            RaisePropertyChanged(nameof(ContentHeight));
            RaisePropertyChanged(nameof(NumScreens));
        }
    }

    public int ScreenIndex
    {
        get => _screenIndex;
        private set
        {
            if (_screenIndex == value)
            {
                return;
            }

            _screenIndex = value;
            RaisePropertyChanged(nameof(CanScrollUp));
            RaisePropertyChanged(nameof(CanScrollDown));
            RaisePropertyChanged(nameof(ScreenIndex));
        }
    }

    public bool CanScrollUp   => ScreenIndex > 0;
    /// <summary>
    /// With NumScreens 3, scrolling down is possible from screens 0 and 1. Before any layout
    /// NumScreens is 0, so 0 &lt; -1 is false and both directions are disabled.
    /// </summary>
    public bool CanScrollDown => ScreenIndex < NumScreens - 1;

    public IMvxCommand ScrollUpCommand   { get; }
    public IMvxCommand ScrollDownCommand { get; }

    public NavigationType NavigationType { get; }

    public float HeightPerScreen
    {
        get => _heightPerScreen;
        private set
        {
            if (_heightPerScreen == value)
            {
                return;
            }

            _heightPerScreen = value;
            RaisePropertyChanged(nameof(ContentHeight));
            RaisePropertyChanged(nameof(HeightPerScreen));
        }
    }

    /// <summary>
    /// Total height of all screens. For example, HeightPerScreen 435 and 3 screens give 1305.
    /// </summary>
    public float ContentHeight => HeightPerScreen * NumScreens;

    /// <summary>
    /// This property has no setter and is not assigned in the constructor, so it keeps its default
    /// value.
    /// </summary>
    public BritezaAccessRect AccessibilityBounds { get; }

    /// <summary>
    /// The page reports itself as Inactive, and its items reach the model through
    /// BuildAccessibilityModel instead.
    /// </summary>
    public AccessibilityState AccessibilityState => AccessibilityState.Inactive;

    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        // This needs an existing layout: before the first layout LaidOutGridItems is null, and the
        // LINQ Where call throws on a null source.
        model.AddRange(GetCurrentlyVisibleActiveAccessibleItems());
    }

    public void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
    }

    /// <summary>
    /// No cue is played; finished is called at once so a caller waiting for completion can
    /// continue.
    /// </summary>
    public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
    {
        if (finished != null)
        {
            finished();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private IEnumerable<IGridItem> _laidOutGridItems;
    private int                    _numScreens;
    private int                    _screenIndex;
    private float                  _heightPerScreen;
    private BritezaRect                _frame;

    public GridRect GridRect
    {
        get => _gridRect;
        set
        {
            // A value counted as equal by either the default comparer or GridRect.Equals is
            // ignored, which also skips the relayout below.
            if (EqualityComparer<GridRect>.Default.Equals(_gridRect, value))
            {
                return;
            }

            if (_gridRect.Equals(value))
            {
                return;
            }

            _gridRect = value;
            RaisePropertyChanged(nameof(GridRect));

            // A changed column or row span changes both the cell placement and the screen count.
            UpdateLayout();
        }
    }

    public BritezaRect Frame
    {
        get => _frame;
        set
        {
            // Frame is only stored and announced; unlike GridRect, it does not trigger a layout.
            if (EqualityComparer<BritezaRect>.Default.Equals(_frame, value))
            {
                return;
            }

            _frame = value;
            RaisePropertyChanged(nameof(Frame));
        }
    }

    public void UpdateFrames(IGridLayoutValues layoutValues)
    {
        // Until a layout exists, HeightPerScreen keeps its previous value and no item frames are
        // touched.
        if (LaidOutGridItems == null)
        {
            return;
        }

        // This is the non-cell height of one screen: the top offset, the RowSpan - 1 gaps between
        // rows, and the final margin. For example, Offset.Y 10, RowSpan 4, Margin 5 and
        // FinalMargin.Height 10 give 10 + 15 + 10 = 35.
        var size = layoutValues.Offset.Y + ((_gridRect.GridSpan.RowSpan - 1)*layoutValues.Margin) +
                   layoutValues.FinalMargin.Height;

        // Continuing the example, a NominalSize.Height of 100 gives 35 + 4 * 100 = 435 per screen.
        HeightPerScreen = size + (_gridRect.GridSpan.RowSpan*layoutValues.NominalSize.Height);

        foreach (var gridItem in LaidOutGridItems)
        {
            // Each item receives the rows per screen and the screen height, so it can place itself
            // on the screen its row falls in.
            gridItem.UpdateFrame(layoutValues, _gridRect.GridSpan.RowSpan, HeightPerScreen);
        }
    }

    public void NotifyPageUiStateChanged(PageUiState state, PageType pageType)
    {
        // The callback supplied at construction receives the call; a null callback makes this a
        // no-op.
        _notifyPageUiStateChanged?.Invoke(state, pageType);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (GridItemsSource is INotifyCollectionChanged observableCollection)
            {
                // This removes the handler attached in the constructor, so the source's event no
                // longer references this instance.
                observableCollection.CollectionChanged -= OnGridItemsChanged;
            }
        }
    }

    /// <summary>
    /// The event arguments are not inspected: every kind of change, from a single add to a reset,
    /// causes a full relayout.
    /// </summary>
    protected void OnGridItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateLayout();
    }

    /// <summary>
    /// The steps run in order because each reads the one before: the items decide NumScreens, and
    /// NumScreens decides the clamp.
    /// </summary>
    private void UpdateLayout()
    {
        // The last argument is true for every navigation type except Swipe.
        LaidOutGridItems = _layoutSynthesizer.LayoutGridItems(GridItemsSource, new GridDimension(_gridRect.GridSpan.ColumnSpan, _gridRect.GridSpan.RowSpan), NavigationType != NavigationType.Swipe);
        // A screen holds RowSpan rows, so the highest row decides the count. For example, RowSpan
        // 4 and a highest row of 9 give 9 / 4 + 1 = 3 screens. An empty layout counts as one
        // screen, and a RowSpan of 0 throws on division.
        NumScreens = (LaidOutGridItems.Select(item => item.GridRect.GridPosition.Row).DefaultIfEmpty(0).Max() / _gridRect.GridSpan.RowSpan) + 1;

        // This keeps the index on an existing screen when the count shrinks. For example, on
        // screen 2 of 3, removals that leave 2 screens move the index to 1.
        if (ScreenIndex >= NumScreens)
        {
            ScreenIndex = NumScreens - 1;
        }
    }

    /// <summary>
    /// The visible rows run from start up to, but not including, end. With RowSpan 4 on screen 1
    /// that is rows 4 to 7. An item that crosses a screen boundary is excluded, and so is any item
    /// whose AccessibilityState is not Active.
    /// </summary>
    private IEnumerable<IAccessibilityItem> GetCurrentlyVisibleActiveAccessibleItems()
    {
        var visibleRowsStart = ScreenIndex*GridRect.GridSpan.RowSpan;
        var visibleRowsEnd   = (ScreenIndex + 1)*GridRect.GridSpan.RowSpan;

        // The Cast cannot fail, because the filter has already matched each item as an
        // IAccessibilityItem.
        return LaidOutGridItems.Where(item =>
                                          item is IAccessibilityItem { AccessibilityState: AccessibilityState.Active } &&
                                          item.GridRect.GridPosition.Row >= visibleRowsStart &&
                                          item.GridRect.GridPosition.Row + item.GridRect.GridSpan.RowSpan <=
                                          visibleRowsEnd).Cast<IAccessibilityItem>();
    }
}
