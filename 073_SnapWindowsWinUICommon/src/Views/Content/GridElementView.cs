/*
 * Wraps one grid cell: it owns a root container visual that holds the element's own view, an
 * optional fading placeholder and a top adornment layer for the selection image and the resize
 * frame. A shared one-way binding pushes the view model's element view model and selection state
 * into private properties. Changing the element view model rebuilds the element view through the
 * factory. Pointer input goes first to an active resize, then to the element view, and only then
 * to drag-move handling, which reports to the drag host. Until CreateVisualTree finishes and
 * HasRendered turns true, selection rendering, frame updates of adornments and the scale animation
 * are deferred.
 */
namespace Snap.Windows.WinUI.Common.Views.Content;

using Snap.Windows.WinUI.Common;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Core;
using Core.Common;
using Core.EntityModel;
using Core.ViewModels.Common;
using Core.ViewModels.Content;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using System;
using Briteza.Access;
using Briteza.DataStructures;
using global::Windows.Foundation;

/// <summary>
///   For <see cref="GridView" />.
/// </summary>
///
/// <remarks>
///   Owns and manages an instance of <see cref="IElementView" />.
/// </remarks>
public class GridElementView : IDraggable<GridElementView>, IReactiveAccessible, IVisualCreator, IUnconventionalDisposable, IDisposable
{
    /// <summary>
    /// Compared with a squared distance, so dragging starts beyond 50 units: a move from (0,0) to
    /// (30,40) gives exactly 2500 and does not start a drag, but (30,41) gives 2581 and does.
    /// </summary>
    private static readonly float DragThreshSquared = 2500f; 

    /// <summary>
    /// Built once and shared by all instances; it maps the view model's ElementViewModel and
    /// SelectedForEditing onto the private properties of the same names here.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GridElementView, GridElementViewModel> ViewModelBindingDescription = CreateViewModelBindingDescription();

    private static SimpleOneWayBindingDescription<GridElementView, GridElementViewModel> CreateViewModelBindingDescription()
    {
        var description = new SimpleOneWayBindingDescription<GridElementView, GridElementViewModel>();
        description.Add(v => v.ElementViewModel, vm => vm.ElementViewModel);
        description.Add(v => v.SelectedForEditing, vm => vm.SelectedForEditing);
        return description;
    }

    #region Dragging (move)

    private DispatcherTimer _longHoldTimer;
    private Point _refPoint;
    private double _totalYDistance;

    public IDragHost<IDraggable<GridElementView>> DragHost { get; set; }

    public GridElementView View => this;

    public bool Dragging { get; private set; }

    public Point TouchPoint { get; private set; }

    public bool CanAutoscroll { get; private set; }

    /// <summary>
    /// Stops a pending long-hold timer even when no drag has begun yet, so a press that ends early
    /// never turns into a drag later. The host and element view are told only if a drag was
    /// actually running.
    /// </summary>
    public void CancelDragging()
    {
        _longHoldTimer?.Stop();
        _longHoldTimer = null;
        if (Dragging && DragHost != null)
        {
            DragHost.DidEndDragging(this, cancelled: true);
            Dragging = false;
            ElementView?.DidEndDragMoving(cancelled: true);
        }
    }

    private void TryHandleDragMovePointerPressed(Point position)
    {
        // The host is asked before the timer is armed and asked again when it fires, because its
        // answer may change during the hold.
        if (DragHost != null && ViewModel.CanMove && DragHost.ShouldBeginDragging(this))
        {
            TouchPoint = _refPoint = position;
            _longHoldTimer?.Stop();
            _longHoldTimer = new DispatcherTimer();
            _longHoldTimer.Interval = TimeSpan.FromMilliseconds(ViewModel.Parent.HoldTimerMs);
            // One-shot: the handler stops and clears its own timer, then starts a drag only if the
            // host still holds pointer capture and no drag began meanwhile, for example through
            // the distance threshold.
            _longHoldTimer.Tick += (_, _) =>
                {
                    _longHoldTimer?.Stop();
                    _longHoldTimer = null;
                    if (DragHost != null && !Dragging && DragHost.HasCapture && DragHost.ShouldBeginDragging(this))
                    {
                        StartDragging();
                    }
                };
            _longHoldTimer.Start();
        }
    }

