using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using MvvmCross.Base;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common;

public partial class ScrollableGridPageView : DataContextControl, IAccessZoomHandler, IFrameView
{
    /// <summary>
    /// A swipe needs both thresholds exceeded. Velocity is the vertical distance in pixels divided
    /// by seconds, so 60 px in 0.2 s gives 300 and scrolls.
    /// </summary>
    private const float SwipeVelocityThreshold = 150; // units/sec
    private const float SwipeDistanceThreshold = 50;  // pixels
    
    private static readonly SimpleOneWayBindingDescription<ScrollableGridPageView, ScrollableGridPageViewModel>
        BindingDescription = new()
        {
            { v => v.LaidOutGridItems, vm => vm.LaidOutGridItems },
            { v => v.ScreenIndex, vm => vm.ScreenIndex },
            { v => v.NavigationType, vm => vm.NavigationType }
        };

    /// <summary>
    /// When set, this is used for every item instead of CommonGridItemFactory.
    /// </summary>
    public Func<IGridItem, ContainerVisual, IAccessZoomHandler, FrameworkElement> CreateGridItemViewDelegate { get; set; }

    private readonly List<GridItemViewWrapper> _gridItems;
    private readonly ContainerVisual _rootVisual;

    private SimpleOneWayBindingContext<ScrollableGridPageView, ScrollableGridPageViewModel> _bindingContext;
    private Visual _currentZoomVisual;
    private BritezaRect _frame;
    private GestureRecognizer _gestureRecognizer;
    private NavigationType _navigationType;
    private int _screenIndex;
    private SnapView _snapView;

    private Point _swipeStartPoint;
    private Stopwatch _swipeStopwatch;

    public ScrollableGridPageView()
    {
        InitializeComponent();

        SizeChanged += OnSizeChanged;
        ScrollView.ViewChanged += OnScrollViewChanged;

        // Every grid item view receives this visual as the parent of its eye gaze visual.
        _rootVisual = this.AttachVisual();
        _gridItems = [];

        // Scrollable pages are always left to right
        FlowDirection = FlowDirection.LeftToRight;
    }

    public ScrollableGridPageViewModel ViewModel
    {
        get => (ScrollableGridPageViewModel) DataContextHandler.DataContext;
        set => DataContextHandler.DataContext = value;
    }

