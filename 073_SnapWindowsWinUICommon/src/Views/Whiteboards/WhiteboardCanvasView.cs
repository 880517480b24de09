/*
 * Paints the whiteboard view model's drawing onto a SkiaSharp canvas over a white background, and
 * turns pointer input into view model calls. One pointer at a time becomes the active single
 * touch, and its press, move and release are forwarded as input points. With the MoveCanvas tool,
 * a second press switches to multi-touch. A GestureRecognizer fed with the pointer points then
 * reports cumulative translation, scale and rotation. Redraw requests from the view model are
 * queued at low priority, and each new request cancels the one still waiting.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Core.WhiteBoard;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using SkiaSharp;
using SkiaSharp.Views.Windows;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards;

public sealed class WhiteboardCanvasView : SKXamlCanvas, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Pushes the view model's WhiteboardTool into this view's WhiteboardTool property, so the
    /// setter's gesture wiring follows tool changes.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<WhiteboardCanvasView, WhiteboardCanvasViewModel>
        BindingDescription = new()
        {
            {vm => vm.WhiteboardTool, m => m.WhiteboardTool}
        };

    private readonly ICompositionFactory _composition;
    private readonly GestureRecognizer _gestureRecognizer;
    private ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WhiteboardCanvasView>>();

    /// <summary>
    /// Id of the pointer that opened the current single touch; events from other pointers are
    /// dropped unless the state is Multi.
    /// </summary>
    private uint _activePointerId;
    private SimpleOneWayBindingContext<WhiteboardCanvasView, WhiteboardCanvasViewModel> _bindingContext;
    /// <summary>
    /// Holder of the most recently queued invalidate request; setting its flag makes that queued
    /// callback do nothing.
    /// </summary>
    private CancelStateHolder _currentInvalidateCancelState;
    private TouchState _touchState;
    private WhiteboardTool _whiteboardTool;

    public WhiteboardCanvasView(WhiteboardCanvasViewModel viewModel, ICompositionFactory composition)
    {
        _composition = composition;
        // ViewModel is read from DataContext, so the handler is created before ViewModel is used
        // on the next line.
        DataContextHandler = new DataContextHandler(this, viewModel);
        ViewModel.DoInvalidate += OnInvalidate;
        SizeChanged += OnSizeChanged;
        ManipulationMode = ManipulationModes.All;
        _gestureRecognizer = new GestureRecognizer
        {
            GestureSettings = GenerateDefaultSettings()
        };

        PointerPressed += OnPointerPressed;
        PointerMoved += OnPointerMoved;
        PointerReleased += OnPointerReleased;
        PointerCanceled += OnPointerCanceled;

        _bindingContext = new SimpleOneWayBindingContext<WhiteboardCanvasView, WhiteboardCanvasViewModel>(
            this, ViewModel, BindingDescription, true);
    }

    public WhiteboardCanvasViewModel ViewModel => (WhiteboardCanvasViewModel) DataContext;

    public WhiteboardTool WhiteboardTool
    {
        get => _whiteboardTool;
        set
        {
            // Returning early on an unchanged tool keeps the manipulation handlers from being
            // subscribed twice.
            if (_whiteboardTool == value) return;
            _whiteboardTool = value;
            if (_whiteboardTool == WhiteboardTool.MoveCanvas)
            {
                _gestureRecognizer.ManipulationStarted += OnManipulationStarted;
                _gestureRecognizer.ManipulationUpdated += OnManipulationUpdated;
            }
            else
            {
                _gestureRecognizer.ManipulationStarted -= OnManipulationStarted;
                _gestureRecognizer.ManipulationUpdated -= OnManipulationUpdated;
            }
        }
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
    {
        base.OnPaintSurface(e);
        var skCanvas = e.Surface.Canvas;
        // Clearing before every draw keeps the previous frame from showing through.
        skCanvas.Clear(SKColors.White);
        ViewModel.Draw(skCanvas);
    }

    private void OnInvalidate(Action postInvalidateAction)
    {
        // Three requests arriving before the queue runs leave only the third active; the first two
        // callbacks return early, and their post actions are dropped too.
        if (_currentInvalidateCancelState != null) _currentInvalidateCancelState.Cancelled = true;

        var cancelStateHolder = _currentInvalidateCancelState = new CancelStateHolder();
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (cancelStateHolder.Cancelled) return;
            Invalidate();
            PostInvalidate(postInvalidateAction).FireAndForget(_logger);
        });
    }

    private async Task PostInvalidate(Action postInvalidateAction)
    {
        if (postInvalidateAction is null) return;
        // The post action runs on the dispatcher queue about 50 ms after the invalidate; a null
        // action schedules nothing.
        await Task.Delay(50);
        DispatcherQueue.TryEnqueue(() => { postInvalidateAction(); });
    }

    /// <summary>
    /// The size is truncated to whole units, so a width of 300.7 is passed as 300, together with
    /// the rasterization scale.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e) =>
        ViewModel.OnSurfaceResize((int) e.NewSize.Width, (int) e.NewSize.Height,
            (float) _composition.RasterizationScale);

    private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Capture keeps move and release events coming after the pointer leaves the canvas.
        CapturePointer(e.Pointer);
        // None to Single records the active pointer; a second press while Single becomes Multi
        // only for MoveCanvas, otherwise the extra pointer is ignored by the check below.
        switch (_touchState)
        {
            case TouchState.None:
                _touchState = TouchState.Single;
                _activePointerId = e.Pointer.PointerId;
                break;
            case TouchState.Single:
                if (WhiteboardTool == WhiteboardTool.MoveCanvas) _touchState = TouchState.Multi;
                break;
        }

        if (_touchState != TouchState.Multi && e.Pointer.PointerId != _activePointerId) return;
        // Forwarded only in the Single state; in Multi only the gesture recognizer receives the
        // point.
        HandleSingleTouchInput(InputType.Pressed, e);
        if (WhiteboardTool == WhiteboardTool.MoveCanvas)
            _gestureRecognizer.SafeProcessDownEvent(e.GetCurrentPoint(this));
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (_touchState != TouchState.Multi && e.Pointer.PointerId != _activePointerId) return;
        HandleSingleTouchInput(InputType.Moved, e);
        if (WhiteboardTool == WhiteboardTool.MoveCanvas)
            _gestureRecognizer.SafeProcessMoveEvents(e.GetIntermediatePoints(this));
    }

    private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // Any accepted release resets to None, so lifting one finger ends a multi-touch gesture
        // for all of them.
        if (_touchState != TouchState.Multi && e.Pointer.PointerId != _activePointerId) return;

        HandleSingleTouchInput(InputType.Released, e);
        if (WhiteboardTool == WhiteboardTool.MoveCanvas)
            _gestureRecognizer.SafeCompleteGesture();
        ViewModel?.OnGestureEnded();
        _touchState = TouchState.None;
        ReleasePointerCapture(e.Pointer);
    }

    private void OnPointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        if (_touchState != TouchState.Multi && e.Pointer.PointerId != _activePointerId) return;

        // Only a single touch is reset here; a Multi state stays until a release arrives.
        if (_touchState == TouchState.Single)
        {
            _touchState = TouchState.None;
            HandleSingleTouchInput(InputType.Cancelled, e);
        }

        ReleasePointerCapture(e.Pointer);
    }

    private void HandleSingleTouchInput(InputType inputType, PointerRoutedEventArgs e)
    {
        // Positions are relative to this view and narrowed to floats for SkiaSharp.
        if (_touchState != TouchState.Single) return;

        var point = e.GetCurrentPoint(this).Position;
        ViewModel?.HandleViewInput(inputType, new SKPoint((float) point.X, (float) point.Y));
    }

    private void OnManipulationStarted(GestureRecognizer sender, ManipulationStartedEventArgs args)
    {
        // Manipulations started outside the multi-touch state do not begin a view model gesture.
        if (_touchState != TouchState.Multi) return;

        ViewModel?.OnGestureBegan();
    }

    private void OnManipulationUpdated(GestureRecognizer sender, ManipulationUpdatedEventArgs args)
    {
        if (_touchState != TouchState.Multi) return;
        // Values are cumulative since the manipulation began, not per-update deltas, so the view
        // model receives totals on each update.
        var translation = args.Cumulative.Translation;
        ViewModel?.OnGestureTranslate(new SKPoint((float) translation.X, (float) translation.Y));

        var scaling = args.Cumulative.Scale;
        var center = new global::Windows.Foundation.Point(args.Position.X, args.Position.Y);
        // Scale is applied equally on both axes, around the gesture's current position.
        ViewModel?.OnGestureScale(new SKPoint(scaling, scaling), new SKPoint((float) center.X, (float) center.Y));

        var rotation = args.Cumulative.Rotation;
        // The recognizer reports degrees, so 90 becomes about 1.571 radians.
        ViewModel?.OnGestureRotate(SnapUtils.DegreesToRadians(rotation));
    }

    private void Dispose(bool disposing)
    {
        // With disposing false nothing is released.
        if (!disposing) return;
        // The binding context is disposed first, so no later tool change can re-subscribe gesture
        // handlers.
        _bindingContext?.Dispose();
        _bindingContext = null;
        ViewModel.DoInvalidate -= OnInvalidate;
        SizeChanged -= OnSizeChanged;
        if (_gestureRecognizer is not null)
        {
            // Removing handlers that were never added has no effect, so this runs whatever the
            // current tool is.
            _gestureRecognizer.ManipulationStarted -= OnManipulationStarted;
            _gestureRecognizer.ManipulationUpdated -= OnManipulationUpdated;
        }

        PointerPressed -= OnPointerPressed;
        PointerMoved -= OnPointerMoved;
        PointerReleased -= OnPointerReleased;
        PointerCanceled -= OnPointerCanceled;

        DataContextHandler?.Dispose();
    }

    private static GestureSettings GenerateDefaultSettings()
    {
        // Only translation on both axes, scaling and rotation are recognized.
        return GestureSettings.ManipulationTranslateY | GestureSettings.ManipulationScale |
               GestureSettings.ManipulationRotate | GestureSettings.ManipulationTranslateX;
    }

    /// <summary>
    /// A reference type, so each queued callback keeps its own flag while the field moves on to
    /// newer requests.
    /// </summary>
    private class CancelStateHolder
    {
        public bool Cancelled { get; set; }
    }

    private enum TouchState
    {
        None,
        Single,
        Multi
    }
}