    private void TryHandleDragMovePointerMoved(Point position)
    {
        // Once a drag is running, moves keep being handled even if CanMove has since turned false.
        if (DragHost != null && (ViewModel.CanMove || Dragging))
        {
            TouchPoint = position;
            if (!Dragging && DragHost.HasCapture && _refPoint.DistanceSquared(TouchPoint) > DragThreshSquared && DragHost.ShouldBeginDragging(this))
            {
                StartDragging();
            }

            if (Dragging)
            {
                if (CanAutoscroll == false)
                {
                    // Adds up vertical travel from the press point on every move until it exceeds
                    // one frame height. With a height of 100 and moves 30, 40 and 40 units below
                    // the press, the total reaches -110, autoscroll is enabled and the sum
                    // restarts at 0.
                    _totalYDistance = _totalYDistance + (_refPoint.Y - TouchPoint.Y);
                    if (Math.Abs(_totalYDistance) > Frame.Height)
                    {
                        CanAutoscroll = true;
                        _totalYDistance = 0;
                    }
                }

                // ... drag displacement.
                var displacement = new Point(TouchPoint.X - _refPoint.X, TouchPoint.Y - _refPoint.Y);
                // The host may change the displacement through the ref argument, and the frame
                // moves by the adjusted value.
                DragHost.ValidateDragOffset(this, ref displacement);
                // ... new frame.
                var frame = Frame;
                // The offset is measured from the press point rather than from the previous move.
                var x = frame.Left + (float) displacement.X;
                var y = frame.Top + (float) displacement.Y;
                Frame = new BritezaRect(x, y, frame.Width, frame.Height);
                DragHost.DidDrag(this, displacement);
            }
        }
    }

    private void TryHandleDragMovePointerReleased(Point position)
    {
        // A release without an active drag does nothing here; any pending timer is stopped by the
        // callers.
        if (DragHost != null && Dragging)
        {
            TouchPoint = position;
            DragHost.DidEndDragging(this, cancelled: false);
            Dragging = false;
            ElementView?.DidEndDragMoving(cancelled: false);
        }
    }

    private void StartDragging()
    {
        // The host is notified before Dragging is set. Autoscroll is reset so each new drag must
        // again travel a frame height vertically.
        DragHost.WillBeginDragging(this);
        Dragging = true;
        CanAutoscroll = false;
        ElementView?.DidBeginDragMoving();
    }

    #endregion

    #region Dragging (resize)

    private ResizeFrameVisual _resizeFrameVisual;

    /// <summary>
    /// Detaches the resize frame from whatever container holds it, possibly another grid element,
    /// before inserting it as the topmost adornment here.
    /// </summary>
    public void AddResizeFrameView(ResizeFrameVisual resizeFrameView)
    {
        _resizeFrameVisual = resizeFrameView;
        if (_resizeFrameVisual.Visual.Parent != null)
        {
            _resizeFrameVisual.Visual.Parent.Children.Remove(_resizeFrameVisual.Visual);
        }

        _adornments.Children.InsertAtTop(_resizeFrameVisual.Visual);
    }

    public void RemoveResizeFrameView()
    {
        if (_resizeFrameVisual != null)
        {
            // Removes the visual only if it still sits in this element's adornments, because it
            // may already have been moved to another element.
            if (_resizeFrameVisual.Visual.Parent == _adornments)
            {
                _adornments.Children.Remove(_resizeFrameVisual.Visual);
            }

            _resizeFrameVisual = null;
        }
    }