    /// <summary>
    /// Grid items to display on this page. The FrameworkElement return values are added to this ScrollableGridPageView (added to its Canvas child element).
    /// The ContainerVisual parameters are child Visuals of the Eye Gaze-graph that move as this Page scrolls.
    /// The IAccessZoomHandler parameter should start, cancel, and inquire about Zoom(ing) state in response to Eye Gaze graph activity.
    /// </summary>
    public IEnumerable<IGridItem> LaidOutGridItems
    {
        get => ViewModel.LaidOutGridItems;
        set
        {
            // The page is marked not ready before its items are replaced. Visible follows only
            // after the deferred bounds update below.
            ViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
            ClearGridItems();
            AddGridItems(value);

            // NB: needs to be further deferred than ScrollToScreen()
            // This is because:
            // 1) We need to wait for the view model to update to the next screen index
            // 2) We want to wait for ScrollToScreen() to have been invoked, because in scroll complete we called 
            //    UpdateChildrenAccessibilityBounds to get screen-restored/accessibility-smoothed-scroll right.
            //    We want to follow that process instead of deferring IsReady while animating, because animation
            //    can be interrupted by user swipes.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                UpdateChildrenAccessibilityBounds();
                ViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
            });
        }
    }

    /// <summary>
    /// Index of the screen to scroll to.
    /// </summary>
    public int ScreenIndex
    {
        get => _screenIndex;
        set
        {
            _screenIndex = value;
            ScrollToScreen(_screenIndex);
        }
    }

    public NavigationType NavigationType
    {
        get => _navigationType;
        set
        {
            // While there is no ViewModel the value is not stored and no recognizer is created.
            if (ViewModel == null)
            {
                return;
            }

            _navigationType = value;
            // Button-only navigation drops the recognizer so swipes no longer scroll. Any other type
            // creates one only if none exists yet.
            if (_navigationType == NavigationType.NavigationButtons)
            {
                _gestureRecognizer = null;
            }
            else if (_gestureRecognizer == null)
            {
                CreateGestureRecognizer();
            }
        }
    }

    private SnapView SnapView => _snapView ??= this.FindAncestor<SnapView>();
    public bool CanAccessZoom(Visual visual)
    {
        if (SnapView == null)
        {
            return false;
        }

        // Shifted by the scroll offset as in StartZoom, so the check sees where the item is on screen.
        var adjustedFrame = new BritezaRect(visual.Offset.X, visual.Offset.Y - (float) ScrollView.VerticalOffset,
            visual.Size.X, visual.Size.Y);
        
        return SnapView.CanAccessZoom(visual, this.ToElementRect(adjustedFrame, SnapView));
    }

    public void StartZoom(Visual visual, Color? color)
    {
        if (SnapView == null)
        {
            return;
        }

        // Remembered so that ClearGridItems can cancel a zoom on an item that is about to be
        // removed.
        _currentZoomVisual = visual;
        // Subtracting the scroll offset converts page coordinates to what is on screen. An item at
        // Y 900 with offset 600 shows at 300.
        var adjustedFrame = new BritezaRect(visual.Offset.X, visual.Offset.Y - (float) ScrollView.VerticalOffset,
            visual.Size.X, visual.Size.Y);
        SnapView.StartAccessZoom(visual, this.ToElementRect(adjustedFrame, SnapView), color);
    }

    public void CancelZoom(Visual visual)
    {
        if (visual != null)
        {
            SnapView?.CancelAccessZoom(visual);
        }

        _currentZoomVisual = null;
    }

    public BritezaRect Frame
    {
        get => _frame;
        set
        {
            _frame = value;
            this.SetFrame(value);
        }
    }

    public override void HandleNewDataContext()
    {
        // The old context is disposed first so the previous view model stops pushing values into
        // this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext =
            new SimpleOneWayBindingContext<ScrollableGridPageView, ScrollableGridPageViewModel>(this, ViewModel, BindingDescription);
    }

    protected override void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        if (disposing)
        {
            SizeChanged -= OnSizeChanged;
            ScrollView.ViewChanged -= OnScrollViewChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;

            foreach (var child in _gridItems)
            {
                // Views that support the unconventional path are told which path is in use. Any
                // other view gets a plain dispose.
                if (child.View is IUnconventionalDisposable unconventionalDisposable)
                {
                    unconventionalDisposable.MaybeUnconventionalDispose(unconventionalDispose);
                }
                else
                {
                    child.View.DisposeIfDisposable();
                }
            }

            _gridItems.Clear();
        }

        // The base class is disposed only after this view's own handlers and children are
        // released.
        base.Dispose(disposing, unconventionalDispose);
    }

    protected virtual FrameworkElement CreateGridItemView(IGridItem gridItem)
    {
        if (CreateGridItemViewDelegate != null)
        {
            return CreateGridItemViewDelegate(gridItem, _rootVisual, this);
        }

        // Only reached when the delegate is null, so the factory receives null for it.
        return CommonGridItemFactory.FactoryGridItemView(gridItem, _rootVisual, this, CreateGridItemViewDelegate);
    }

    protected virtual void OnGridItemViewRemoved(IGridItem gridItem, FrameworkElement view)
    {
        view.DisposeIfDisposable();
    }

    private void ClearGridItems()
    {
        // reset existing grid items and view
        CancelZoom(_currentZoomVisual);
        foreach (var child in _gridItems)
        {
            // Each view is detached from the canvas before it and its wrapper are disposed.
            RootCanvas.Children.Remove(child.View);
            OnGridItemViewRemoved(child.GridItem, child.View);
            child.Dispose();
        }

        _gridItems.Clear();
    }

    /// <summary>
    /// Updates all current children's accessibility bounds. NB this doesn't update newly created grid items, as they
    /// are already updated in <see cref="AddGridItems"/>.
    /// </summary>
    protected virtual void UpdateChildrenAccessibilityBounds()
    {
        foreach (var child in _gridItems)
        {
            UpdateAccessibilityBounds(child);
        }
    }

    private void UpdateAccessibilityBounds(GridItemViewWrapper gridItemWrapper)
    {
        if (gridItemWrapper.GridItem is AccessibilitySelectableViewModel selectableViewModel)
        {
            // As all children of this grid have been translated to where they will eventually be before we are
            // born, we can use their current frames to set their access bounds.
            selectableViewModel.AccessibilityBounds = gridItemWrapper.View.ToApplicationRect().ToBritezaAccessRect();
        }
    }

    private void AddGridItems(IEnumerable<IGridItem> gridItems)
    {
        foreach (var gridItem in gridItems)
        {
            var view = CreateGridItemView(gridItem);
            // A null view is skipped, so that item gets no wrapper and never gets accessibility
            // bounds.
            if (view != null)
            {
                _gridItems.Add(new GridItemViewWrapper(gridItem, view));
                RootCanvas.Children.Add(view);
            }
        }
    }

    private void CreateGestureRecognizer()
    {
        _gestureRecognizer?.SafeCompleteGesture();
        _gestureRecognizer = new GestureRecognizer();

        // Cross-slide and drag both feed the same Begin, Continue and End handlers.
        _gestureRecognizer.GestureSettings = GestureSettings.CrossSlide | GestureSettings.Drag;
        // don't consider for sideways scrolls
        _gestureRecognizer.CrossSlideHorizontally = false;

        _gestureRecognizer.CrossSliding += GestureRecognizerOnCrossSliding;
        _gestureRecognizer.Dragging += GestureRecognizerOnDragging;
    }

    private void GestureRecognizerOnCrossSliding(GestureRecognizer sender, CrossSlidingEventArgs args)
    {
        if (args.CrossSlidingState == CrossSlidingState.Started)
        {
            BeginDrag(args.Position);
        }
        else if (args.CrossSlidingState == CrossSlidingState.Dragging)
        {
            ContinueDrag(args.Position);
        }
        else if (args.CrossSlidingState == CrossSlidingState.Completed)
        {
            EndDrag();
        }
    }

    private void GestureRecognizerOnDragging(GestureRecognizer sender, DraggingEventArgs args)
    {
        if (args.DraggingState == DraggingState.Started)
        {
            BeginDrag(args.Position);
        }
        else if (args.DraggingState == DraggingState.Continuing)
        {
            ContinueDrag(args.Position);
        }
        else if (args.DraggingState == DraggingState.Completed)
        {
            EndDrag();
        }
    }

    private void BeginDrag(Point position)
    {
        _swipeStopwatch = Stopwatch.StartNew();
        _swipeStartPoint = position;
    }

    private void ContinueDrag(Point position)
    {
        // ElapsedMilliseconds is whole milliseconds, so a very short drag reads 0. The
        // durationSecs > 0 check keeps the division below from dividing by zero.
        var durationSecs = _swipeStopwatch.ElapsedMilliseconds / 1000.0;
        // Positive when the pointer moved up, which scrolls to the next screen.
        var distance = _swipeStartPoint.Y - position.Y;

        // Minimum distance and velocity for swipe gesture in pixels/second
        if (Math.Abs(distance) > SwipeDistanceThreshold && durationSecs > 0)
        {
            var velocity = distance / durationSecs;
            if (Math.Abs(velocity) > SwipeVelocityThreshold)
            {
                _gestureRecognizer.SafeCompleteGesture();
                if (velocity > 0)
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

    private void EndDrag()
    {
        _swipeStopwatch?.Stop();

        _swipeStopwatch = null;
    }

    private void ScrollToNextScreen()
    {
        if (ViewModel == null)
        {
            return;
        }
        // The command's CanExecute gates the scroll. When it is false, the swipe does nothing.
        if (ViewModel.ScrollDownCommand.CanExecute())
        {
            ViewModel.ScrollDownCommand.Execute();
        }
    }

    private void ScrollToPreviousScreen()
    {
        if (ViewModel == null)
        {
            return;
        }
        if (ViewModel.ScrollUpCommand.CanExecute())
        {
            ViewModel.ScrollUpCommand.Execute();
        }
    }

    private void ScrollToScreen(int screenIndex, bool animated = true)
    {
        if (ViewModel == null)
        {
            return;
        }
        // Out-of-range indices are ignored. With NumScreens at 0, every index is rejected.
        if (screenIndex < 0 || screenIndex > ViewModel.NumScreens - 1)
        {
            return;
        }

        // Each screen is exactly one viewport high. Screen 2 of a 600.4 viewport gives 1200.8,
        // rounded to 1201.
        var yTranslate = Math.Round(ScrollView.ViewportHeight * screenIndex);

        // This function can be called from Columbo, where generally X hasn't changed, but we are ending
        // at a new Y. This can make us think that we are scrolling to where we are already scrolled. So
        // use Y's delta for the check, instead of the complete point delta.
        if (Math.Abs(ScrollView.VerticalOffset - yTranslate) < 1)
        {
            return;
        }

        // BeginScroll here is paired with EndScroll in OnScrollCompleted or in the branch below.
        ViewModel?.NotifyPageUiStateChanged(PageUiState.BeginScroll, PageType.None);

        // Null horizontal offset and zoom leave those unchanged, so only the vertical position
        // moves.
        ScrollView.ChangeView(null, yTranslate, null);

        _screenIndex = screenIndex;
        // When not animated, bounds and IsChanged are reported at once rather than waiting for the
        // view change to finish.
        if (!animated)
        {
            UpdateChildrenAccessibilityBounds();
            ViewModel?.NotifyPageUiStateChanged(PageUiState.EndScroll, PageType.None);
        }
    }

    private void OnScrollViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        // Only update grid children accessibility bounds once the scroll animation has completed
        if (e.IsIntermediate == false)
        {
            OnScrollCompleted();
        }
    }

    private void OnScrollCompleted()
    {
        UpdateChildrenAccessibilityBounds();
        ViewModel.NotifyPageUiStateChanged(PageUiState.EndScroll, PageType.None);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
    {
        // Ensure we have all the components necessary.
        if (RootCanvas == null || ViewModel == null)
        {
            return;
        }

        // Keep canvas scrollable height in sync with the danderless ViewportHeight.
        RootCanvas.Height = ViewModel.NumScreens * ScrollView.ViewportHeight;

        // Deferring scrolling and repositioning children till the layout thread is done.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            // The stored offset was computed from the old viewport height, so the current screen
            // is scrolled to again without animation.
            ScrollToScreen(_screenIndex, false);
            UpdateChildrenAccessibilityBounds();
        });
    }
}
