using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Foundation;
using Windows.Graphics;
using Windows.UI;
using Microsoft.Extensions.Logging;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using MvvmCross.Commands;
using MvvmCross.Converters;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.CopyTo;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Utilities;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content.CopyTo;
using Briteza.Access;
using Briteza.DataStructures;
using Snap.Core.ViewModels.Editor.Content;


namespace Snap.Windows.WinUI.Common.Views.Content;

/// <summary>
/// Hosts grid element views in a Canvas inside a ScrollViewer, with one screen per viewport height
/// stacked vertically. Views exist only for rows near the viewport and are built in stages within a
/// time budget. Positions use three spaces: viewport (pointer input), content (frames, shifted by
/// the scroll offset) and element-local.
/// </summary>
public class GridView:
	UserControl,
	IDragHost<IDraggable<GridElementView>>,
	IDisposable,
	IDataContextHandlerOwner,
	IAccessZoomHandler,
	IReactiveAccessibleHost,
	IUnconventionalDisposable
{
	#region Fields

	private static readonly DependencyProperty ScrollViewScrollableHeightProperty =
		DependencyProperty.RegisterAttached(
			"ScrollViewScrollableHeight",
			typeof(double),
			typeof(GridView),
			new PropertyMetadata(0.0, (instance, args) =>
			{
				((GridView)instance).OnScrollViewScrollableHeightUpdated();
			}));

	// How close to the edges of the window must the pointer be before it causes the grid to autoscroll
	private const float SwipeVelocityThreshold = 150f;
	/// <summary>
	/// In px; this also serves as the autoscroll edge band.
	/// </summary>
	private const float SwipeDistanceThreshold = 50f;

	// Threshold for determining when we should stop creating elements to keep in pace with the UI button count max.
	// A real world value seen for this is ~230 when a single button is created per frame.
	private const int RenderThreshold = 185;

	// The amount of space the scroll indicators need reserved on either side of the screen (if enabled)
	private const float ScrollIndicatorWidth = 12f;
	private const float ScrollIndicatorDotSize = 6f;
	/// <summary>
	/// Also used as the corner radius of the cursor outline and the search highlight.
	/// </summary>
	private const float VerticalScrollIndicatorDotMargin = 10f;
	private const float ScrollIndicatorElidedDotSize = 3f;
	private const float VerticalScrollIndicatorElidedDotMargin = 4f;

	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<GridView>>();
	private readonly IScopedDispatcher _dispatcher = CoreIoc.Provider.Resolve<IScopedDispatcher>();

	/// <summary>
	/// One-way bindings from view model properties to the setters below. BackgroundColor feeds both
	/// PageColor and BritezaBackgroundColor.
	/// </summary>
	static GridView()
	{
		var cvm = new SimpleOneWayBindingDescription<GridView, GridViewModel>();
		cvm.Add(v => v.VisibleScreens, vm => vm.VisibleScreens);
		cvm.Add(v => v.Mode, vm => vm.Mode);
		cvm.Add(v => v.CursorColor, vm => vm.CursorColor);
		cvm.Add(v => v.PageColor, vm => vm.BackgroundColor);
		cvm.Add(v => v.SearchScrollIndicatorColor, vm => vm.SearchScrollIndicatorColor);
		cvm.Add(v => v.SearchScrollDownImage, vm => vm.SearchScrollDownImage);
		cvm.Add(v => v.SearchScrollUpImage, vm => vm.SearchScrollUpImage);
		cvm.Add(v => v.SearchResultScreen, vm => vm.SearchResultScreen);
		cvm.Add(v => v.SearchHighlightViewModel, vm => vm.SearchHighlightViewModel);
		cvm.Add(v => v.ShouldShowHighlightScrollBar, vm => vm.ShouldShowHighlightScrollBar);
		cvm.Add(v => v.ScrollIndicatorLocation, vm => vm.ActiveScrollIndicatorLocation);
		cvm.Add(v => v.ScanningGroupScan, vm => vm.ScanningGroupScan);
		cvm.Add(v => v.ScanGroupVisualizationType, vm => vm.ScanGroupVisualizationType);
		cvm.Add(v => v.VisualizeScanGroups, vm => vm.VisualizeScanGroups);
		cvm.Add(v => v.PageLayout, vm => vm.PageLayout);
		cvm.Add(v => v.GridLayoutValues, vm => vm.GridLayoutValues);
		cvm.Add(v => v.BritezaBackgroundColor, vm => vm.BackgroundColor);
		cvm.Add(v => v.GridElementViewModels, vm => vm.GridElementViewModels);
		cvm.Add(v => v.ResizableGridItem, vm => vm.ResizableGridItem);
		BindingDescription = cvm;

		var editor = new SimpleOneWayBindingDescription<GridView, IPageSetEditor>();
		editor.Add(v => v.MarqueeSelectEnabled, m => m.MarqueeSelectEnabled);
		EditorBindingDescription = editor;
	}

	private static readonly SimpleOneWayBindingDescription<GridView, GridViewModel> BindingDescription;
	private static readonly SimpleOneWayBindingDescription<GridView, IPageSetEditor> EditorBindingDescription;

	private SimpleOneWayBindingContext<GridView, GridViewModel> _bindingContext;
	private SimpleOneWayBindingContext<GridView, IPageSetEditor> _editorBinding;
	private SimpleOneWayBindingContext<GridView, PageSetSearchEngine> _pageSetSearchEngineBinding;

	private readonly VisualCreatorQueue _visualCreatorQueue;

	private GestureRecognizer _gestureRecognizer;

	private bool _directManipulated;

	private Stopwatch _swipeStopwatch;
	private Point _swipeStartPoint;
	private double _swipeStartScrollOffset;

	/// <summary>
	/// Scroll position to restore once the ScrollViewer's scrollable height reaches
	/// ScrollableHeight.
	/// </summary>
	private struct ScrollState
	{
		public double ScrollableHeight { get; set; }

		public double VerticalOffset { get; set; }

		public int VisibleScreen { get; set; }
	}

	private ScrollState? _scrollState;

	private bool _hasRendered;

	private PageSetMode _mode;

	private PageLayout _pageLayout;

	#region Mode Specific

	private Visual _currentZoomVisual;

	private readonly ScrollViewer _scrollView;

	private IDispatchAction _pendingVirtualizeGrid;
	private IDispatchAction _pendingFrameUpdate;
	private bool _pageLoaded;

	private ContainerVisual _scrollViewBackingVisual;
	private SpriteVisual _searchScrollVisual;
	private SimpleImageVisual _searchScrollArrowVisual;
	private ScrollDirection _searchScrollDir;
	private SurfaceVisual _scrollIndicatorVisual;

	private readonly Canvas _scrollContent;
	private readonly ContainerVisual _root;

	private CompositionRoundRectVisual _cursor;
	private readonly List<SpriteVisual> _orderedDividerVisuals;

	private GeometricShapeVisual<CompositionRectangleGeometry> _marqueeVisual;

	private int _visibleScreens;
	private int _searchResultScreen;
	private GridElementViewModel _searchHighlightViewModel;
	private GridElementView _searchHighlightView;
	private bool _shouldShowHighlightScrollBar = false;

	private readonly Dictionary<GridElementViewModel, GridElementView> _viewModelMap;
	private IReadOnlyObservableMappedCollection<GridElementViewModel, GridPosition> _gridElementViewModels;
	private IDisposable _gridElementViewModelsSubscription;

	private readonly Func<long> _pageLoadTimeFunc;
	private readonly Action _pageLoadedAction;

	private float _autoscrollDistance;
	private double? _autoscrollVerticalOffset;
	private DispatcherTimer _autoscrollTimer;

	private bool _marqueeSelectEnabled;

	private IDraggable<GridElementView> _currentDraggable;
	private bool _touchScrollingDisabled;
	private ScrollMode _preDragVerticalScrollMode;
	private ScrollBarVisibility _preDragVerticalScrollVisibility;

	private GridCursorPosition _gridCursorPosition;
	private BritezaPoint _lastDragTouchPosition;
	private DispatcherTimer _repositionTimer;
	private BritezaPoint _repositionTouchPoint;
	private bool _repositioning;

	private ResizeFrameVisual _resizeFrameVisual;
	private Point _resizeOriginPoint = new(0, 0);
	private BritezaPoint _lastDragResizeTouchPoint;
	private DispatcherTimer _resizePreviewTimer;
	private bool _previewingResize;
	private BritezaPoint _resizePreviewTouchPoint;

	private ImplicitAnimationCollection _repositionAnimations;

	private GridElementView _pressedElement;
	private bool _hitSearchScrollVisual;

	private bool _didBeginScrolling;

	private BritezaColor _cursorColor;
	private BritezaColor _pageColor;
	private ScrollIndicatorLocation _scrollIndicatorLocation;

	private ShapeVisual _scanGroupVisual;

	private ScanGroupVisualizationType _scanGroupVisualizationType;

	private IGridLayoutValues _gridLayoutValues;

	private BritezaColor _britezaBackgroundColor;

	#endregion

	#region Constructors

	public GridView(
		GridViewModel viewModel,
		ICompositionFactory composition,
		Func<long> pageLoadTimeFunc,
		Action pageLoadedAction)
	{
		Composition = composition;
		Composition.RasterizationScaleChanged += OnRasterizationScaleChanged;

		// Initialize the back end stuff
		_scrollView = new ScrollViewer();
		_scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
		_scrollView.HorizontalScrollMode = ScrollMode.Disabled;
		_scrollView.ViewChanged += ScrollViewOnViewChanged;
		_scrollView.DirectManipulationStarted += ScrollViewOnDirectManipulationStarted;
		_scrollView.DirectManipulationCompleted += ScrollViewOnDirectManipulationCompleted;

		// Put everything in Canvas and in the ScrollViewer so we can hand-roll scrolling easily
		_scrollContent = new Canvas();
		_scrollView.Content = _scrollContent;
		Content = _scrollView;

		// Setup the virtualization queue
		_visualCreatorQueue = new VisualCreatorQueue(DispatcherQueue, RenderComplete);
		_pageLoadTimeFunc = pageLoadTimeFunc;
		_pageLoadedAction = pageLoadedAction;

		_viewModelMap = new Dictionary<GridElementViewModel, GridElementView>();

		// Ordered list of divider visuals (should contain VisibleScreen - 1 visuals)
		_orderedDividerVisuals = new List<SpriteVisual>();

		// Root of our visual tree
		_root = _scrollContent.AttachVisual();

		// Create the cursor visual and attach it, but don't bother sizing or moving it until we're arranged
		// and know how that will work out...
		_cursor = new CompositionRoundRectVisual(Composition, BritezaRect.Empty, 0, BritezaColors.Clear, 1, BritezaColors.Clear);
		_cursor.Visual.IsVisible = false;
		_root.Children.InsertAtTop(_cursor.Visual);

		DataContextHandler = new DataContextHandler(this, viewModel);
	}

	#endregion


	public GridViewModel ViewModel => (GridViewModel)DataContext;

	public ScrollViewer ScrollViewer => _scrollView;

	public int VisibleScreens
	{
		get => _visibleScreens;
		set
		{
			_visibleScreens = value;

			// The expected scrollable height is viewport × (screens − 1), e.g. 800 × (3 − 1) =
			// 1600. VerticalOffset and VisibleScreen stay 0. Unless DoUpdateFrames replaces this
			// state, the view returns to the top once the ScrollViewer reports that height.
			_scrollState = new ScrollState()
			{
				ScrollableHeight = _scrollView.ViewportHeight * (_visibleScreens - 1)
			};

			if (_hasRendered)
			{
				PendVirtualizeGrid();
				PendFrameUpdate();
				_scrollIndicatorVisual?.Invalidate();
			}
		}
	}

	/// <summary>
	/// Button-only navigation disables screen changes by swipe.
	/// </summary>
	public bool CanSwipe => ViewModel.NavigationType != NavigationType.NavigationButtons;

	public PageSetMode Mode
	{
		get => _mode;
		set
		{
			_mode = value;
			// Only the editor and CopyTo let the ScrollViewer scroll. Other modes also cancel any
			// drag in progress. The gesture recognizer is rebuilt on every change.
			if (_mode == PageSetMode.Edit || _mode == PageSetMode.CopyTo)
			{
				_scrollView.VerticalScrollMode = ScrollModeForPageType;
				_scrollView.VerticalScrollBarVisibility = _scrollView.VerticalScrollMode == ScrollMode.Disabled
					? ScrollBarVisibility.Hidden
					: ScrollBarVisibility.Auto;

				if (_mode == PageSetMode.Edit)
				{
					_scrollView.IsDoubleTapEnabled = true;
					_scrollView.DoubleTapped += ScrollViewOnDoubleTapped;
				}
			}
			else
			{
				_currentDraggable?.CancelDragging();

				_scrollView.VerticalScrollMode = ScrollMode.Disabled;
				_scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

				if (_scrollView.IsDoubleTapEnabled)
				{
					_scrollView.IsDoubleTapEnabled = false;
					_scrollView.DoubleTapped -= ScrollViewOnDoubleTapped;
				}
			}

			CreateGestureRecognizer();
		}
	}

	public BritezaColor CursorColor
	{
		get => _cursorColor;
		set
		{
			_cursorColor = value;

			if (_hasRendered)
			{
				foreach (var v in _orderedDividerVisuals)
				{
					v.Brush = Composition.Compositor.CreateColorBrush(_cursorColor.ToWColor());
				}

				UpdateGridCursor();
			}
		}
	}

	public BritezaColor PageColor
	{
		get => _pageColor;
		set
		{
			if (!SnapUtils.SafeEqualityCheck(_pageColor, value,
				    (c, v) => c.ARGB == v.ARGB))
			{
				_pageColor = value;

				if (_hasRendered)
				{
					_scrollIndicatorVisual?.Invalidate();
				}
			}
		}
	}

	public BritezaColor SearchScrollIndicatorColor { get; set; }
	public IBritezaImage SearchScrollDownImage { get; set; }
	public IBritezaImage SearchScrollUpImage { get; set; }
	public int SearchResultScreen
	{
		get { return _searchResultScreen; }
		set
		{
			_searchResultScreen = value;
			if (_hasRendered)
			{
				UpdateSearchScollIndicator();
			}
		}
	}

	public GridElementViewModel SearchHighlightViewModel
	{
		get { return _searchHighlightViewModel; }
		set
		{
			_searchHighlightViewModel = value;
			_searchHighlightView = TryGetGridElementView(value);
			UpdateSearchHighlightAnimation();
		}
	}

	public bool ShouldShowHighlightScrollBar
	{
		get => _shouldShowHighlightScrollBar;
		set
		{
			_shouldShowHighlightScrollBar = value;
			UpdateSearchScollIndicator();
		}
	}

	public ScrollIndicatorLocation ScrollIndicatorLocation
	{
		get { return _scrollIndicatorLocation; }
		set
		{
			_scrollIndicatorLocation = value;
			if (_hasRendered)
			{
				PendFrameUpdate();
			}
		}
	}

	public IReadOnlyObservableMappedCollection<GridElementViewModel, GridPosition> GridElementViewModels
	{
		get => _gridElementViewModels;
		set
		{
			if (_gridElementViewModels == value)
			{
				return;
			}

			// Old views are removed and the old subscription dropped before the new collection is
			// subscribed. Setting null leaves the grid empty. Before the first arrange, new items
			// wait for ArrangeOverride.
			OnRemovedGridElementViewModels(_gridElementViewModels);
			_gridElementViewModels = null;
			_gridElementViewModelsSubscription?.Dispose();
			_gridElementViewModelsSubscription = null;

			if (value == null)
			{
				return;
			}

			_gridElementViewModels = value;
			_gridElementViewModelsSubscription =
				_gridElementViewModels.WeakSubscribe(OnGridElementViewModelsCollectionChanged);

			if (_hasRendered)
			{
				DoVirtualizeGrid(_gridElementViewModels);
			}
		}
	}

	public bool ScanningGroupScan
	{
		get => ViewModel.ScanningGroupScan;
		set => UpdateRenderScanGroups(value);
	}

	public ScanGroupVisualizationType ScanGroupVisualizationType
	{
		get => _scanGroupVisualizationType;
		set
		{
			_scanGroupVisualizationType = value;
			MaybeRenderScanGroups();
		}
	}

	public bool VisualizeScanGroups
	{
		get => ViewModel.VisualizeScanGroups;
		set => UpdateRenderScanGroups(value);
	}

	public PageLayout PageLayout
	{
		get => _pageLayout;
		set
		{
			if (_pageLayout != null)
			{
				_pageLayout.ScanGroupsUpdated -= OnScanGroupsUpdated;
			}
			_pageLayout = value;
			if (_pageLayout == null)
			{
				return;
			}
			_pageLayout.ScanGroupsUpdated += OnScanGroupsUpdated;
		}
	}

	private IGridLayoutValues GridLayoutValues
	{
		get => _gridLayoutValues;
		set
		{
			// Re-virtualizes only on an actual change.
			if (!SnapUtils.SafeEqualityCheck(_gridLayoutValues, value, (a, b) => a.Equals(b)))
			{
				_gridLayoutValues = value;
				if (_hasRendered)
				{
					PendVirtualizeGrid();
				}
			}
		}
	}

	private BritezaColor BritezaBackgroundColor
	{
		get => _britezaBackgroundColor;
		set
		{
			_britezaBackgroundColor = value;
			_scrollView.Background = new SolidColorBrush(_britezaBackgroundColor.ToWColor());
		}
	}

	#region ModeSpecific

	/// <summary>
	/// PageSet and Setup pages keep the ScrollViewer's scrolling disabled.
	/// </summary>
	protected virtual ScrollMode ScrollModeForPageType =>
		ViewModel.PageLayout.Page.PageType is PageType.PageSet or PageType.Setup
			? ScrollMode.Disabled
			: ScrollMode.Enabled;

	private double ScreenHeight => ViewModel.ScreenHeight;

	private int CurrentScreen
	{
		get
		{
			var screenHeight = ScreenHeight;
			// Gives the screen nearest the current offset, using Math.Round's default
			// round-half-to-even. Offset 700 over height 1000 gives screen 1, and 2500 gives 2.
			// Heights under 1 px, as before layout, give screen 0.
			return screenHeight < 1.0 ? 0 : (int)Math.Round(_scrollView.VerticalOffset / screenHeight);
		}
	}

	private float ScreenOffset
	{
		get
		{
			var currentScreen = CurrentScreen;
			var screenHeight = ScreenHeight;
			// Signed distance from the offset to that screen's top. It is positive when the offset
			// is above that top and negative when below. Offset 700 at height 1000 gives 1 × 1000
			// − 700 = 300.
			return screenHeight < 1.0 ? 0 : (float)(currentScreen * screenHeight - _scrollView.VerticalOffset);
		}
	}

	public bool MarqueeSelectEnabled
	{
		get => _marqueeSelectEnabled;
		set
		{
			_marqueeSelectEnabled = value;
			if (_marqueeSelectEnabled)
			{
				DisableTouchScrolling();
			}
			else
			{
				RemoveMarqueeVisual();
				ReEnableTouchScrollingIfNecessary();
			}
		}
	}

	private GridCursorPosition GridCursorPosition
	{
		get => _gridCursorPosition;
		set
		{
			_gridCursorPosition = value;
			UpdateGridCursor();
		}
	}

	private ImplicitAnimationCollection RepositionAnimations
	{
		get
		{
			if (_repositionAnimations == null)
			{
				var posAnim = Composition.Compositor.CreateVector3KeyFrameAnimation();
				posAnim.Target = "Offset";
				// Each keyframe animation runs from the current value to the newly assigned one,
				// so assigning Offset, Size or Opacity while attached starts it.
				posAnim.InsertExpressionKeyFrame(1.0f, "this.FinalValue");

				var sizeAnim = Composition.Compositor.CreateVector2KeyFrameAnimation();
				sizeAnim.Target = "Size";
				sizeAnim.InsertExpressionKeyFrame(1.0f, "this.FinalValue");

				var opaAnim = Composition.Compositor.CreateScalarKeyFrameAnimation();
				opaAnim.Target = "Opacity";
				opaAnim.InsertExpressionKeyFrame(1.0f, "this.FinalValue");

				_repositionAnimations = Composition.Compositor.CreateImplicitAnimationCollection();
				_repositionAnimations["Offset"] = posAnim;
				_repositionAnimations["Size"] = sizeAnim;
				_repositionAnimations["Opacity"] = opaAnim;
			}

			return _repositionAnimations;
		}
	}

	private float AutoscrollThreshold => SwipeDistanceThreshold;

	#endregion

	protected ICompositionFactory Composition { get; private set; }

	private SnapView SnapView => _snapView ??= this.FindAncestor<SnapView>();

	private SnapView _snapView;

	public bool CanAccessZoom(Visual visual)
	{
		if (SnapView is null)
		{
			return false;
		}

		visual = visual.Parent;
		// Uses the parent visual's rect, moved from content into viewport coordinates by the
		// scroll offset.
		var visualRect = new BritezaRect(visual.Offset.X, visual.Offset.Y - (float)_scrollView.VerticalOffset, visual.Size.X, visual.Size.Y);

		return SnapView.CanAccessZoom(visual, this.ToElementRect(visualRect, SnapView));
	}

	public void StartZoom(Visual visual, Color? color)
	{
		if (SnapView is null)
		{
			return;
		}

		visual = visual.Parent;

		_currentZoomVisual = visual;

		var visualRect = new BritezaRect(visual.Offset.X, visual.Offset.Y - (float)_scrollView.VerticalOffset, visual.Size.X, visual.Size.Y);

		SnapView.StartAccessZoom(visual, this.ToElementRect(visualRect, SnapView), color);
	}

	public void CancelZoom(Visual visual)
	{
		visual = visual.Parent;

		SnapView?.CancelAccessZoom(visual);
		_currentZoomVisual = null;
	}

	#endregion

	#region DataContextHandler

	public DataContextHandler DataContextHandler { get; }

	public void HandleNewDataContext()
	{
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<GridView, GridViewModel>(this, ViewModel, BindingDescription, true);

		var verticalScrollViewBinding = new Binding
		{
			Source = _scrollView,
			Path = new PropertyPath(nameof(ScrollViewer.ScrollableHeight)),
			Mode = BindingMode.OneWay
		};
		// Binding ScrollableHeight to an attached property is how its changes reach
		// OnScrollViewScrollableHeightUpdated.
		SetBinding(ScrollViewScrollableHeightProperty, verticalScrollViewBinding);

		ViewModel.ScrollUpCommand = new MvxCommand(ScrollToPreviousScreen);
		ViewModel.ScrollDownCommand = new MvxCommand(ScrollToNextScreen);
		ViewModel.ScrollToScreenCommand = new MvxCommand<int>(
			screen => ScrollToScreen(screen, !ViewModel.DisableScrollAnimation));
		// Fractional screens are floored before scrolling.
		ViewModel.MakeScreenVisibleAction = visibleScreen =>
			ScrollToScreen((int)Math.Floor(visibleScreen), !ViewModel.DisableScrollAnimation);

		ViewModel.MakeGridPositionsVisibleAction = gridPositions =>
			DelayedMakeGridPositionsVisible(gridPositions);

		_editorBinding?.Dispose();
		_editorBinding = null;
		_editorBinding =
			new SimpleOneWayBindingContext<GridView, IPageSetEditor>(this, ViewModel.PageSetViewModel.PageSet.Editor, EditorBindingDescription, true);
	}

	#endregion

	#region Hit Tests

	public IReactiveAccessible HitTest(BritezaPoint pt)
	{
		// Converts the viewport point into content coordinates, where element visuals are
		// positioned.
		var point = new Point(pt.X, pt.Y + _scrollView.VerticalOffset);
		foreach (var view in _viewModelMap.Values)
		{
			if (view.Visual.HitTest(point))
			{
				return view;
			}
		}

		return null;
	}

	#endregion

	#region Unconventional Dispose

	public void UnconventionalDispose()
	{
		Dispose(true, true);
	}

	#endregion

	#region Dispose

	public void Dispose()
	{
		Dispose(true, false);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing, bool unconventionalDispose)
	{
		if (disposing)
		{
			// Events, drag, creation queue and pending dispatches are stopped first, so no queued
			// work acts on the bindings and views torn down below.
			Composition.RasterizationScaleChanged -= OnRasterizationScaleChanged;

			_scrollView.ViewChanged -= ScrollViewOnViewChanged;
			_scrollView.DirectManipulationStarted -= ScrollViewOnDirectManipulationStarted;
			_scrollView.DirectManipulationCompleted -= ScrollViewOnDirectManipulationCompleted;

			CleanupGestureRecognizer();

			_currentDraggable?.CancelDragging();
			_visualCreatorQueue.Cancel();
			_pendingFrameUpdate?.Cancel();
			_pendingFrameUpdate = null;
			_pendingVirtualizeGrid?.Cancel();
			_pendingVirtualizeGrid = null;

			_bindingContext?.Dispose();
			_bindingContext = null;

			_pageSetSearchEngineBinding?.Dispose();
			_pageSetSearchEngineBinding = null;

			_editorBinding?.Dispose();
			_editorBinding = null;

			_gridElementViewModelsSubscription?.Dispose();
			_gridElementViewModelsSubscription = null;
			OnRemovedGridElementViewModels(_gridElementViewModels, unconventionalDispose);
			_gridElementViewModels = null;

			foreach (var v in _orderedDividerVisuals)
			{
				_root.Children.Remove(v);
				v.Dispose();
			}

			_orderedDividerVisuals.Clear();

			if (_cursor?.Visual.Parent != null)
			{
				_root.Children.Remove(_cursor.Visual);
				_cursor.Dispose();
				_cursor = null;
			}

			if (_scrollViewBackingVisual != null)
			{
				// Detached from the ScrollViewer before the backing visual is disposed.
				ElementCompositionPreview.SetElementChildVisual(_scrollView, null);
				_scrollViewBackingVisual.Children.RemoveAll();
				_scrollViewBackingVisual.Dispose();
				_scrollViewBackingVisual = null;
			}

			if (_searchScrollVisual != null)
			{
				_searchScrollVisual.Children.RemoveAll();
				_searchScrollVisual.Dispose();
				_searchScrollVisual = null;
			}
			_searchScrollArrowVisual?.Dispose();
			_searchScrollArrowVisual = null;

			_scrollIndicatorVisual?.Dispose();
			_scrollIndicatorVisual = null;

			_scanGroupVisual?.Dispose();
			_scanGroupVisual = null;

			if (_pageLayout != null)
			{
				_pageLayout.ScanGroupsUpdated -= OnScanGroupsUpdated;
			}
			DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
		}
	}

	#endregion

	#region FrameworkElement Overrides

	protected override void OnApplyTemplate()
	{
	}

	// This is a big honkin implementation that will spit out asserts from XAML...
	// but it is what protects us against::
	//
	//	ListViewBase detected PointerPressed while still managing
	//	drag caused by the previous pointer press; suppressing second
	//	PointerPressed.
	//
	// So.. unless/until we plan to come up with something different... this lovely mess
	protected override void OnPointerPressed(PointerRoutedEventArgs args)
	{
		// Already dragging, can't start another drag yet since pointer capture will be hosed
		if (_currentDraggable != null && HasCapture)
		{
			// While a drag holds capture, a new press starts nothing.
			return;
		}

		var pointer = args.Pointer;
		var pp = args.GetCurrentPoint(this);
		var position = pp.Position;

		// Capture pointer regardless of what hit test results we trigger on later
		CapturePointer(pointer);

		// Just make sure to cancel any interactions still going on for this element
		// before we recreate the pressed button state below
		_pressedElement?.CancelInteractions();
		_pressedElement = null;

		// Check to see if we actually hit the scroll indicator or not
		_hitSearchScrollVisual = HitTestSearchScrollVisual(position);

		if (!_hitSearchScrollVisual)
		{
			if (MarqueeSelectEnabled)
			{
				// The marquee starts in content coordinates. No element is pressed and the gesture
				// recognizer is not fed.
				var pt = new Point(position.X, position.Y + _scrollView.VerticalOffset).ToBritezaPoint();
				ViewModel.MarqueeSelectHelper.StartMarqueeSelect(pt);
			}
			else
			{
				// Only the first element hit receives the press.
				foreach (var (_, v) in _viewModelMap)
				{
					var point = TranslatePointerPoint(position, v);
					if (!v.HitTest(point))
					{
						continue;
					}

					_pressedElement = v;
					_pressedElement.PointerPressed(point);
					break;
				}
			}
		}

		// Set up and start the gesture if there is one available on this page
		if (_currentDraggable == null && !MarqueeSelectEnabled)
		{
			_gestureRecognizer.SafeProcessDownEvent(pp);
		}
	}

	protected override void OnPointerMoved(PointerRoutedEventArgs args)
	{
		if (!HasCapture)
		{
			return;
		}

		var pointer = args.Pointer;
		var position = args.GetCurrentPoint(this).Position;
		var intermediatePoints = args.GetIntermediatePoints(this);

		if (_currentDraggable != null)
		{
			// Only the pointer that holds capture moves the dragged element.
			if (PointerCaptures?.FirstOrDefault(capture => capture.PointerId == pointer.PointerId) != null)
			{
				_currentDraggable.View.PointerMoved(TranslatePointerPoint(position, _currentDraggable.View));
			}

			return;
		}

		if (MarqueeSelectEnabled)
		{
			var pt = new Point(position.X, position.Y + _scrollView.VerticalOffset);
			MaybeAutoScrollForMarqueeSelect(pt);
			var updatedMarqueeRect = ViewModel.MarqueeSelectHelper.UpdateMarqueeSelect(
				ViewModel.GridLayoutValues,
				pt.ToBritezaPoint());
			UpdateMarqueeVisual(updatedMarqueeRect);
		}

		_pressedElement?.PointerMoved(TranslatePointerPoint(position, _pressedElement));

		// Process gesture subsystem
		if (_currentDraggable == null && !MarqueeSelectEnabled)
		{
			_gestureRecognizer.SafeProcessMoveEvents(intermediatePoints);
		}
	}

	// Update states for releases and send the clicked event update should we be down
	protected override void OnPointerReleased(PointerRoutedEventArgs args)
	{
		var pointer = args.Pointer;
		var position = args.GetCurrentPoint(this).Position;

		// If we're dragging, bail out. If there is no active pressure from this pointer or other pointer event
		// tracked (like Completed from the Gesture Recognizer) being sent to views because of releases or non-hit tested
		// items during the drag, everything will be cleared because it is state that gets set regardless of hit
		// testability
		if (_currentDraggable != null)
		{
			// During a drag, the release is forwarded to the dragged view and the cleanup below is
			// skipped.
			if (PointerCaptures?.FirstOrDefault(capture => capture.PointerId == pointer.PointerId) != null)
			{
				_currentDraggable.View.PointerReleased(TranslatePointerPoint(position, _currentDraggable.View));
				ReleasePointerCapture(pointer);
			}
			return;
		}

		if (MarqueeSelectEnabled)
		{
			ViewModel.MarqueeSelectHelper.FinishMarqueeSelect();
			RemoveMarqueeVisual();
		}
		else
		{
			_gestureRecognizer.SafeCompleteGesture();
		}

		if (_autoscrollTimer != null)
		{
			_autoscrollTimer.Stop();
			_autoscrollTimer = null;
			_autoscrollDistance = 0;
			_autoscrollVerticalOffset = null;
		}

		_pressedElement?.PointerReleased(TranslatePointerPoint(position, _pressedElement));

		// Immediately clear our pressed button
		_pressedElement = null;

		// If capture is still around, release it
		ReleasePointerCaptures();

		// Check to see if we actually hit the scroll indicator or not
		var pushedScroll = _hitSearchScrollVisual;
		_hitSearchScrollVisual = HitTestSearchScrollVisual(position);
		// Scrolls only when both the press and the release landed on the arrow.
		if (pushedScroll && _hitSearchScrollVisual)
		{
			_hitSearchScrollVisual = false;
			if (_searchScrollDir == ScrollDirection.Down)
			{
				ScrollToNextScreen();
			}
			else
			{
				ScrollToPreviousScreen();
			}
		}
	}

	// Cancellations should 100% go through regardless of hit testing
	protected override void OnPointerCanceled(PointerRoutedEventArgs args)
	{
		_currentDraggable?.View.PointerCancelled();
		if (MarqueeSelectEnabled)
		{
			ViewModel.MarqueeSelectHelper.FinishMarqueeSelect();
			RemoveMarqueeVisual();
		}	
		_pressedElement?.PointerCancelled();
	}

	protected override void OnPointerCaptureLost(PointerRoutedEventArgs args)
	{
		_pressedElement?.CancelInteractions();
		if (MarqueeSelectEnabled)
		{
			ViewModel.MarqueeSelectHelper.FinishMarqueeSelect();
			RemoveMarqueeVisual();
		}
	}

	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new GridViewAutomationPeer(this);
	}

	#region Element Interactions

	private void ScrollViewOnDoubleTapped(object sender, DoubleTappedRoutedEventArgs args)
	{
		if (_pressedElement != null)
		{
			var position = args.GetPosition(this);
			var point = TranslatePointerPoint(position, _pressedElement);

			_gestureRecognizer.SafeCompleteGesture();

			_pressedElement?.DoubleTapped(point);
			_pressedElement = null;
		}
	}

	#endregion

	#region DirectManipulation (for cancelling interactions)

	private void ScrollViewOnDirectManipulationStarted(object sender, object o)
	{
		_directManipulated = true;
	}

	private void ScrollViewOnDirectManipulationCompleted(object sender, object o)
	{
		if (_directManipulated)
		{
			// A pan handled by the ScrollViewer drops the pressed element, so its later release is
			// not delivered to it.
			_pressedElement = null;
			_directManipulated = false;
		}
	}

	#endregion

	#region Gesture Recognition

	private void CreateGestureRecognizer()
	{
		CleanupGestureRecognizer();
		// Page types whose scroll mode is Disabled get no gesture recognizer.
		if (ScrollModeForPageType != ScrollMode.Disabled)
		{
			_gestureRecognizer = new GestureRecognizer
			{
				GestureSettings = GestureSettings.CrossSlide | GestureSettings.Drag,
				CrossSlideHorizontally = false
			};
			_gestureRecognizer.CrossSliding += GestureRecognizerOnCrossSliding;
			_gestureRecognizer.Dragging += GestureRecognizerOnDragging;
		}
	}

	private void CleanupGestureRecognizer()
	{
		if (_gestureRecognizer == null)
		{
			return;
		}

		_gestureRecognizer.CrossSliding -= GestureRecognizerOnCrossSliding;
		_gestureRecognizer.Dragging -= GestureRecognizerOnDragging;
		_gestureRecognizer.SafeCompleteGesture();
		_gestureRecognizer = null;
	}

	private void GestureRecognizerOnCrossSliding(GestureRecognizer sender, CrossSlidingEventArgs args)
	{
		if (args.CrossSlidingState == CrossSlidingState.Started)
		{
			BeginDrag(args.PointerDeviceType, args.Position);
		}
		else if (args.CrossSlidingState == CrossSlidingState.Dragging)
		{
			ContinueDrag(args.PointerDeviceType, args.Position);
		}
		else if (args.CrossSlidingState == CrossSlidingState.Completed)
		{
			EndDrag(args.PointerDeviceType, args.Position);
		}
	}


	private void GestureRecognizerOnDragging(GestureRecognizer sender, DraggingEventArgs args)
	{
		if (args.DraggingState == DraggingState.Started)
		{
			BeginDrag(args.PointerDeviceType, args.Position);
		}
		else if (args.DraggingState == DraggingState.Continuing)
		{
			ContinueDrag(args.PointerDeviceType, args.Position);
		}
		else if (args.DraggingState == DraggingState.Completed)
		{
			EndDrag(args.PointerDeviceType, args.Position);
		}
	}

	private void BeginDrag(PointerDeviceType deviceType, Point position)
	{
		_swipeStopwatch = Stopwatch.StartNew();
		_swipeStartPoint = position;
		_swipeStartScrollOffset = _scrollView.VerticalOffset;
	}

	private void ContinueDrag(PointerDeviceType deviceType, Point position)
	{
		if (Mode != PageSetMode.Edit)
		{
			// A swipe needs more than 50 px of travel and more than 150 px/s, both measured from
			// BeginDrag. dy is positive when the finger moves up, which goes to the next screen.
			// Example: 120 px in 0.4 s is 300 px/s. With under 1 ms elapsed, the double division
			// gives infinity, which passes the velocity check.
			var elapsedSeconds = _swipeStopwatch.ElapsedMilliseconds / 1000.0;
			var dy = _swipeStartPoint.Y - position.Y;
			if (Math.Abs(dy) > SwipeDistanceThreshold)
			{
				var velocity = dy / elapsedSeconds;
				if (Math.Abs(velocity) > SwipeVelocityThreshold)
				{
					// Ends the current gesture before scrolling, so this drag is not measured
					// again for another swipe.
					_gestureRecognizer.SafeCompleteGesture();

					if (CanSwipe)
					{
						if (velocity > 0.0)
						{
							ScrollToNextScreen();
						}
						else
						{
							ScrollToPreviousScreen();
						}
					}
				}
			}
		}
		else if (deviceType == PointerDeviceType.Mouse ||
		         deviceType == PointerDeviceType.Pen)
		{
			// In the editor, mouse and pen drags scroll by following the pointer from the offset
			// recorded at drag start. Touch is left to the ScrollViewer's own panning. This is
			// skipped while a resize handle is being dragged.
			if (!DragResizing)
			{
				var dy = _swipeStartPoint.Y - position.Y;
				var nextScrollOffset = _swipeStartScrollOffset + dy;
				_scrollView.ChangeView(null, nextScrollOffset, null);
			}
		}
	}

	private void EndDrag(PointerDeviceType deviceType, Point position)
	{
		_swipeStopwatch?.Stop();
		_swipeStopwatch = null;
	}

	private void ScrollToPreviousScreen()
	{
		// Example: offset 1300 at height 1000 gives ScreenOffset −300. Going back then means
		// returning to the top of screen 1, not moving on to screen 0.
		ScrollToScreen(ScreenOffset < -1 ? CurrentScreen : CurrentScreen - 1, !ViewModel.DisableScrollAnimation);
	}

	private void ScrollToNextScreen()
	{
		// At offset 700 the rounded screen 1 is still 300 px ahead, so "next" targets screen 1
		// rather than 2.
		ScrollToScreen(ScreenOffset > 1.0f ? CurrentScreen : CurrentScreen + 1, !ViewModel.DisableScrollAnimation);
	}

	private void ScrollToScreen(float screen, bool animated)
	{
		// The target is clamped to 0 … VisibleScreens − 1. A fractional screen keeps its fraction
		// for the pixel offset, but is floored for VisibleScreen.
		if (screen < 0)
		{
			screen = 0;
		}
		else if (screen > VisibleScreens - 1)
		{
			screen = VisibleScreens - 1;
		}

		// This is set before the no-op check, so the view model learns the screen even when no
		// scroll is needed. UpdateSearchScollIndicator below also reads this value.
		ViewModel.VisibleScreen = (int)Math.Floor(screen);
		// Rounded to a whole pixel: screen 1.5 at height 533 gives 799.5, which rounds to even
		// 800.
		var verticalScrollTarget = Math.Round(ScreenHeight * screen);

		if (Math.Abs(_scrollView.VerticalOffset - verticalScrollTarget) < float.Epsilon)
		{
			return;
		}

		_scrollView.ChangeView(null, verticalScrollTarget, null, !animated);
		// DidBeginScrolling and DidFinishScrolling are paired through _didBeginScrolling. An
		// instant jump reports its finish here, and the later final ViewChanged does not report it
		// again.
		DidBeginScrolling();
		if (!animated)
		{
			DidFinishScrolling();
		}

		UpdateSearchScollIndicator();
		UpdateScrollVisuals();
	}

	#endregion

	private void ScrollViewOnViewChanged(object sender, ScrollViewerViewChangedEventArgs args)
	{
		if (_pressedElement != null && _pressedElement.TryCancelInteractionsOnScrollViewChanged())
		{
			_pressedElement = null;
		}

		UpdateCurrentGridCursor();

		// Pended with isScrolling set, so views realized during a scroll appear without animation.
		// Any view change, intermediate ones included, removes the search highlight.
		PendVirtualizeGrid(_gridElementViewModels, true);

		SnapView?.ClearSearchHighlight();

		if (!args.IsIntermediate)
		{
			// Only the final view change updates the view model's screen and ends the scroll
			// notification.
			ViewModel.VisibleScreen = CurrentScreen;
			DidFinishScrolling();
		}
	}
	#endregion

	#region Setup

	public void OnPageLoadedFromCache()
	{
		_dispatcher.Dispatch(ScopedDispatcherPriority.Low, () =>
		{
			// Resetting _pageLoaded makes RenderComplete invoke the page-loaded action again, and
			// suppresses scroll notifications while the cached page returns.
			_pageLoaded = false;
			if (CurrentScreen > 0) // Fixes a case where coming from library to cached pageset, you can 
								   // see the grid elements animating up into place while the page slides in.
			{
				ScrollToScreen(0, false);
			}
			else
			{
				PendVirtualizeGrid();
			}
		});

	}

	private void RenderComplete()
	{
		if (!_pageLoaded)
		{
			_pageLoadedAction?.Invoke();
			_pageLoaded = true;
		}
	}

	#endregion

	#region Virtualization

	private void PendVirtualizeGrid()
	{
		PendVirtualizeGrid(_gridElementViewModels);
	}

	private void PendVirtualizeGrid(IEnumerable<GridElementViewModel> viewModels, bool isScrolling = false)
	{
		_pendingVirtualizeGrid = _dispatcher.Dispatch(_pendingVirtualizeGrid, () =>
		{
			DoVirtualizeGrid(viewModels, isScrolling);
		});
	}

	private void DoVirtualizeGrid(IEnumerable<GridElementViewModel> viewModels, bool isScrolling = false)
	{
		_pendingVirtualizeGrid?.Cancel();
		_pendingVirtualizeGrid = null;

		// How many rows can we fit on the screen at once
		var screenOffsetInRows = ViewModel.GridLayoutValues.RowPositionForYOffset(
			(float)_scrollView.VerticalOffset,
			ViewModel.PageLayoutSetting.GridDimension.Rows,
			VisibleScreens);

		var visibleEndRows = screenOffsetInRows + (ViewModel.PageLayoutSetting.GridDimension.Rows - 1);

		// Rows on screen, padded by one row above and below, then clamped to the content. Example:
		// with 4 rows per screen and the offset at 5.5 rows, rows 5.5–8.5 are visible and become
		// 5–9 after flooring and ceiling. Rows 4–10 are realized, clamped to VisibleScreens × 4 −
		// 1.
		var startOnScreen = (int)Math.Floor(screenOffsetInRows);
		var endOnScreen = (int)Math.Ceiling(visibleEndRows);

		var virtualizationStartRow = Math.Max(0, startOnScreen - 1);
		var virtualizationEndRow = Math.Min(endOnScreen + 1,
			VisibleScreens * ViewModel.PageLayoutSetting.GridDimension.Rows - 1);

		Stopwatch tracker = null;

		// Returns milliseconds since the page load began when a load-time function is attached and
		// returns ≥ 0. Otherwise it returns milliseconds since the first call in this pass, so
		// that first call returns 0.
		long ElapsedTime()
		{
			// If no page load time function is attached to this GridView, just end up using the 
			// tracker to determine elapsed time. Most cases swill not have the function, only
			// the main pageset when we are playing with startup rep
			var ms = _pageLoadTimeFunc?.Invoke() ?? -1;
			if (ms < 0)
			{
				tracker ??= Stopwatch.StartNew();
				ms = tracker.ElapsedMilliseconds;
			}

			return ms;
		}

		foreach (var gem in viewModels ?? Enumerable.Empty<GridElementViewModel>())
		{
			var startR = gem.GridPosition.Row;
			var endR = startR + (gem.GridSpan.RowSpan - 1);

			var view = TryGetGridElementView(gem);

			// Since endR ≥ startR, this reduces to endR ≥ start and startR ≤ end. An element is
			// kept if any row of its span falls inside the window.
			var isVisible = (startR >= virtualizationStartRow ||
			                 endR >= virtualizationStartRow) &&
			                (startR <= virtualizationEndRow ||
			                 endR <= virtualizationEndRow);

			// Don't sweat dragged or soon-to-be-dragged elements when scrolling
			if (view == null ||
			    view != _currentDraggable)
			{
				// The element being dragged is neither moved nor removed here. Outside the window,
				// an element is still kept if it is the resize target or its visual still has
				// implicit animations attached.
				var isResizableGridElementView = ResizableGridItem?.GridPosition.Equals(gem.GridPosition) ?? false;
				var hasActiveClip = view?.Visual.ImplicitAnimations != null;

				if (isVisible ||
				    isResizableGridElementView ||
				    hasActiveClip)
				{
					// Update screen frames regardless
					var frame = ComputeGridElementViewFrame(gem.GridPosition, gem.GridSpan, (float)ScreenHeight);
					// Accessibility bounds are taken in viewport terms, hence the scroll offset
					// subtraction, and then mapped to application coordinates.
					gem.AccessibilityBounds = this.ToApplicationRect(new BritezaRect(
							frame.Left,
							frame.Top - (float)_scrollView.VerticalOffset,
							frame.Width,
							frame.Height))
						.ToBritezaAccessRect();

					if (view != null)
					{
						if (!isResizableGridElementView)
						{
							// The resize target's frame is not overwritten here.
							view.Frame = frame;
						}
					}
					else
					{
						// Spin it to give other items a chance to render, maybe
						view = AddGridElementView(
							gem, 
							frame, 
							ElapsedTime, 
							isScrolling, 
							out var queuedCreation);

						// Only views whose creation was deferred are queued. TryAdd ignores a null
						// creator.
						_visualCreatorQueue.TryAdd(view, queuedCreation);
					}
				}
				else if (view != null)
				{
					RemoveGridElementView(gem, view, () => view.UnconventionalDispose());
				}
			}
		}

		// New views go in at the top, so the dragged element and the resize frame are raised again
		// afterwards.
		_currentDraggable?.View.Visual.BringToTop();

		_resizeFrameVisual?.Visual.BringToTop();

		// The highlighted element may only just have been realized by this pass.
		if (_searchHighlightViewModel != null && _searchHighlightView == null)
		{
			_searchHighlightView = TryGetGridElementView(_searchHighlightViewModel);
			UpdateSearchHighlightAnimation();
		}

		// Starts draining the creation queue. RenderComplete fires once it is empty.
		_visualCreatorQueue.Run();
	}

	private void DidBeginScrolling()
	{
		// No scroll notifications are sent until the first render has completed.
		if (_pageLoaded)
		{
			_didBeginScrolling = true;
			ViewModel.NotifyPageUiStateChanged(PageUiState.BeginScroll);
		}
	}

	private void DidFinishScrolling()
	{
		if (_pageLoaded && _didBeginScrolling)
		{
			_didBeginScrolling = false;
			ViewModel.NotifyPageUiStateChanged(PageUiState.EndScroll);
		}
		
		// Redrawn on every finish, whether or not a notification was sent.
		_scrollIndicatorVisual?.Invalidate();
		UpdateSearchHighlightAnimation();
	}

	#endregion

	#region Frame Management

	protected override Size MeasureOverride(Size availableSize)
	{
		base.MeasureOverride(availableSize);
		return availableSize;
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		base.ArrangeOverride(finalSize);
		DoUpdateFrames(finalSize);
		PendVirtualizeGrid();
		// Property setters check _hasRendered and skip layout work until this first arrange has
		// sized the frames and pended virtualization.
		_hasRendered = true;
		return finalSize;
	}

	private void DelayedMakeGridPositionsVisible(IEnumerable<GridPosition> gridPositions, bool? animate = null)
	{
		// This timer is a hack to get around a bug where delayed scrolling does not
		// work when deferred from a binding event. For example trying to bind @Visible
		// to a field that then causes the screen to scroll to the screen containing that
		// element. This just helps us realize that.
		var hackTimer = new DispatcherTimer();
		hackTimer.Interval = TimeSpan.FromMilliseconds(100);
		hackTimer.Tick += (sender, o) =>
		{
			// The view may have lost its data context during the delay.
			if (ViewModel != null)
			{
				MakeGridPositionsVisible(gridPositions, animate);
			}

			hackTimer.Stop();
		};
		hackTimer.Start();
	}

	private void MakeGridPositionsVisible(IEnumerable<GridPosition> gridPositions, bool? animate)
	{
		// Fractional screen counts: a viewport of 1200 over screens of 800 gives 1.5 visible
		// screens.
		var visibleScreens = (float)(_scrollView.Height / ScreenHeight);
		var screenOffset = (float)(_scrollView.VerticalOffset / ScreenHeight);
		if (ViewModel.ComputeScreenOffsetToMakeGridPositionsVisible(visibleScreens, screenOffset, gridPositions, out var visibleScreen))
		{
			ScrollToScreen(visibleScreen, animate ?? !ViewModel.DisableScrollAnimation);
		}
	}

	/// <summary>
	/// Applies the pending _scrollState only once the ScrollViewer reports a scrollable height
	/// within 1 px of the expected one. Earlier notifications return and leave the state in place,
	/// so the offset is restored against the final extent and not an intermediate one.
	/// </summary>
	private void OnScrollViewScrollableHeightUpdated()
	{
		if (!_scrollState.HasValue)
		{
			return;
		}

		if (Math.Abs(_scrollState.Value.ScrollableHeight - _scrollView.ScrollableHeight) >= 1)
		{
			return;
		}

		if (Mode == PageSetMode.Edit ||
		    Mode == PageSetMode.CopyTo)
		{
			// Editor and CopyTo restore the exact pixel offset without animation. Other modes snap
			// back to the stored whole screen.
			_scrollView.ChangeView(null, _scrollState?.VerticalOffset, null, true);
		}
		else
		{
			ScrollToScreen(_scrollState.Value.VisibleScreen, false);
		}

		// Cleared only after it has been applied, so later height changes do not apply it again.
		_scrollState = null;
	}

	private void PendFrameUpdate()
	{
		_pendingFrameUpdate = _dispatcher.Dispatch(_pendingFrameUpdate, () =>
		{
			DoUpdateFrames(new Size(ActualWidth, ActualHeight));
		});
	}

	private void DoUpdateFrames(Size availableSize)
	{
		_pendingFrameUpdate?.Cancel();
		_pendingFrameUpdate = null;

		// The ratio is taken before the content is resized. If an expected height is still
		// pending, the ratio is measured against that height. Example: offset 500 of scrollable
		// 1000 gives 0.5. New content of 3000 with a viewport of 800 gives scrollable 2200, and
		// the offset to restore is 1100.
		var currentScrollableHeight = _scrollState?.ScrollableHeight ?? _scrollView.ScrollableHeight;
		var verticalScrollRatio = Math.Abs(currentScrollableHeight) < 1 ? 0
			: _scrollView.VerticalOffset / currentScrollableHeight;

		var extentHeight = _scrollView.ExtentHeight;

		_scrollContent.Width = availableSize.Width;
		var windowHeight = (float)ScreenHeight;
		_scrollContent.Height = windowHeight * VisibleScreens;

		_scrollView.Width = _scrollContent.Width;
		_scrollView.Height = availableSize.Height;

		// The page size has changed so update the scroll state to retain current position
		if (Math.Abs(extentHeight - _scrollContent.Height) > 1)
		{
			// A restore is queued only when the extent changes by more than 1 px. Otherwise any
			// pending state is dropped.
			var newScrollableHeight = _scrollContent.Height - _scrollView.Height;
			var newScrollOffset = verticalScrollRatio * newScrollableHeight;
			_scrollState = new ScrollState
			{
				ScrollableHeight = newScrollableHeight,
				VerticalOffset = newScrollOffset,
				VisibleScreen = ViewModel.VisibleScreen
			};
		}
		else
		{
			_scrollState = null;
		}

		_root.Size = new Vector2((float)_scrollContent.Width, (float)_scrollContent.Height);
		_root.Clip = Composition.Compositor.CreateInsetClip();

		UpdateDividers(availableSize);
		UpdateSearchScollIndicator(availableSize);
		UpdateScrollVisuals(availableSize);
		MaybeRenderScanGroups(availableSize);

		// Element frames are refreshed only once the view has rendered at least once.
		if (!_hasRendered)
		{
			return;
		}

		// Update frames for visible elements
		foreach (var entry in _viewModelMap)
		{
			var gem = entry.Key;
			var frame = ComputeGridElementViewFrame(gem.GridPosition, gem.GridSpan, windowHeight);

			// Don't muck with the element being drag resized
			var view = entry.Value;
			if (_currentDraggable == null ||
			    _currentDraggable.View != view)
			{
				view.Frame = frame;
				entry.Key.AccessibilityBounds = this.ToApplicationRect(new BritezaRect(
						frame.Left - (float)_scrollView.HorizontalOffset,
						frame.Top - (float)_scrollView.VerticalOffset,
						frame.Width,
						frame.Height))
					.ToBritezaAccessRect();
			}
		}

		_resizeFrameVisual?.Visual.BringToTop();
	}

	private void AdjustFrameForScrollIndicators(GridPosition gridPosition, GridSpan gridSpan, ref BritezaRect frame)
	{
		if (gridPosition.Column == 0 &&
			ShouldLeaveSpaceForScrollIndicator(true))
		{
			// The first column is shifted only when the grid's own left offset is narrower than
			// the 12 px strip. An offset of 4 moves the frame right by 8 and narrows it by 8.
			var adjust = ScrollIndicatorWidth - ViewModel.GridLayoutValues.Offset.X;
			if (adjust > 0)
			{
				frame = new BritezaRect(
					frame.Location.X + adjust,
					frame.Location.Y,
					frame.Size.Width - adjust,
					frame.Size.Height);
			}
		}
		else if (gridPosition.Column + gridSpan.ColumnSpan == ViewModel.PageLayoutSetting.GridDimension.Columns &&
		         ShouldLeaveSpaceForScrollIndicator(false))
		{
			// The same rule applies to the last column against the right margin, but only the
			// width shrinks.
			var adjust = ScrollIndicatorWidth - ViewModel.GridLayoutValues.FinalMargin.Width;
			if (adjust > 0)
			{
				frame = new BritezaRect(
					frame.Location.X,
					frame.Location.Y,
					frame.Size.Width - adjust,
					frame.Size.Height);
			}
		}
	}

	private BritezaRect ComputeGridElementViewFrame(GridPosition gridPosition, GridSpan gridSpan, float screenHeight)
	{
		var rows = ViewModel.PageLayoutSetting.GridDimension.Rows;
		var frame = ViewModel.GridLayoutValues.RectForGridPosition(gridPosition, gridSpan, rows, screenHeight);
		AdjustFrameForScrollIndicators(gridPosition, gridSpan, ref frame);
		return frame;
	}

	private void UpdateDividers()
	{
		UpdateDividers(new Size(ActualWidth, ActualHeight));
	}

	private void UpdateDividers(Size size)
	{
		// Don't draw dividers till we have a valid size!
		if (size.Width.IsZero(1e-6) || size.Height.IsZero(1e-6))
		{
			return;
		}

		// Make sure we have the right number of divider visuals first in a defined order
		while (_orderedDividerVisuals.Count < VisibleScreens)
		{
			// One divider per screen; the extra one belongs to the bottom of the last screen.
			var spriteVisual = Composition.Compositor.CreateSpriteVisual();
			spriteVisual.Brush = Composition.Compositor.CreateColorBrush(CursorColor.ToWColor());
			spriteVisual.IsVisible = false;
			_root.Children.InsertAtBottom(spriteVisual);
			_orderedDividerVisuals.Add(spriteVisual);
		}

		while (_orderedDividerVisuals.Count > VisibleScreens)
		{
			var n = _orderedDividerVisuals.Count - 1;
			var spriteVisual = _orderedDividerVisuals[n];
			_root.Children.Remove(spriteVisual);
			_orderedDividerVisuals.RemoveAt(n);
			spriteVisual.Dispose();
		}

		var i = 0;
		// Place all divider lines except the last one in their correct spots
		for (; i < VisibleScreens - 1; i++)
		{
			Visual visual = _orderedDividerVisuals[i];
			// Each line sits at round((i + 1) × height − 0.5), with halves rounded up. A height of
			// 768 gives 768, and 767.9 gives 767.
			var fy = (float)Math.Round((i + 1) * ScreenHeight - 0.5, MidpointRounding.AwayFromZero);
			visual.Offset = new Vector3(0, fy, 0);
			visual.Size = new Vector2((float)size.Width, 1);
			// Dividers between screens are visible only in the editor.
			visual.IsVisible = Mode == PageSetMode.Edit;
		}

		// We draw the 'last' divider line off the screen below ether just because it looks better
		// when we steady swipe, and that is the way iPad is in practice
		var lastDivider = _orderedDividerVisuals.LastOrDefault();
		if (lastDivider != null)
		{
			// Here i equals VisibleScreens − 1, so this divider lies at the bottom of the final
			// screen and is always hidden.
			var fy = (float)Math.Round((i + 1) * ScreenHeight - 0.5, MidpointRounding.AwayFromZero);
			lastDivider.Offset = new Vector3(0, fy, 0);
			lastDivider.Size = new Vector2((float)size.Width, 1);
			lastDivider.IsVisible = false;
		}
	}

	#endregion

	#region Grid Element View Model Handling

	private void OnGridElementViewModelsCollectionChanged(object sender, NotifyMappedCollectionChangedEventArgs<GridElementViewModel, GridPosition> eventArgs)
	{
		switch (eventArgs.Action)
		{
			case NotifyMappedCollectionChangedAction.Removed:
				OnRemovedGridElementViewModels(eventArgs.RemovedItems);
				break;
			case NotifyMappedCollectionChangedAction.Moved:
				OnMovedGridElementViewModels(eventArgs.MovedItems);
				break;
			case NotifyMappedCollectionChangedAction.Added:
				OnAddedGridElementViewModels(eventArgs.AddedItems);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private void OnRemovedGridElementViewModels(IEnumerable<GridElementViewModel> removedGridElementViewModels, bool unconventionalDispose = false)
	{
		if (removedGridElementViewModels == null)
		{
			return;
		}

		// A view model with no realized view is disposed directly, except during the
		// unconventional teardown.
		foreach (var vm in removedGridElementViewModels)
		{
			var view = TryGetGridElementView(vm);
			if (view != null)
			{
				RemoveGridElementView(vm, view, () => view.MaybeUnconventionalDispose(unconventionalDispose));
			}
			else if (!unconventionalDispose)
			{
				vm.UnconventionalDispose();
			}
		}
	}

	private void OnMovedGridElementViewModels(IEnumerable<GridElementViewModel> movedElementViewModels)
	{
		// Animate if not scrubbing and we're not resize animating
		var duration = _resizeFrameVisual?.Dragging ?? false
			? ViewModel.ResizeRepositionAnimationDurationMs
			: ViewModel.RepositionAnimationDurationMs;

		// Resize previews use their own duration. Frames set between enabling and disabling
		// animate; frames set afterwards do not.
		EnableRepositionAnimations(true, TimeSpan.FromMilliseconds(duration));

		// Contract drag frames first (elements can be receding and where they're going in grid dictates what is moving around)
		var windowHeight = (float)ScreenHeight;
		foreach (var gem in movedElementViewModels)
		{
			var view = TryGetGridElementView(gem);
			if (view != null &&
				(_currentDraggable == null ||
			 		_currentDraggable.View != view))
			{
				// Raised so a moving element passes over its neighbours. The marquee or resize
				// target is then put back on top.
				view.Visual.BringToTop();

				GetTopMostVisual()?.BringToTop();

				view.Frame = ComputeGridElementViewFrame(gem.GridPosition, gem.GridSpan, windowHeight);
			}
		}

		// Make sure the current gridlayoutvalues are polished off (think if we are in System->Quickbars)
		// and our user has disable animated scrolling, it may not be up to date, causing screen flashing
		if (_hasRendered)
		{
			DoVirtualizeGrid(_gridElementViewModels);
		}

		EnableRepositionAnimations(false);
	}

	private void OnAddedGridElementViewModels(IEnumerable<GridElementViewModel> addedGridElementViewModels)
	{
		PendVirtualizeGrid(addedGridElementViewModels);
	}

	private GridElementView AddGridElementView(
		GridElementViewModel viewModel, 
		BritezaRect frame, 
		Func<long> tracker, 
		bool isScrolling,
		out IVisualCreator queuedCreation)
	{
		queuedCreation = null;

		// Past the 185 ms budget, new views are deferred. They animate in when built unless
		// scrolling or virtualization is disabled. Under the budget, views are built at once
		// without animation.
		var eti = tracker != null && tracker.Invoke() > RenderThreshold;
		var wantsAnimations = eti && 
			!isScrolling &&
			!ViewModel.DisableButtonVirtualization;

		var isResizableViewElement = ResizableGridItem?.GridPosition.Equals(viewModel.GridPosition) ?? false;
		var view = new GridElementView(
			Composition,
			this,
			viewModel,
			frame,
			wantsAnimations,
			FactoryElementView);

		view.DragHost = this;
		view.AccessZoomHandler = this;

		// With virtualization disabled, every stage is built now and nothing is queued.
		if (ViewModel.DisableButtonVirtualization)
		{
			// Keep creating queued visuals until nothing remains
			for (var nextVisualCreator = view.CreateVisualTree(false);
			     nextVisualCreator != null;
			     nextVisualCreator = nextVisualCreator.CreateVisualTree(false)) { }
		}
		else
		{
			// Already over budget, so the whole view is queued, first stage included.
			if (eti)
			{
				// Do the initial stage and pend the rest for later
				queuedCreation = view;
			}
			else
			{
				// Builds the first stage, then checks the budget again. A null tracker, as on the
				// resize path, always builds to completion.
				var nextVisualCreator = view.CreateVisualTree(false);
				if (tracker != null && tracker.Invoke() > RenderThreshold)
				{
					// Pend the rest of the creation once the first stage took us over the threshold
					queuedCreation = nextVisualCreator;
				}
				else
				{
					while (nextVisualCreator != null)
					{
						nextVisualCreator = nextVisualCreator.CreateVisualTree(false);
					}
				}
			}
		}

		void AddVisual()
		{
			if (_marqueeVisual == null)
			{
				_root.Children.InsertAtTop(view.Visual);
			}
			else
			{
				_root.Children.InsertBelow(view.Visual, _marqueeVisual.Visual);
			}

			NotifyChildPeerAdded(view);
		}

		void AddResizeFrameVisual()
		{
			_root.Children.InsertAtBottom(view.Visual);
		}

		// Normal views go beneath the marquee so it stays topmost. The resize target goes to the
		// bottom during a resize drag. When not being dragged, the resize target gets the resize
		// frame attached before insertion.
		Action addVisual = AddVisual;

		// Apply state for resize frame
		if (isResizableViewElement)
		{
			if (!_resizeFrameVisual.Dragging)
			{
				_resizeFrameVisual.Frame = new BritezaRect(new BritezaPoint(0, 0), view.Frame.Size);
				view.AddResizeFrameView(_resizeFrameVisual);
			}
			else
			{
				addVisual = AddResizeFrameVisual;
			}
		}

		addVisual();

		// Registered only after the visual is in the tree. Every lookup of element views goes
		// through this map.
		_viewModelMap[viewModel] = view;
		return view;
	}

	protected virtual IElementView FactoryElementView(GridElementView parent, IElementViewModel viewModel)
	{
		IElementView Factory()
		{
			switch (viewModel.Model.ElementType)
			{
				case ElementType.Button:
					return new ButtonElementView(Composition, parent, (ButtonElementViewModel)viewModel);

				case ElementType.MessageWindow:
					return new MessageWindowElementView(Composition, parent, (MessageWindowElementViewModel)viewModel);

				case ElementType.Transient:
					return FactoryTransientElementView(parent, viewModel);

				default:
					return null;
			}
		}

		return parent == null || viewModel == null ? null : Factory();
	}

	private IElementView FactoryTransientElementView(GridElementView parent, IElementViewModel viewModel)
	{
		if (viewModel is GhostButtonViewModelBase buttonViewModel)
		{
			return FactoryGhostButtonView(parent, buttonViewModel);
		}

		if (viewModel is ScrollButtonViewModel scrollButtonViewModel)
		{
			return new ScrollButtonView(Composition, parent, scrollButtonViewModel);
		}

		return null;
	}

	private IElementView FactoryGhostButtonView(GridElementView parent, GhostButtonViewModelBase viewModel)
	{
		if (viewModel is GhostButtonViewModel ghostButtonViewModel)
		{
			return new GhostButtonView(Composition, parent, ghostButtonViewModel);
		}

		if (viewModel is CopyToGhostButtonViewModel copyGhostButtonViewModel)
		{
			return new CopyToGhostButtonView(Composition, parent, copyGhostButtonViewModel);
		}

		return null;
	}

	private void RemoveGridElementView(GridElementViewModel viewModel, GridElementView view, Action destroyDelegate)
	{
		if (viewModel == null ||
		    view == null)
		{
			return;
		}

		// Tear-down order: screen readers are told first, then interactions and drag hosting end,
		// and queued creation and access zoom are dropped. Only then is the visual removed and the
		// view destroyed through the delegate.
		NotifyChildPeerRemoved(view);
		view.CancelInteractions();
		view.DragHost = null;

		// Removing the view here means no deferred stage is built for a view that is gone.
		_visualCreatorQueue.TryRemove(view);

		if (_currentZoomVisual == view.Visual)
		{
			CancelZoom(view.ElementView.Visual);
		}
		
		_root.Children.Remove(view.Visual);
		_viewModelMap.Remove(viewModel);
		// We used to call UnconventionalDispose here, but we don't really want to call UnconventionalDispose from the UI thread
		destroyDelegate?.Invoke();
	}

	private void UpdateGridCursor()
	{
		if (GridCursorPosition.GridInsertionType == GridInsertionType.Invalid)
		{
			_cursor.Visual.IsVisible = false;
		}
		else
		{
			_cursor.Visual.IsVisible = true;

			var cursorFrame = ViewModel.GridLayoutValues.CursorRectForGridCursorPosition(
				GridCursorPosition,
				ViewModel.PageLayoutSetting.GridDimension.Rows,
				(float)ScreenHeight,
				out var cursorWidth);

			switch (GridCursorPosition.GridInsertionType)
			{
				case GridInsertionType.BeforeColumn:
					// Thin vertical bar between columns
					_cursor.Frame = new BritezaRect(cursorFrame.Left, cursorFrame.Top, cursorWidth, cursorFrame.Height);
					_cursor.BorderWidth = 0;
					_cursor.BackgroundColor = CursorColor;
					_cursor.CornerRadius = 0;
					break;

				case GridInsertionType.BeforeRow:
					// Thin horizontal bar between rows
					AdjustFrameForScrollIndicators(GridCursorPosition.GridPosition, GridCursorPosition.GridSpan, ref cursorFrame);
					_cursor.Frame = new BritezaRect(cursorFrame.Left, cursorFrame.Top, cursorFrame.Width, cursorWidth);
					_cursor.BorderWidth = 0;
					_cursor.BackgroundColor = CursorColor;
					_cursor.CornerRadius = 0;
					break;

				default:
					// Outline around the target cell
					AdjustFrameForScrollIndicators(GridCursorPosition.GridPosition, GridCursorPosition.GridSpan, ref cursorFrame);
					// The outline is grown by twice the cursor width on every side, around a frame
					// with rounded location and floored size.
					_cursor.Frame = Inset(
						new BritezaRect(cursorFrame.Location.Round(), cursorFrame.Size.Floor()),
						-cursorWidth * 2,
						-cursorWidth * 2);
					_cursor.BackgroundColor = BritezaColors.Clear;
					_cursor.BorderColor = CursorColor;
					_cursor.BorderWidth = cursorWidth;
					// Uses the 10 px dot margin as the base radius, widened by the border width.
					_cursor.CornerRadius = VerticalScrollIndicatorDotMargin + cursorWidth;
					break;
			}

			_cursor.Visual.BringToTop();
		}

		// The resize frame is raised last so it sits above the cursor.
		_resizeFrameVisual?.Visual.BringToTop();
	}

	private BritezaRect Inset(BritezaRect rect, float vertical, float horizontal)
	{
		return new BritezaRect(
			rect.Left + horizontal,
			rect.Top + horizontal,
			rect.Width - vertical * 2,
			rect.Height - horizontal * 2);
	}

	#endregion

	#region Drag and Drop

	public bool HasCapture => PointerCaptures?.Count > 0;

	public bool ShouldBeginDragging(IDraggable<GridElementView> draggable)
	{
		if (Mode != PageSetMode.Edit)
		{
			return false;
		}

		if (_resizeFrameVisual?.Dragging ?? false)
		{
			return false;
		}

		if (_currentDraggable?.Dragging ?? false)
		{
			return false;
		}

		return true;
	}

	public void WillBeginDragging(IDraggable<GridElementView> draggable)
	{
		var visual = draggable.View.Visual;
		// Half opacity marks the dragged element. DidEndDragging restores 1.0.
		visual.Opacity = 0.5f;
		visual.BringToTop();

		_currentDraggable = draggable;

		_pressedElement = null;
		_gestureRecognizer.SafeCompleteGesture();

		DisableTouchScrolling();

		if (_resizeFrameVisual != null)
		{
			if (draggable.View.ViewModel.GridPosition.Equals(_resizeFrameVisual.ResizableItem.GridPosition))
			{
				// The resize handles fade out when the resize target itself is dragged.
				_resizeFrameVisual.SetVisible(false, 100);
			}
		}
	}

	public void ValidateDragOffset(IDraggable<GridElementView> draggable, ref Point offset)
	{
		// NOTE: When viewing a child page of a pageset, the pageset it still actively updating
		// its offset regardless of being visible. During that time you can potentially apply
		// a drag offset leading to an invalid offset. So get it while you can. We treat this
		// like the scroll view is infinitely tall for now, which might be a little coarse.
		var containingRect = new Rect(
			0,
			_scrollView.VerticalOffset - 50,
			_scrollView.ActualWidth,
			_scrollView.ActualHeight + 100);

		// The allowed area is the viewport plus 50 px above and below, cut to the scroll extent.
		// Each axis of the offset is shortened so the frame's edge stops at that area. Example:
		// viewport offset 200 gives an allowed top of 150. A frame at top 300 dragged by −300 gets
		// −150.
		var scrollableRect = new Rect(0, 0, _scrollView.ExtentWidth, _scrollView.ExtentHeight);
		containingRect.Intersect(scrollableRect);

		// Some time later maybe scroll them into a valid region
		var frame = draggable.View.Frame;
		if (offset.X < 0)
		{
			if (frame.Left + offset.X < containingRect.Left)
			{
				offset.X = containingRect.Left - frame.Left;
			}
		}
		else if (offset.X > 0)
		{
			if (frame.Right + offset.X > containingRect.Right)
			{
				offset.X = containingRect.Right - frame.Right;
			}
		}

		if (offset.Y < 0)
		{
			if (frame.Top + offset.Y < containingRect.Top)
			{
				offset.Y = containingRect.Top - frame.Top;
			}
		}
		else if (offset.Y > 0)
		{
			if (frame.Bottom + offset.Y > containingRect.Bottom)
			{
				offset.Y = containingRect.Bottom - frame.Bottom;
			}
		}
	}

	public void DidDrag(IDraggable<GridElementView> draggable, Point offset)
	{
		if (draggable.CanAutoscroll)
		{
			var frame = draggable.View.Frame;
			var adjustedFrame = new BritezaRect(
				frame.Left,
				frame.Top - (float)_scrollView.VerticalOffset,
				frame.Width,
				frame.Height);
			MaybeAutoscrollForDrag(adjustedFrame);
		}

		UpdateCurrentGridCursor();
	}

	public void DidEndDragging(IDraggable<GridElementView> draggable, bool cancelled)
	{
		// Cleared first because EnableRepositionAnimations strips animations from
		// _currentDraggable. The dragged visual can only animate back into its cell once this is
		// null.
		_currentDraggable = null;

		CancelAutoscroll();

		_gridCursorPosition.GridInsertionType = GridInsertionType.Invalid;
		UpdateGridCursor();

		GetTopMostVisual()?.BringToTop();

		StopRepositionTimer();
		if (_repositioning)
		{
			if (cancelled)
			{
				ViewModel.RevertReposition();
			}
			else
			{
				ViewModel.CommitReposition();
			}

			_repositioning = false;
		}

		// Animations are attached to the dragged visual only, around the frame and opacity change.
		// It glides from the drop point to its cell and back to full opacity, and later changes
		// apply without animation.
		EnableRepositionAnimations(true, draggable.View.Visual.AsEnumerable<Visual>());

		// Reselect the element based on the (possibly) updated grid positions from the view model
		draggable.View.Frame = ComputeGridElementViewFrame(
			draggable.View.ViewModel.GridPosition,
			draggable.View.ViewModel.GridSpan,
			(float)ScreenHeight);
		draggable.View.Visual.Opacity = 1.0f;

		EnableRepositionAnimations(false, draggable.View.Visual.AsEnumerable<Visual>());

		ReEnableTouchScrollingIfNecessary();
	}

	private void CancelAutoscroll()
	{
		if (_autoscrollTimer != null)
		{
			_autoscrollTimer.Stop();
			_autoscrollTimer = null;
			_autoscrollDistance = 0;
			_autoscrollVerticalOffset = null;
		}
	}

	// We disable scrolling while we drag, since it is easy to scroll and lose our place. The downside
	// is that the little scroll indicator at the side of the pageset page is now not functional since
	// none of the for-real grid view elements actually cover it. Possible hackaround for that would
	// to somehow programmatically disable ink rendering for the mouse pointer, and continue to dispatch
	// events while dragging. There is no way to scroll with the keyboard, so we would just need to
	// ignore or translate those presses. Seems wonky.
	private void DisableTouchScrolling()
	{
		_touchScrollingDisabled = true;
		// These saved settings are what ReEnableTouchScrollingIfNecessary restores.
		_preDragVerticalScrollMode = _scrollView.VerticalScrollMode;
		_preDragVerticalScrollVisibility = _scrollView.VerticalScrollBarVisibility;
		_scrollView.CancelDirectManipulations();
		_scrollView.VerticalScrollMode = ScrollMode.Disabled;
		_scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
	}

	private void ReEnableTouchScrollingIfNecessary()
	{
		if (!_touchScrollingDisabled)
		{
			return;
		}

		_scrollView.VerticalScrollMode = _preDragVerticalScrollMode;
		_scrollView.VerticalScrollBarVisibility = _preDragVerticalScrollVisibility;
		if (_resizeFrameVisual != null)
		{
			_resizeFrameVisual.SetVisible(true, 100);
		}

		_touchScrollingDisabled = false;
	}

	private void RestartRepositionTimer()
	{
		StopRepositionTimer();
		_repositionTimer = new DispatcherTimer();
		_repositionTimer.Interval = TimeSpan.FromMilliseconds(ViewModel.PreviewTimerMs);
		_repositionTimer.Tick += RepositionTimerFired;
		_repositionTimer.Start();
	}

	private void StopRepositionTimer()
	{
		if (_repositionTimer != null)
		{
			_repositionTimer.Tick -= RepositionTimerFired;
			_repositionTimer.Stop();
			_repositionTimer = null;
		}
	}

	private void UpdateCurrentGridCursor()
	{
		if (_currentDraggable == null)
		{
			return;
		}

		// Current drag can be killed e.g. cross sliding when the view is gone
		if (ViewModel == null)
		{
			return;
		}

		// We could potentially compute the grid positions that would be impacted
		// by a given drag update and queue those up in an operation. We'd maybe
		// need to include the pending operation time in our jig time translations 
		// as well so that it all works out
		var frame = _currentDraggable.View.Frame;
		var touchPoint = _currentDraggable.TouchPoint.ToBritezaPoint();

		// Otherwise if we're repositioning, this is the last frame before being finalized
		if (_repositioning)
		{
			var x = touchPoint.X + frame.Location.X;
			var y = touchPoint.Y + frame.Location.Y;

			// The absolute touch point is clamped to the scroll extent before the hold check.
			x = x < 0.0f ? 0.0f : x > _scrollView.ExtentWidth ? (float)_scrollView.ExtentWidth : x;
			y = y < 0.0f ? 0.0f : y > _scrollView.ExtentHeight ? (float)_scrollView.ExtentHeight : y;

			var absoluteTouchPoint = new BritezaPoint(x, y);
			// An applied reposition preview holds while the touch stays within
			// DragPreviewHoldRadius of where the preview began. Leaving that radius reverts the
			// preview and a new position is proposed.
			if (_repositionTouchPoint.Distance(absoluteTouchPoint) <
			    GridViewModel.DragPreviewHoldRadius)
			{
				return;
			}

			GridCursorPosition = default;
			_repositioning = false;
			ViewModel.RevertReposition();
		}

		// Recompute the next cursor position
		var nextGridCursorPosition = ViewModel.ProposeDragReposition(frame, touchPoint, _currentDraggable.View.ViewModel);

		// This can happen because the proposed cursor won't change until the next grid entry value
		// changes.
		if (nextGridCursorPosition.Equals(GridCursorPosition))
		{
			// For the same proposal, the preview timer restarts only if the touch moved more than
			// PreviewTimerDragThreshold since the previous update. A pointer that is nearly still
			// therefore lets the timer run out and trigger the preview.
			if (GridCursorPosition.GridInsertionType != GridInsertionType.Invalid)
			{
				CurrentDraggableTouchPoint(out var absoluteTouchPoint);
				if (absoluteTouchPoint.Distance(_lastDragTouchPosition) >
				    GridViewModel.PreviewTimerDragThreshold)
				{
					RestartRepositionTimer();
				}

				_lastDragTouchPosition = absoluteTouchPoint;
			}
		}
		else
		{
			GridCursorPosition = nextGridCursorPosition;
			if (GridCursorPosition.GridInsertionType == GridInsertionType.Invalid)
			{
				StopRepositionTimer();
			}
			else
			{
				CurrentDraggableTouchPoint(out _lastDragTouchPosition);
				RestartRepositionTimer();
			}
		}
	}

	private void RepositionTimerFired(object sender, object o)
	{
		if (_repositionTimer == null)
		{
			return;
		}

		StopRepositionTimer();

		// We can easily get here without having anything to do
		if (GridCursorPosition.GridInsertionType == GridInsertionType.Invalid ||
		    _repositioning ||
		    _currentDraggable?.View.ViewModel == null ||
		    ViewModel == null)
		{
			return;
		}

		if (!CurrentDraggableTouchPoint(out _repositionTouchPoint))
		{
			return;
		}

		// After the preview is applied, the cursor field is set directly to the dragged element's
		// new cell with no insertion. Bypassing the property leaves the cursor visual untouched,
		// and the next proposal is compared against this value.
		ViewModel.PerformReposition(GridCursorPosition, _currentDraggable.View.ViewModel);
		_repositioning = true;

		// Last cursor position will be exactly where we want it to be for feedback as the grid elements are moved around,
		// since we hid the cursor, just emulate the position below instead
		_gridCursorPosition = new GridCursorPosition
		{
			GridPosition = _currentDraggable.View.ViewModel.GridPosition,
			GridInsertionType = GridInsertionType.Invalid,
			GridSpan = GridSpan.Unit
		};
	}

	private bool CurrentDraggableTouchPoint(out BritezaPoint touchPoint)
	{
		if (_currentDraggable == null)
		{
			touchPoint = new BritezaPoint();
			return false;
		}

		var frame = _currentDraggable.View.Frame;
		var touchPoint1 = _currentDraggable.TouchPoint.ToBritezaPoint();
		touchPoint = new BritezaPoint(
			touchPoint1.X + frame.Location.X,
			touchPoint1.Y + frame.Location.Y);
		return true;
	}

	#endregion

	#region Touch/Pointer Drag Scrolling

	// Computes distance required to move to trigger autoscroll in the given direction per frame,
	// moving slower / faster based on the provided proximity
	private float AutoscrollDistanceForProximityToEdge(float proximity)
	{
		// Ceiling to make sure we always scroll at least 1 pixel and when we're over threshold we end up at maximum distance as well
		return (float)Math.Ceiling((AutoscrollThreshold - proximity) / 3.5f);
	}

	private void MaybeAutoscrollForDrag(BritezaRect revealFrameInScrollView)
	{
		if (ScrollModeForPageType == ScrollMode.Disabled)
		{
			return;
		}

		// Shrink the frame if it is taller than the dedicated scrollable space (scrollview height - 4 * threshold)
		var maximumHeight = Math.Max(0, _scrollView.ActualHeight - 4 * AutoscrollThreshold);
		// Example: a viewport of 800 leaves 800 − 4 × 50 = 600. A 700 px frame is trimmed by 50 px
		// at top and bottom, keeping its centre line.
		if (revealFrameInScrollView.Height > maximumHeight)
		{
			// We want to chop an equal frame inset from the top and bottom of the frame passed in so
			// that we maintain the same center line
			var vInset = 0.5 * (revealFrameInScrollView.Height - maximumHeight);

			// This is in a variable so we can potentially, in the future. base autoscroll decision on 
			// the desire to get the entire frame on screen
			revealFrameInScrollView = revealFrameInScrollView.ToWRect().Inset(0, vInset).ToBritezaRect();
		}

		var distanceFromTopEdge = (float)revealFrameInScrollView.Top;
		var distanceFromBottomEdge = (float)(_scrollView.ActualHeight - revealFrameInScrollView.Bottom);
		AutoScrollInternal(distanceFromTopEdge, distanceFromBottomEdge);
	}

	private void AutoScrollInternal(float distanceFromTop, float distanceFromBottom)
	{
		if (distanceFromTop < AutoscrollThreshold)
		{
			// The step per tick is ceil((50 − distance) / 3.5) px. At the edge (0 px) this gives
			// 15, at 45 px it gives 2, and a point 20 px past the edge gives 20. The top edge
			// takes precedence over the bottom.
			_autoscrollDistance = -AutoscrollDistanceForProximityToEdge(distanceFromTop);
		}
		else if (distanceFromBottom < AutoscrollThreshold)
		{
			_autoscrollDistance = AutoscrollDistanceForProximityToEdge(distanceFromBottom);
		}
		else
		{
			// Don't start autoscroll
			_autoscrollDistance = 0;
			return;
		}

		// We have work to do and a timer not running, so start it running
		if (_autoscrollTimer == null)
		{
			// Ticks at about 60 Hz. It stops itself once _autoscrollDistance is 0, which happens
			// when the pointer leaves both edge bands.
			_autoscrollTimer = new DispatcherTimer();
			_autoscrollTimer.Interval = TimeSpan.FromSeconds(1.0 / 60);
			_autoscrollTimer.Tick += (sender, o) =>
			{
				if (Math.Abs(_autoscrollDistance) < float.Epsilon)
				{
					_autoscrollTimer?.Stop();
					_autoscrollTimer = null;
					_autoscrollVerticalOffset = null;
				}
				else
				{
					// Builds on the last requested offset rather than VerticalOffset, which may
					// not yet reflect the previous ChangeView, so consecutive ticks accumulate.
					var currentVerticalOffset = _autoscrollVerticalOffset ?? _scrollView.VerticalOffset;
					var minimumScroll = currentVerticalOffset * -1;
					var maximumScroll = _scrollView.ExtentHeight -
					                    (_scrollView.ActualHeight + currentVerticalOffset);

					// Clamped so the offset stays between 0 and ExtentHeight − ActualHeight. At
					// either end the step is 0 and no view change is requested, but the timer
					// keeps running.
					var distanceToScroll =
						_autoscrollDistance < minimumScroll ? minimumScroll :
						_autoscrollDistance > maximumScroll ? maximumScroll :
						_autoscrollDistance;

					if (Math.Abs(distanceToScroll) > float.Epsilon)
					{
						var scrollTo = currentVerticalOffset + distanceToScroll;

						// Update time stamps as we move so that when we stop moving we can
						// lastDragTouchAbsolutePosition translate consistently
						_scrollView.ChangeView(null, scrollTo, null, disableAnimation: true);
						_autoscrollVerticalOffset = scrollTo;
					}
				}
			};
			_autoscrollTimer.Start();
		}
	}

	#endregion

	#region Reposition Animation

	private void EnableRepositionAnimations(bool enable)
	{
		EnableRepositionAnimations(
			enable,
			TimeSpan.FromMilliseconds(ViewModel.RepositionAnimationDurationMs),
			_viewModelMap.Values.Select(v => v.Visual));
	}

	private void EnableRepositionAnimations(bool enable, TimeSpan duration)
	{
		EnableRepositionAnimations(enable, duration, _viewModelMap.Values.Select(v => v.Visual));
	}

	private void EnableRepositionAnimations(bool enable, IEnumerable<Visual> visuals)
	{
		EnableRepositionAnimations(
			enable,
			TimeSpan.FromMilliseconds(ViewModel.RepositionAnimationDurationMs),
			visuals);
	}

	private void EnableRepositionAnimations(bool enable, TimeSpan duration, IEnumerable<Visual> visuals)
	{
		ImplicitAnimationCollection animations = null;
		if (enable)
		{
			animations = RepositionAnimations;
		}

		// Enabling animations means setting the duration (this is used during resize e.g.)
		if (enable)
		{
			// The collection and its animations are shared by every visual, so setting Duration
			// here changes it for all of them.
			foreach (var kvp in animations)
			{
				// This is an artifact of the code not my documentation workload at the moment
				// so if it bites anyone else, I get forgiveness now
				if (kvp.Value is KeyFrameAnimation kfa)
				{
					kfa.Duration = duration;
				}
			}
		}

		foreach (var visual in visuals)
		{
			visual.ImplicitAnimations = animations;
		}

		// To prevent weirdness on screens during and after drag and positioned bounds have changed
		// we clear the animations coming into play here for the element being dragged.
		if (enable && _currentDraggable != null)
		{
			_currentDraggable.View.Visual.ImplicitAnimations = null;
		}
	}

	#endregion

	#region Resizing (Drag and Command)

	public GridViewModel.IResizableGridItem ResizableGridItem
	{
		get => _resizeFrameVisual?.ResizableItem;
		set
		{
			// Get rid of any existing live resize handles
			if (_resizeFrameVisual != null)
			{
				// The old frame is ended as cancelled and detached from its element before a new
				// one is made.
				_resizeFrameVisual.EndDragResizing(true);
				var oldGem = _gridElementViewModels.Get(_resizeFrameVisual.ResizableItem.GridPosition);
				var oldElementView = TryGetGridElementView(oldGem);
				if (oldElementView != null)
				{
					oldElementView.RemoveResizeFrameView();
				}
				_resizeFrameVisual = null;
			}

			if (value != null)
			{
				// Assigned before the element view is looked up or created, because
				// AddGridElementView reads ResizableGridItem from it to decide whether to attach
				// the frame.
				_resizeFrameVisual = new ResizeFrameVisual(
					Composition,
					this,
					value,
					ViewModel.ResizeFrameWidth,
					ViewModel.ResizeHandleDotDiameter,
					ViewModel.ResizeFrameColor,
					ViewModel.ResizeHandleTouchRadius);

				var gem = _gridElementViewModels.Get(value.GridPosition);
				var elementView = TryGetGridElementView(gem);
				if (elementView == null)
				{
					// Only the grid element view model is really available for this element, render non animated
					// feedback directly until a normal grid element view is hooked up
					var frame = ComputeGridElementViewFrame(gem.GridPosition, gem.GridSpan, (float)ScreenHeight);
					gem.AccessibilityBounds = this.ToApplicationRect(new BritezaRect(frame.Left, frame.Top - (float)_scrollView.VerticalOffset, frame.Width, frame.Height))
						.ToBritezaAccessRect();
					// Built synchronously with no tracker, so nothing is queued and the view and
					// its resize frame exist before this setter returns.
					AddGridElementView(gem, frame, null, false, out var queuedCreation);
				}
				else
				{
					_resizeFrameVisual.Frame = new BritezaRect(new BritezaPoint(0, 0), elementView.Frame.Size);
					elementView.AddResizeFrameView(_resizeFrameVisual);
					elementView.Visual.BringToTop();
				}
			}
		}
	}

	public bool DragResizing => _resizeFrameVisual?.Dragging ?? false;

	public bool ShouldBeginDragResizing(ResizeFrameVisual resizeFrameVisual)
	{
		if (_resizeFrameVisual != resizeFrameVisual)
		{
			return false;
		}

		if (Mode != PageSetMode.Edit)
		{
			return false;
		}

		if (_currentDraggable?.Dragging ?? false)
		{
			return false;
		}

		return true;
	}

	public void DidBeginDragResizing(ResizeFrameVisual resizeFrameVisual)
	{
		// Make sure frame and resize parts are in the dimensions that match those of the
		// current element being resized since we may have scrolled (it is possible to
		// do this) since we last rendered
		if (resizeFrameVisual != _resizeFrameVisual)
		{
			return;
		}

		var gem = _gridElementViewModels.Get(_resizeFrameVisual.ResizableItem.GridPosition);
		var elementView = TryGetGridElementView(gem);
		// The element's origin in content coordinates, used by DidDragResize to map touches.
		_resizeOriginPoint = MapPoint(elementView, new Point(0, 0), true);

		// Get us out of scrollcontent and into the GridView - this allows us to constantly
		// autoscroll the frame itself under the touch point without displacing or hosing up 
		// the underlying scroll view or contnet thereof. This is done with the idea of potentially
		// animating the frame into a final position in the future when we ensure it is fully on screen, but
		// we don't have such a step currently implemented

		// Hide the resize handles and move the frame visual up into the context of GridView
		_resizeFrameVisual.SetResizeHandlesVisible(false, 100);
		// Re-parented into _root at the element's offset, so it keeps the same position outside
		// the element view.
		_resizeFrameVisual.Visual.Parent.Children.Remove(_resizeFrameVisual.Visual);
		_resizeFrameVisual.Visual.Offset = elementView.Visual.Offset;
		_root.Children.InsertAtTop(_resizeFrameVisual.Visual);

		DisableTouchScrolling();
	}

	public void DidDragResize(ResizeFrameVisual resizeFrameVisual, BritezaPoint touchPointInGridElementViewSpace)
	{
		if (resizeFrameVisual != _resizeFrameVisual)
		{
			return;
		}

		var touchPoint = MapPoint(
				_resizeOriginPoint,
				touchPointInGridElementViewSpace.ToWPoint(),
				true)
			.ToBritezaPoint();

		var frame = _resizeFrameVisual.Frame;
		var resizeHandle = _resizeFrameVisual.ResizeHandle;
		ViewModel.UpdateDragResizeFrame(_resizeFrameVisual.ResizableItem.GridPosition, ref touchPoint, ref frame, ref resizeHandle);
		_resizeFrameVisual.ResizeHandle = resizeHandle;
		_resizeFrameVisual.Frame = frame;

		// A zero-size rect at the touch point in viewport terms, so autoscroll follows the finger,
		// not the frame.
		var adjustedPoint = new BritezaPoint(touchPoint.X, touchPoint.Y - (float)_scrollView.VerticalOffset);
		
		MaybeAutoscrollForDrag(new BritezaRect(adjustedPoint, new BritezaSize(0, 0)));

		if (_previewingResize)
		{
			// Same hold rule as repositioning, measured in element-view space.
			if (_resizePreviewTouchPoint.Distance(touchPointInGridElementViewSpace) <
			    GridViewModel.DragPreviewHoldRadius)
			{
				return;
			}

			GridCursorPosition = default;
			_previewingResize = false;
			ViewModel.RevertResize();
		}

		// Update the drag repositioning position based on the touch point with the frame so all the
		// active state is up to date with respect to the cursor and the frame
		var nextGridCursorPosition = ViewModel.ProposeDragResize(frame, _gridElementViewModels.Get(_resizeFrameVisual.ResizableItem.GridPosition));

		// This can happen because the proposed cursor won't change until the next grid entry value
		// changes.
		if (nextGridCursorPosition.Equals(GridCursorPosition))
		{
			if (GridCursorPosition.GridInsertionType != GridInsertionType.Invalid)
			{
				if (touchPointInGridElementViewSpace.Distance(_lastDragResizeTouchPoint) >
				    GridViewModel.PreviewTimerDragThreshold)
				{
					RestartResizePreviewTimer();
				}

				_lastDragResizeTouchPoint = touchPointInGridElementViewSpace;
			}
		}
		else
		{
			GridCursorPosition = nextGridCursorPosition;
			if (GridCursorPosition.GridInsertionType == GridInsertionType.Invalid)
			{
				StopResizePreviewTimer();
			}
			else
			{
				_lastDragResizeTouchPoint = touchPointInGridElementViewSpace;
				RestartResizePreviewTimer();
			}
		}
	}

	public void DidEndDragResizing(ResizeFrameVisual resizeFrameVisual, bool cancelled)
	{
		GridCursorPosition = default;

		if (_autoscrollTimer != null)
		{
			_autoscrollTimer.Stop();
			_autoscrollTimer = null;
			_autoscrollDistance = 0;
			_autoscrollVerticalOffset = null;
		}

		StopResizePreviewTimer();
		if (_previewingResize)
		{
			if (cancelled)
			{
				ViewModel.RevertResize();
			}
			else
			{
				ViewModel.CommitResize();
			}
			_previewingResize = false;
		}

		// Move the frame visual back down into the context of the element, in case a drag was in place when
		// the element is moving around. We don't want to move those independently while being resized.
		// We DO bring the resize frame visual forward into the context of the current element being resized
		// to make it clear which element is being adjusted, however.
		if (_resizeFrameVisual.Visual.Parent == _root)
		{
			_root.Children.Remove(_resizeFrameVisual.Visual);
		}

		var gem = _gridElementViewModels.Get(_resizeFrameVisual.ResizableItem.GridPosition);
		var elementView = TryGetGridElementView(gem);
		elementView.Visual.BringToTop();

		var gfe = elementView.Frame;
		// The frame location is made relative to the element before it goes back inside the
		// element view.
		var frct = _resizeFrameVisual.Frame.Location;
		var relativePoint = new BritezaPoint(frct.X - gfe.Left, frct.Y - gfe.Top);
		_resizeFrameVisual.Visual.Offset = new Vector3(relativePoint.X, relativePoint.Y, 0);

		// Move the frame visual back into the element view and clean up incidentals
		elementView.AddResizeFrameView(_resizeFrameVisual);

		// We need to preapply all of the animations so that the frame doesn't animate into its final position
		EnableRepositionAnimations(true, _resizeFrameVisual.Visual.AsEnumerable<Visual>());
		_resizeFrameVisual.Frame = new BritezaRect(new BritezaPoint(0, 0), gfe.Size);
		EnableRepositionAnimations(false, _resizeFrameVisual.Visual.AsEnumerable<Visual>());
		_resizeFrameVisual.SetResizeHandlesVisible(true, 500);

		ReEnableTouchScrollingIfNecessary();
	}

	private void RestartResizePreviewTimer()
	{
		StopResizePreviewTimer();
		_resizePreviewTimer = new DispatcherTimer();
		_resizePreviewTimer.Interval = TimeSpan.FromMilliseconds(GridViewModel.ResizePreviewTimerMs);
		_resizePreviewTimer.Tick += ResizePreviewTimerFired;
		_resizePreviewTimer.Start();
	}

	private void StopResizePreviewTimer()
	{
		if (_resizePreviewTimer != null)
		{
			_resizePreviewTimer.Tick -= ResizePreviewTimerFired;
			_resizePreviewTimer.Stop();
			_resizePreviewTimer = null;
		}
	}

	private void ResizePreviewTimerFired(object sender, object o)
	{
		if (_resizePreviewTimer == null)
		{
			return;
		}

		StopResizePreviewTimer();
		if (GridCursorPosition.GridInsertionType == GridInsertionType.Invalid ||
		    _previewingResize)
		{
			return;
		}

		_resizePreviewTouchPoint = _lastDragResizeTouchPoint;
		ViewModel.PerformResize(GridCursorPosition, _gridElementViewModels.Get(_resizeFrameVisual.ResizableItem.GridPosition));
		_previewingResize = true;
	}

	#endregion

	#region Dynamic Rendering Scale Support

	private void OnRasterizationScaleChanged(object sender, EventArgs args)
	{
		// Cancel current render tasks & really start fresh
		_visualCreatorQueue.Cancel();
		// Root size changes will inform all views to update their resolution stuffs
	}

	#endregion

	#region Point Translation

	public GridElementView GetGridElementView(GridElementViewModel viewModel)
	{
		return TryGetGridElementView(viewModel);
	}

	/// <summary>
	/// Note that this method only accounts for the scrolling offset if 'child'
	/// is in the scroll content and not smeared off on the sides of the window
	/// property (which it can be)
	/// </summary>
	public Point MapPoint(GridElementView child, Point childPoint, bool addScrollOffset = false)
	{
		return MapPoint(child.Frame.Location.ToWPoint(), childPoint, addScrollOffset);
	}

	/// <summary>
	/// Note that this method only accounts for the scrolling offset if 'child'
	/// is in the scroll content and not smeared off on the sides of the window
	/// property (which it can be)
	/// </summary>
	public Point MapPoint(Point childOrigin, Point childPoint, bool addScrollOffset)
	{
		var point = new Point(
			childOrigin.X + childPoint.X,
			childOrigin.Y + childPoint.Y);

		// With true the result stays in scroll-content coordinates. With false the scroll offset
		// is subtracted, giving viewport coordinates.
		if (!addScrollOffset)
		{
			point = new Point(point.X, point.Y - _scrollView.VerticalOffset);
		}

		return point;
	}

	private Point TranslatePointerPoint(Point position, GridElementView source)
	{
		// Scoot update XY to be relative to scroll content instead of to the window
		position.Y += _scrollView.VerticalOffset;
		// Converts a viewport point to an element-local one. Example: y 100 at scroll offset 800,
		// over an element whose top is 850, gives 50.
		var x = position.X - source.Frame.Left;
		var y = position.Y - source.Frame.Top;
		return new Point(x, y);
	}

	#endregion

	#region Search

	private bool HitTestSearchScrollVisual(Point position)
	{
		// A hit counts only in Search mode while the arrow is shown, that is, while the result is
		// on another screen.
		if (_searchScrollVisual != null && Mode == PageSetMode.Search)
		{
			var screen = CurrentScreen;
			if (_searchResultScreen != screen)
			{
				return _searchScrollVisual.HitTest(position);
			}
		}

		return false;
	}

	private void UpdateSearchScollIndicator()
	{
		UpdateSearchScollIndicator(new Size(ActualWidth, ActualHeight));
	}

	private void RemoveSearchScrollIndicator()
	{
		if (_searchScrollVisual != null)
		{
			_searchScrollVisual.Opacity = 0.0f;
			_searchScrollArrowVisual.Visual.StopAnimation("Offset.Y");
			_searchScrollDir = ScrollDirection.None;
		}
	}

	private void UpdateSearchScollIndicator(Size size)
	{
		if (size.Width.IsZero(1e-6) || size.Height.IsZero(1e-6))
		{
			return;
		}

		// Shown only for swipe navigation, unless the view model asks for it anyway.
		if (ViewModel.NavigationType != NavigationType.Swipe &&
			!ShouldShowHighlightScrollBar)
		{
			RemoveSearchScrollIndicator();
			return;
		}

		var screen = ViewModel.VisibleScreen;
		// −1 means no search result. No arrow is shown when the result is on the screen already
		// visible.
		if (_searchResultScreen == -1 || _searchResultScreen == screen)
		{
			RemoveSearchScrollIndicator();
			return;
		}

		if (_searchResultScreen != -1 && _searchResultScreen != screen)
		{
			const float margin = 0.1f;
			if (_searchScrollVisual == null)
			{
				// Created once and attached to the ScrollViewer's visual rather than the scrolled
				// content. Opacity changes fade over 350 ms.
				_searchScrollVisual = Composition.Compositor.CreateSpriteVisual();
				_searchScrollVisual.Brush = Composition.Compositor.CreateColorBrush(SearchScrollIndicatorColor.ToWColor());
				_searchScrollVisual.Opacity = 0;
				var changeOpacity = Composition.Compositor.CreateScalarKeyFrameAnimation();
				changeOpacity.Target = "Opacity";
				changeOpacity.InsertExpressionKeyFrame(1, "this.FinalValue");
				changeOpacity.Duration = TimeSpan.FromMilliseconds(350);
				var newImplicitAnimation = Composition.Compositor.CreateImplicitAnimationCollection();
				newImplicitAnimation["Opacity"] = changeOpacity;
				_searchScrollVisual.ImplicitAnimations = newImplicitAnimation;
				var fillVisual = GetScrollViewVisual();
				fillVisual.Children.InsertAtTop(_searchScrollVisual);
				_searchScrollArrowVisual = new SimpleImageVisual(Composition, null);
				_searchScrollVisual.Children.InsertAtTop(_searchScrollArrowVisual.Visual);
			}

			_searchScrollDir = _searchResultScreen > screen ? ScrollDirection.Down : ScrollDirection.Up;
			var x = 0;
			var w = (float)size.Width;
			// The band is 10% of the height, at the bottom or top. Example: a height of 800 gives
			// an 80 px band, a 12 px arrow margin and an 80 × 56 arrow centred horizontally.
			var h = (float)size.Height * margin;
			var y = _searchScrollDir == ScrollDirection.Down ? (float)size.Height - h : 0;
			_searchScrollVisual.SetFrame(new BritezaRect(x, y, w, h));
			_searchScrollVisual.Opacity = 1;
			var arrowMargin = h * .15f;
			var arrowSize = h;
			_searchScrollArrowVisual.Frame = new BritezaRect((w - arrowSize) / 2, arrowMargin, arrowSize, arrowSize - 2 * arrowMargin);
			_searchScrollArrowVisual.Image = _searchScrollDir == ScrollDirection.Down ? SearchScrollDownImage : SearchScrollUpImage;
			// The arrow bobs between margin ± half the margin (6 and 18 px for a 12 px margin)
			// every 650 ms, first moving in the scroll direction.
			var animationOffset = arrowMargin * .5f;
			var topAnimationOffset = arrowMargin + animationOffset;
			var bottomAnimationOffset = arrowMargin - animationOffset;
			var animation = Composition.Compositor.CreateScalarKeyFrameAnimation();
			animation.InsertKeyFrame(0, _searchScrollDir == ScrollDirection.Down ? bottomAnimationOffset : topAnimationOffset);
			animation.InsertKeyFrame(1, _searchScrollDir == ScrollDirection.Down ? topAnimationOffset : bottomAnimationOffset);
			animation.IterationBehavior = AnimationIterationBehavior.Forever;
			animation.Direction = AnimationDirection.AlternateReverse;
			animation.Duration = TimeSpan.FromMilliseconds(650);
			_searchScrollArrowVisual.Visual.StartAnimation("Offset.Y", animation);
		}
	}

	#endregion

	#region Scroll Indicator
	
	private void UpdateScrollVisuals()
	{
		UpdateScrollVisuals(new Size(ActualWidth, ActualHeight));
	}

	private void UpdateScrollVisuals(Size size)
	{
		if (size.Width.IsZero(1e-6) || size.Height.IsZero(1e-6))
		{
			return;
		}

		var attachedVisual = GetScrollViewVisual();
		if (attachedVisual == null)
		{
			return;
		}

		// Even if/when a single screen, we can swipe to flip page over to an even tinier page, so we
		// need the scroll indicator there for the elided style look
		var shouldDraw = ShouldScrollIndicatorDraw();

		// Properly create/update the scroll indicator visual
		if (shouldDraw)
		{
			var shouldAttach = MaybeCreateScrollIndicatorVisual();
			if (shouldAttach)
			{
				attachedVisual.Children.InsertAtTop(_scrollIndicatorVisual.Visual);
			}
		}
		else if (_scrollIndicatorVisual != null)
		{
			attachedVisual.Children.Remove(_scrollIndicatorVisual.Visual);
			_scrollIndicatorVisual.Dispose();
			_scrollIndicatorVisual = null;
		}

		if (_scrollIndicatorVisual == null)
		{
			return;
		}

		// Its safe to invoke rasterization at this point if necessary
		_scrollIndicatorVisual.Frame = new BritezaRect(
			ScrollIndicatorLocation == ScrollIndicatorLocation.Left
				? 0
				: ((float)size.Width - ScrollIndicatorWidth), 0,
			ScrollIndicatorWidth,
			(float)size.Height);
	}

	private bool MaybeCreateScrollIndicatorVisual()
	{
		if (_scrollIndicatorVisual != null)
		{
			return false;
		}
			
		// The drawing callback reads _visibleScreens and CurrentScreen when it runs, so Invalidate
		// is enough to redraw after a scroll or screen count change.
		_scrollIndicatorVisual = new SurfaceVisual(Composition, (composition, surface, drawingLock) =>
		{
			lock (drawingLock)
			{
				using var ds = composition.CreateDrawingSession(surface, out var w, out var h);

				var ww = (float)w;
				var hh = (float)h;

				var cb = new CanvasSolidColorBrush(ds, CalcScrollIndicatorDotColor().ToWColor());

				var cx = ww / 2;
				// Dots take 6 px each plus 10 px between them. Five screens need 30 + 40 = 70 px,
				// centred in a 600 px strip starting at y = 268. If the dots don't fit, they start
				// at y = 6 and the tail is replaced by three 3 px dots.
				var totalDotArea = ScrollIndicatorDotSize * _visibleScreens + VerticalScrollIndicatorDotMargin * (_visibleScreens - 1);
				bool elideDots = false;
				float cy;

				if (totalDotArea < hh)
				{
					// Place them centered vertically
					cy = (hh - totalDotArea) / 2 + ScrollIndicatorDotSize / 2;
				}
				else
				{
					elideDots = true;
					cy = ScrollIndicatorElidedDotSize * 2;
				}

				// Space reserved at the bottom for the three elided dots
				var elidedDotsArea = 3 * ScrollIndicatorElidedDotSize + 2 * (ScrollIndicatorElidedDotSize + VerticalScrollIndicatorElidedDotMargin);

				for (var i = 0; i < _visibleScreens; i++)
				{
					// Can happen if rasterization has been initially submitted before being the window gets the 
					// render size it needs - quick return since the pend visual update rerun should invoke rendering 
					// again when the visual has the correct final size
					if (cy > hh)
					{
						break;
					}

					// The tail area is 3 × 3 + 2 × (3 + 4) = 23 px. The small dots are lit when
					// the current screen is at or past the first screen they stand for.
					if (elideDots && cy >= hh - elidedDotsArea)
					{
						cy = hh - elidedDotsArea;
						cb.Opacity = CurrentScreen >= i ? 1f : 0.4f;
						for (int j = 0; j < 3; j++)
						{
							ds.FillCircle(cx, cy, ScrollIndicatorElidedDotSize / 2, cb);
							cy += ScrollIndicatorElidedDotSize + VerticalScrollIndicatorElidedDotMargin;
						}
						break;
					}

					cb.Opacity = CurrentScreen == i ? 1f : 0.4f;
					ds.FillCircle(cx, cy, ScrollIndicatorDotSize / 2, cb);
					cy += ScrollIndicatorDotSize + VerticalScrollIndicatorDotMargin;
				}
			}

			return Task.CompletedTask;
		});

		return true;
	}

	private ContainerVisual GetScrollViewVisual()
	{
		if (_scrollViewBackingVisual == null)
		{
			_scrollViewBackingVisual = _scrollView.AttachVisual();
		}

		return _scrollViewBackingVisual;
	}

	private BritezaColor CalcScrollIndicatorDotColor()
	{
		// Go 154 away from background color, clamping to 70-255 if the -154 is out of bounds.
		var backgroundLuma = ViewModel.BackgroundColor.Luma();
		// Examples: luma 40 gives 194 and luma 230 gives 76. Luma 200 gives 46, clamped to 70.
		// Luma 150 gives 304, clamped to 255.
		var darkerThanBackground = backgroundLuma < 192 ? backgroundLuma + 154 : backgroundLuma - 154;
		if (darkerThanBackground < 70)
		{
			darkerThanBackground = 70;
		}
		else if (darkerThanBackground > 255)
		{
			darkerThanBackground = 255;
		}

		return new BritezaColor(darkerThanBackground, darkerThanBackground, darkerThanBackground, 255);
	}

	private bool ShouldScrollIndicatorDraw()
	{
		// Edit locations reserve space beside the grid but draw no dots here.
		return ScrollIndicatorLocation != ScrollIndicatorLocation.None &&
		       ScrollIndicatorLocation != ScrollIndicatorLocation.EditLeft &&
			   ScrollIndicatorLocation != ScrollIndicatorLocation.EditRight;
	}

	private bool ShouldLeaveSpaceForScrollIndicator(bool onLeft)
	{
		if (onLeft)
		{
			return ScrollIndicatorLocation == ScrollIndicatorLocation.EditLeft ||
			       ScrollIndicatorLocation == ScrollIndicatorLocation.Left;
		}

		return ScrollIndicatorLocation == ScrollIndicatorLocation.EditRight ||
		       ScrollIndicatorLocation == ScrollIndicatorLocation.Right;
	}
	
	private void UpdateSearchHighlightAnimation()
	{
		// A highlight button id of 0 means no highlight.
		if (ViewModel.SearchHighlightButtonId == 0)
		{
			SnapView?.ClearSearchHighlight();
			return;
		}

		if (_searchHighlightView != null)
		{
			// Pageset leaving page, thus views not changed, but visuals deleted (why?)
			if (_searchHighlightView.Visual is null)
			{
				_searchHighlightView = null;
			}

			// Shown only when the element is fully on screen. The cutout shape depends on the
			// element type.
			if (_searchHighlightView != null && IsOnScreen(_searchHighlightView.Frame))
			{
				_searchHighlightView.Visual.BringToTop();
				SnapView.ShowSearchHighlightAnimation(rc =>
				{
					var elementRect = _scrollView.ToElementRect(_searchHighlightView.Frame, SnapView);
					if (_searchHighlightView.ElementView is ButtonElementView bev)
					{
						return bev.GetSearchHighlightCutout(rc, elementRect);
					}

					if (_searchHighlightView.ElementView is ScrollButtonView sbv)
					{
						return sbv.GetSearchHighlightCutout(rc, elementRect);
					}

					return CanvasGeometry.CreateRoundedRectangle(rc, elementRect.ToWRect(), VerticalScrollIndicatorDotMargin, VerticalScrollIndicatorDotMargin);
				});
			}
			else
			{
				SnapView?.ClearSearchHighlight();
			}
		}
	}

	#endregion

	#region Scan Groups
	
	private void UpdateRenderScanGroups(bool render)
	{
		if (!_hasRendered)
		{
			return;
		}

		if (render)
		{
			MaybeRenderScanGroups();
		}
		else
		{
			ClearScanGroupOutlines();
		}
	}

	private void OnScanGroupsUpdated(object sender, EventArgs e)
	{
		MaybeRenderScanGroups();
	}

	private void MaybeRenderScanGroups()
	{
		MaybeRenderScanGroups(new Size(ActualWidth, ActualHeight));
	}

	private void MaybeRenderScanGroups(Size size)
	{
		if (size.Width.IsZero(1e-6) || size.Height.IsZero(1e-6))
		{
			return;
		}

		ClearScanGroupOutlines();

		if (!ScanningGroupScan)
		{
			return;
		}

		if (!VisualizeScanGroups)
		{
			return;
		}

		if (ScanGroupVisualizationType == ScanGroupVisualizationType.None)
		{
			return;
		}
		
		_scanGroupVisual = Composition.Compositor.CreateShapeVisual();
		if (ScanGroupVisualizationType == ScanGroupVisualizationType.Top)
		{
			// Top draws the outlines over the buttons; any other type draws them beneath. The
			// visual spans the full content height across all screens.
			_root.Children.InsertAtTop(_scanGroupVisual);
		}
		else
		{
			_root.Children.InsertAtBottom(_scanGroupVisual);
		}

		_scanGroupVisual.Size = new Vector2((float)_scrollContent.Width, (float)_scrollContent.Height);

		ScanGroupVisualizationHelper.RenderScanGroups(
			ViewModel.ScanGroups,
			(bounds, color) => ScanGroupVisualizationViewHelper.RenderBackground(
				_scanGroupVisual, 
				Composition.Compositor, 
				bounds, 
				color),
			(lineList, lineWidth) => ScanGroupVisualizationViewHelper.RenderLines(
				_scanGroupVisual, 
				Composition.Compositor, 
				lineList,
				lineWidth),
			ViewModel.PageLayoutSetting.GridDimension,
			new BritezaSize((float)size.Width, (float)ScreenHeight),
			VisibleScreens,
			ScanGroupVisualizationType,
			false);
	}

	private void ClearScanGroupOutlines()
	{
		ScanGroupVisualizationViewHelper.ClearScanGroupVisual(ref _scanGroupVisual, _root);
	}

	#endregion

	#region ViewModel Map Support

	private GridElementView TryGetGridElementView(GridElementViewModel viewModel)
	{
		return viewModel != null && _viewModelMap.TryGetValue(viewModel, out var gev) ? gev : null;
	}

	private GridElementView FindResizableGridElementView()
	{
		if (ResizableGridItem == null)
		{
			return null;
		}

		var vm = _gridElementViewModels.Get(ResizableGridItem.GridPosition);
		if (vm == null)
		{
			return null;
		}

		return GetGridElementView(vm);
	}


	private bool IsOnScreen(BritezaRect buttonRect)
	{
		// The element must lie wholly inside the viewport, in content coordinates.
		var screenRect = new BritezaRect(0, (float)_scrollView.VerticalOffset, (float)_scrollView.ViewportWidth, (float)_scrollView.ViewportHeight);
		return screenRect.Contains(buttonRect);
	}

	#endregion

	#region Marquee Select
	
	private void MaybeAutoScrollForMarqueeSelect(Point position)
	{
		if (ScrollModeForPageType == ScrollMode.Disabled)
		{
			return;
		}

		position.Y -= _scrollView.VerticalOffset;
		var distanceFromTop = (float)position.Y;

		var distanceFromBottom = (float)(_scrollView.ActualHeight - position.Y);

		AutoScrollInternal(distanceFromTop, distanceFromBottom);
	}
	
	private void UpdateMarqueeVisual(BritezaRect? rect)
	{
		if (!rect.HasValue)
		{
			return;
		}

		if (_marqueeVisual == null)
		{
			_marqueeVisual =
				new GeometricShapeVisual<CompositionRectangleGeometry>(
					Composition.Compositor,
					factory => factory.CreateRectangleGeometry())
				{
					Frame = rect.Value,
					Shape =
					{
						StrokeThickness = 1,
						StrokeBrush = Composition.Compositor.CreateColorBrush(MarqueeSelectHelper.MarqueeRectBorder.ToWColor()),
						FillBrush = Composition.Compositor.CreateColorBrush(MarqueeSelectHelper.MarqueeRectFill.ToWColor())
					}
				};

			var anim = Composition.Compositor.CreateExpressionAnimation();
			// The geometry is the visual size minus the stroke, offset by half the stroke, so the
			// 1 px border lies entirely inside the visual.
			anim.Expression = "Vector2(visual.Size.X - stroke, visual.Size.Y - stroke)";
			anim.SetReferenceParameter("visual", _marqueeVisual.Visual);
			anim.SetScalarParameter("stroke", _marqueeVisual.Shape.StrokeThickness);
			_marqueeVisual.Geometry.StartAnimation("Size", anim);

			_marqueeVisual.Geometry.Offset = new Vector2(_marqueeVisual.Shape.StrokeThickness * 0.5f);
			_root.Children.InsertAtTop(_marqueeVisual.Visual);
		}
		else
		{
			_marqueeVisual.Frame = rect.Value;
			_marqueeVisual.Visual.BringToTop();
		}
	}

	private void RemoveMarqueeVisual()
	{
		if (_marqueeVisual != null)
		{
			_root.Children.Remove(_marqueeVisual.Visual);
			_marqueeVisual.Dispose();
			_marqueeVisual = null;
		}
	}

	#endregion

	private Visual GetTopMostVisual()
	{
		if (_marqueeVisual != null)
		{
			return _marqueeVisual.Visual;
		}

		return FindResizableGridElementView()?.Visual;
	}

	#region Visual Creation Queue

	private class VisualCreatorQueue
	{
		private static readonly Random _random = new();
		private static int MinWorkItemsPerIteration = 3;
		private static int MaxWorkItemsPerIteration = 7;

		private readonly DispatcherQueue _dispatcher;
		private readonly List<Tuple<GridElementView, IVisualCreator>> _queue;
		private Action _finished;
		private int? _forcedItems;
		private bool _pending;
		private bool _running;

		public VisualCreatorQueue(DispatcherQueue dispatcher, Action finished)
		{
			_dispatcher = dispatcher;
			_queue = new List<Tuple<GridElementView, IVisualCreator>>();
			_finished = finished;
		}

		/// <summary>
		/// Random.Next's upper bound is exclusive, so each dispatch handles 3–7 items unless Run
		/// forced a count.
		/// </summary>
		private int WorkItemsPerIteration =>
			_forcedItems ?? _random.Next(MinWorkItemsPerIteration, MaxWorkItemsPerIteration + 1);

		public void TryAdd(GridElementView view, IVisualCreator creator)
		{
			if (view != null && creator != null)
			{
				_queue.Add(new Tuple<GridElementView, IVisualCreator>(view, creator));
			}
		}

		public void TryRemove(GridElementView view)
		{
			if (view == null)
			{
				return;
			}

			var index = 0;
			for (; index < _queue.Count; index++)
			{
				if (_queue[index].Item1 == view)
				{
					break;
				}
			}

			if (index < _queue.Count)
			{
				_queue.RemoveAt(index);
			}
		}

		public void Cancel()
		{
			// Only the queue is cleared. A dispatch already queued finds nothing and finishes.
			_queue.Clear();
		}

		public void Run(int? itemsPerIteration = null)
		{
			if (_running)
			{
				return;
			}

			_forcedItems = itemsPerIteration;
			DispatchWork();
		}

		private void DispatchWork()
		{
			if (_pending)
			{
				return;
			}

			if (_queue.Count <= 0)
			{
				Finish();
				return;
			}

			// _pending keeps at most one dispatch queued. Each dispatch re-enqueues itself until
			// the queue is empty, then Finish invokes the callback.
			_pending = _dispatcher.TryEnqueue(DispatcherQueuePriority.High, () =>
			{
				_pending = false;

				// Fully create a handful of queued visual trees per dispatch
				var count = Math.Min(WorkItemsPerIteration, _queue.Count);
				var processed = 0;
				for (; processed < count; processed++)
				{
					// The first stage is built with true and the rest with false. Each creator
					// returns the next stage or null.
					for (var nextVisualCreator = _queue[processed].Item2.CreateVisualTree(true);
					     nextVisualCreator != null;
					     nextVisualCreator = nextVisualCreator.CreateVisualTree(false)) { }
				}

				if (processed > 0)
				{
					_queue.RemoveRange(0, processed);
				}

				if (_queue.Count > 0)
				{
					DispatchWork();
					return;
				}

				Finish();
			});
		}

		private void Finish()
		{
			_forcedItems = null;
			_running = false;
			_finished?.Invoke();
		}
	}

	#endregion

	#region AutomationPeer

	private void NotifyChildPeerAdded(GridElementView gridElementView)
	{
		// Skipped when no client listens for structure changes.
		if (!AutomationPeer.ListenerExists(AutomationEvents.StructureChanged) ||
			gridElementView?.ElementView == null)
		{
			return;
		}

		var wrapperPeer = FrameworkElementAutomationPeer.FromElement(this);
		wrapperPeer?.RaiseStructureChangedEvent(
			AutomationStructureChangeType.ChildAdded,
			gridElementView.ElementView.AutomationPeer);
	}

	private void NotifyChildPeerRemoved(GridElementView gridElementView)
	{
		if (!AutomationPeer.ListenerExists(AutomationEvents.StructureChanged) ||
			gridElementView?.ElementView == null)
		{
			return;
		}

		var wrapperPeer = FrameworkElementAutomationPeer.FromElement(this);
		wrapperPeer?.RaiseStructureChangedEvent(
			AutomationStructureChangeType.ChildRemoved,
			gridElementView.ElementView.AutomationPeer);
	}

	private class GridViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public GridViewAutomationPeer(GridView owner) : base(owner) { }

		public GridView GridView => base.Owner as GridView;

		protected override string GetNameCore()
		{
			// Falls back to a generic page name when the page has no title.
			return GridView?.ViewModel?.PageLayout?.Page?.Title ?? Strings.Page;
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Group;
		}

		protected override bool IsControlElementCore()
		{
			return true;
		}

		protected override bool IsContentElementCore()
		{
			return true;
		}

		protected override IList<AutomationPeer> GetChildrenCore()
		{
			var childPeers = new List<AutomationPeer>();
			if (GridView.Parent == null || GridView.ViewModel?.GridElementViewModels == null)
			{
				return childPeers;
			}

			foreach (var gridElementViewModel in GridView.ViewModel.GridElementViewModels)
			{
				if (gridElementViewModel.ElementViewModel.AccessibilityState == AccessibilityState.Excluded)
				{
					continue;
				}

				// Screen index of the element's first row: with 4 rows per screen, row 9 is on
				// screen 2.
				var visibleRow = gridElementViewModel.GridPosition.Row / GridView.ViewModel.PageLayout.PageLayoutSetting.GridDimension.Rows;
				if (visibleRow != GridView.ViewModel.VisibleScreen)
				{
					continue;
				}

				var childGridElementView = GridView.TryGetGridElementView(gridElementViewModel);
				if (childGridElementView == null)
				{
					continue;
				}

				var childPeer = childGridElementView.ElementView?.AutomationPeer;
				if (childPeer != null)
				{
					childPeers.Add(childPeer);
				}
			}

			return childPeers;
		}

		protected override AutomationPeer GetPeerFromPointCore(Point point)
		{
			var childPeers = GetChildrenCore();
			foreach (var child in childPeers)
			{
				var rect = child.GetBoundingRectangle();
				if (rect.Contains(point))
				{
					return child;
				}
			}

			return null;
		}
	} 

	#endregion
}