    private void TrySetResizeFrameViewBounds()
    {
        if (_resizeFrameVisual == null || _resizeFrameVisual.Visual.Parent == null)
        {
            return;
        }

        // Skips resizing a frame visual that now belongs to another element's adornments.
        if (_resizeFrameVisual.Visual.Parent != _adornments)
        {
            return;
        }
        
        _resizeFrameVisual.Frame = Bounds;
    }

    private bool DragResizeHitTest(Point localSpacePoint)
    {
        if (_resizeFrameVisual == null)
        {
            return false;
        }

        return _resizeFrameVisual.HitTest(localSpacePoint);
    }

    private bool TryHandleDragResizePointerPressed(Point position)
    {
        // Each of these forwarders runs only while the resize frame already has an active handle,
        // and returns whether it ran, so callers can stop routing the event.
        return TryDragResizeOp(() => { _resizeFrameVisual.OnPointerPressed(position); });
    }

    private bool TryHandleDragResizePointerMoved(Point position)
    {
        return TryDragResizeOp(() => { _resizeFrameVisual.OnPointerMoved(position); });
    }

    private bool TryHandleDragResizePointerReleased(Point position)
    {
        return TryDragResizeOp(() => { _resizeFrameVisual.OnPointerReleased(position); });
    }

    private bool TryCancelDragResize()
    {
        return TryDragResizeOp(() => { _resizeFrameVisual.EndDragResizing(cancelled: true); });
    }

    private bool TryHandleDragResizeOnScrollViewChanged()
    {
        return TryDragResizeOp(() => { _resizeFrameVisual.ScrollViewDidScroll(); });
    }

    private bool TryDragResizeOp(Action validatedAction)
    {
        if (_resizeFrameVisual == null || !_resizeFrameVisual.Dragging)
        {
            return false;
        }

        validatedAction();
        return true;
    }

    #endregion

    #region Constructor

    /// <summary>
    /// The frame at origin (0,0), kept in step by the Frame setter and used for hit tests and for
    /// child frames.
    /// </summary>
    private BritezaRect Bounds { get; set; } = BritezaRect.Empty;

    /// <summary>
    /// Composition, parent and factory are required. The root and adornment visuals are created
    /// before ViewModel and Frame are assigned, because the Frame setter writes to them.
    /// </summary>
    public GridElementView(ICompositionFactory composition, GridView parent, GridElementViewModel viewModel, BritezaRect frame, bool placeholder, ElementViewFactory viewFactory)
    {
        Composition = composition ?? throw new ArgumentNullException(nameof(composition));
        Parent = parent ?? throw new ArgumentNullException(nameof(parent));
        _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        // Create visuals.
        _root = Composition.Compositor.CreateContainerVisual();
        _adornments = Composition.Compositor.CreateContainerVisual();
        _root.Children.InsertAtTop(_adornments);
        // ... placeholder.
        if (placeholder)
        {
            // Half-transparent white rounded rectangle with radius 10 and the size of the frame,
            // shown below the adornments until the element's visual tree is created.
            _placeholder = Composition.ShapeFactory.CreateRoundRectVisual(new BritezaRect(0, 0, frame.Width, frame.Height), 10, BritezaColors.White);
            _placeholder.Visual.Opacity = 0.5f;
            _root.Children.InsertBelow(_placeholder.Visual, _adornments);
        }

        // Set properties.
        ViewModel = viewModel;
        Frame = frame;
    }

    #endregion

    #region Private state

    private ICompositionFactory Composition { get; }

    private bool HasRendered { get; set; }

    #endregion

    #region IReactiveAccessible

    public GridView Parent { get; }

    public IElementView ElementView { get; private set; }

    public IAccessZoomHandler AccessZoomHandler { get; set; }
    #endregion

    #region Member variables

    private readonly ElementViewFactory _viewFactory;

    public Visual Visual => _root;

    private ContainerVisual _adornments;

    private IElementViewModel _elementViewModel;

    private BritezaRect _frame;

    private ICompositionVisual _placeholder;

    private ContainerVisual _root;

    private ExpressionAnimation _scaleAnimation;

    private bool _selectedForEditing;

    private SimpleImageVisual _selectedForEditingVisual;

    private GridElementViewModel _viewModel;

    private SimpleOneWayBindingContext<GridElementView, GridElementViewModel> _viewModelBinding;

    #endregion

    #region Properties

    public GridElementViewModel ViewModel
    {
        get => _viewModel;
        // Replacing the view model disposes both the old binding and the old view model, so this
        // view owns whatever is assigned. Setting null just clears it.
        set
        {
            if (_viewModel == value)
            {
                return;
            }

            if (_viewModel != null)
            {
                _viewModelBinding.Dispose();
                _viewModelBinding = null;
                _viewModel.Dispose();
                _viewModel = null;
            }

            if (value == null)
            {
                return;
            }

            _viewModel = value;
            _viewModelBinding = new SimpleOneWayBindingContext<GridElementView, GridElementViewModel>(this, _viewModel, ViewModelBindingDescription, true);
            return;
        }
    }

    private IElementViewModel ElementViewModel
    {
        get => _elementViewModel;
        // Any existing element view is removed from the root and disposed, even when the new value
        // is null. The factory may return null, and then ElementView ends up null.
        set
        {
            if (ElementView != null)
            {
                _root.Children.Remove(ElementView.Visual);
                ElementView.Dispose();
                ElementView = null;
            }

            if (value == null)
            {
                return;
            }

            _elementViewModel = value;
            var elementView = _viewFactory(this, _elementViewModel);
            if (elementView != null)
            {
                // Puts the element view below the placeholder when one exists, so the placeholder
                // covers it while it builds; otherwise just below the adornments.
                Visual visual = _placeholder?.Visual ?? _adornments;
                _root.Children.InsertBelow(elementView.Visual, visual);
                // Expect the caller to call CreateVisualTree soon.
            }

            ElementView = elementView;
        }
    }

    private bool SelectedForEditing
    {
        get => _selectedForEditing;
        // Before the first render only the flag is stored; OnVisualTreeCreationCompleted applies
        // it later.
        set
        {
            if (_selectedForEditing != value)
            {
                // Set.
                _selectedForEditing = value;
                // Render if we can.
                if (HasRendered)
                {
                    UpdateSelectedForEditingVisualState();
                }
            }
        }
    }

    public BritezaRect Frame
    {
        get => _frame;
        set
        {
            var oldFrame = _frame;
            var newFrame = value;
            // An unchanged frame is ignored. A pure move returns early, after the root and
            // adornment frames are set, so child frames are resized only when the size changes.
            if (oldFrame.Equals(newFrame))
            {
                return;
            }

            _frame = newFrame;

            Bounds = new BritezaRect(0f, 0f, newFrame.Width, newFrame.Height);

            _root.SetFrame(newFrame);
            _adornments.SetFrame(Bounds);

            if (newFrame.Size.Equals(oldFrame.Size))
            {
                return;
            }

            if (ElementView != null)
            {
                ElementView.Frame = Bounds;
            }

            if (HasRendered)
            {
                // Set properties on the rendered visuals.
                if (ElementView != null)
                {
                    ElementView.Frame = Bounds;
                }

                if (_selectedForEditingVisual != null)
                {
                    _selectedForEditingVisual.Frame = ViewModel.ComputeSelectedForEditingFrame();
                }

                TrySetResizeFrameViewBounds();
            }
        }
    }

    /// <summary>
    /// Returns whichever element view model the binding last supplied.
    /// </summary>
    public IAccessibilitySelectable AccessibilitySelectable => ElementViewModel;

    #endregion

    #region IDisposable

    public void Dispose()
    {
        Dispose(views: true, viewmodels: true);
        GC.SuppressFinalize(this);
    }
    #endregion

    #region IUnconventionalDisposable

    /// <summary>
    /// Tears down the visuals like Dispose, but leaves the view model undisposed.
    /// </summary>
    public void UnconventionalDispose()
    {
        Dispose(views: true, viewmodels: false);
    }

    #endregion

    #region IVisualCreator

    /// <summary>
    /// ElementView must already exist and must implement IVisualCreator. Its bindings are
    /// initialized before the tree is built, and the tracker calls OnVisualTreeCreationCompleted
    /// when it is done.
    /// </summary>
    public IVisualCreator CreateVisualTree(bool animate)
    {
        ElementView.InitializeBindings();
        VisualCreatorTracker tracker = new VisualCreatorTracker((IVisualCreator) ElementView, OnVisualTreeCreationCompleted);

        return tracker.CreateVisualTree(animate: animate);
    }

    #endregion

    #region Touch Handlers

    public bool HitTest(Point localSpacePoint)
    {
        // Resize handles are tested first because they can lie outside Bounds.
        return DragResizeHitTest(localSpacePoint) || Contains(localSpacePoint);
    }

    public void PointerPressed(Point position)
    {
        // Init scale animation if we need it.
        TryInitScaleAnimation();
        // Did we start dragging to resize?
        if (TryHandleDragResizePointerPressed(position))
        {
            // ... Stop here.
            return;
        }
        // Did our element view consume the pointer press message?
        if (ElementView?.PointerPressed(position) ?? false)
        {
            // ... Stop here.
            return;
        }
        // ... touch is left uncaptured on behalf of drag host (if any.)
        // Try to start dragging to reposition the grid element view.
        TryHandleDragMovePointerPressed(position);
    }

    public void PointerMoved(Point position)
    {
        // Drag moving?
        if (TryHandleDragResizePointerMoved(position))
        {
            return;
        }

        // Leaving the bounds before a drag starts cancels the pending hold. The element view still
        // sees the move first, and if it consumes the move, drag handling is skipped.
        if (!Dragging)
        {
            // Was the pointer consumed (i.e., spinner gesture recognizer)?
            var consumed = ElementView?.PointerMoved(position) ?? false;
            if (!Contains(position))
            {
                CancelDragging();
            }

            if (consumed)
            {
                // No reason to inspect any longer.
                return;
            }
        }

        // Try to drag grid element view
        TryHandleDragMovePointerMoved(position);
    }

    public void PointerReleased(Point position)
    {
        // Drag resizing?
        if (TryHandleDragResizePointerReleased(position))
        {
            // ... stop here.
            return;
        }

        if (!Dragging)
        {
            // Stops a pending long-hold timer before the element view handles the release as a
            // tap.
            CancelDragging();
            // Pass value on to view model. If it was not absorbed, maybe handle as a drag operation.
            if (ElementView?.PointerReleased(position) ?? false)
            {
                return;
            }
        }

        TryHandleDragMovePointerReleased(position);
    }

    public void DoubleTapped(Point position)
    {
        // A double tap first cancels any drag, hold or resize, then goes to the element view.
        PointerCancelled();
        // Pass value on to view model.
        ElementView?.DoubleTapped(position);
    }

    public void PointerCancelled()
    {
        CancelInteractions();
        TryCancelDragResize();
    }

    #endregion

    #region Cancellation Management

    public void CancelInteractions()
    {
        CancelDragging();
        ElementView?.PointerCancelled();
    }

    /// <summary>
    ///   Called by GridView when it has detected a scroll.
    /// </summary>
    /// 
    /// <returns>
    ///   <c>false</c> while drag resizing is in progress; otherwise <c>true</c> after cancelling interactions.
    /// </returns>
    public bool TryCancelInteractionsOnScrollViewChanged()
    {
        // During a resize the scroll is passed on, so the resize can follow the moved content, and
        // other interactions stay alive.
        if (TryHandleDragResizeOnScrollViewChanged())
        {
            return false;
        }
        CancelInteractions();
        return true;
    }

    #endregion

    #region Visual Tree Management

    private void OnVisualTreeCreationCompleted()
    {
        // Start fading away placeholder, cleverly capturing a reference so we can release
        // it after that transition is complete.
        if (_placeholder != null)
        {
            // The field is cleared at once so later code inserts element views below the
            // adornments. The local copy keeps the placeholder alive until the fade-out batch
            // completes, when the handler unsubscribes itself, detaches the placeholder and
            // disposes it.
            var placeholder = _placeholder;
            var batch = Composition.Compositor.CreateScopedBatch(CompositionBatchTypes.Animation);
            TypedEventHandler<object, CompositionBatchCompletedEventArgs> onCompleted = null;
            onCompleted = (instance, args) =>
                {
                    batch.Completed -= onCompleted;

                    if (placeholder.Visual.Parent != null)
                    {
                        placeholder.Visual.Parent.Children.Remove(placeholder.Visual);
                    }

                    placeholder.Dispose();
                };
            batch.Completed += onCompleted;
            _placeholder.Visual.StartAnimation("Opacity", Composition.FadeOutAnimation);
            _placeholder = null;
            batch.End();
        }

        // Render anything that may be dependent on visual tree.
        UpdateSelectedForEditingVisualState();
        // Set after the first selection update, which unlocks the deferred paths in
        // SelectedForEditing, Frame and TryInitScaleAnimation.
        HasRendered = true;
    }

    private bool Contains(Point localPoint)
    {
        return Bounds.Contains(localPoint);
    }
    #endregion

    #region Private parts

    private void UpdateSelectedForEditingVisualState()
    {
        // The image is created on first selection and inserted on top of the adornments. After
        // that, selection only toggles its visibility.
        if (_selectedForEditingVisual == null && _selectedForEditing)
        {
            _selectedForEditingVisual = new SimpleImageVisual(Composition, ViewModel.SelectedForEditingImage, ViewModel.ComputeSelectedForEditingFrame());
            _adornments.Children.InsertAtTop(_selectedForEditingVisual.Visual);
        }

        if (_selectedForEditingVisual != null)
        {
            _selectedForEditingVisual.Visual.IsVisible = _selectedForEditing;
        }
    }

    private void TryInitScaleAnimation()
    {
        if (HasRendered && _scaleAnimation == null && ElementView != null && Parent.Mode == PageSetMode.Edit)
        {
            _scaleAnimation = Composition.Compositor.CreateExpressionAnimation();
            // Links the adornment layer's scale to the element visual's scale, so adornments grow
            // and shrink with the element.
            _scaleAnimation.Expression = "elementvisual.Scale";
            _scaleAnimation.SetReferenceParameter("elementvisual", ElementView.Visual);
            _adornments.StartAnimation("Scale", _scaleAnimation);
        }
    }

    private void Dispose(bool views, bool viewmodels)
    {
        // A full Dispose asks the element view for a full disposal, while UnconventionalDispose
        // passes true. Dropping the visuals also drops the view model binding, but the view model
        // is disposed only when viewmodels is true.
        bool all = views && viewmodels;
        ElementView?.MaybeUnconventionalDispose(!all);
        ElementView = null;
        if (views)
        {
            DragHost = null;
            _adornments?.Children.RemoveAll();
            _adornments?.Dispose();
            _adornments = null;
            _selectedForEditingVisual?.Dispose();
            _selectedForEditingVisual = null;
            _scaleAnimation?.Dispose();
            _scaleAnimation = null;
            _root?.Children.RemoveAll();
            _root?.Dispose();
            _root = null;
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
        }

        if (viewmodels)
        {
            _viewModel?.Dispose();
            _viewModel = null;
        }
    }

    #endregion
}
