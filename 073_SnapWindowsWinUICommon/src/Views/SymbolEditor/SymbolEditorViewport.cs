namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    using Microsoft.UI.Input;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Input;
    using SkiaSharp;
    using SkiaSharp.Views.Windows;
    using global::Windows.Foundation;
    using Snap.Core.ViewModels.SymbolEditor;
    using Snap.Windows.WinUI.Common.Common;
    using Snap.Windows.WinUI.Common.Views.Common;
    using System;

    /// <summary>
    /// A SkiaSharp canvas that forwards one-contact input as mouse events and two-contact input as
    /// pinch/rotate gestures. It redraws when the view model calls InvalidateAction.
    /// </summary>
    public class SymbolEditorViewport : SKXamlCanvas, IDataContextHandlerOwner, IDisposable
    {
        #region Instance Fields

        private readonly GestureRecognizer _gestureRecognizer;

        /// <summary>
        /// True from a requested redraw until the next paint. Repeated requests in between cause
        /// only one Invalidate call.
        /// </summary>
        private bool _isInvalidated;

        /// <summary>
        /// Reset to None on every release.
        /// </summary>
        private TouchState _touchState;

        #endregion

        #region Constructors and Destructors

        public SymbolEditorViewport(SeCanvasViewModel vm)
        {
            DataContextHandler = new DataContextHandler(this, vm);

            ManipulationMode = ManipulationModes.All;
            // Pan is recognised as well, but only begin, scale, rotate and end are passed to the
            // view model.
            _gestureRecognizer = new GestureRecognizer
            {
                GestureSettings =
                    GestureSettings.ManipulationTranslateX | GestureSettings.ManipulationTranslateY | GestureSettings.ManipulationRotate | GestureSettings.ManipulationScale
            };

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        #endregion

        #region Properties

        public SeCanvasViewModel ViewModel => (SeCanvasViewModel)DataContext;

        private bool HasCapture => PointerCaptures?.Count > 0;

        #endregion

        #region Interface Implementations

        #region IDataContextHandlerOwner

        public DataContextHandler DataContextHandler { get; }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #region Public Methods and Operators

        public void HandleNewDataContext()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handlers are added on load and removed on unload, so a viewport outside the tree gets no
        /// input or paint callbacks. It can be loaded again later.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel.InvalidateAction = OnEditorInvalidate;

            PointerPressed += OnPointerPressed;
            PointerMoved += OnPointerMoved;
            PointerReleased += OnPointerReleased;
            PointerCanceled += OnPointerCancelled;
            PointerWheelChanged += OnPointWheelChanged;
            XamlRoot.Changed += OnXamlRootChanged;
            SizeChanged += OnSizeChanged;
            PaintSurface += OnPaintSurface;
            _gestureRecognizer.ManipulationStarted += OnManipulationStarted;
            _gestureRecognizer.ManipulationUpdated += OnManipulationUpdated;
            _gestureRecognizer.ManipulationCompleted += OnManipulationCompleted;

            // The view probably got asked to lay out before it had dpi attached to it, 
            // and needs to know its initial width/height/dpi so it can stop leaving white space.
            ViewModel.OrientViewport((float)Dpi, new SKSize((float)this.ActualWidth, (float)this.ActualHeight));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            PointerPressed -= OnPointerPressed;
            PointerMoved -= OnPointerMoved;
            PointerReleased -= OnPointerReleased;
            PointerCanceled -= OnPointerCancelled;
            PointerWheelChanged -= OnPointWheelChanged;
            XamlRoot.Changed -= OnXamlRootChanged;
            SizeChanged -= OnSizeChanged;
            PaintSurface -= OnPaintSurface;
            _gestureRecognizer.ManipulationStarted -= OnManipulationStarted;
            _gestureRecognizer.ManipulationUpdated -= OnManipulationUpdated;
            _gestureRecognizer.ManipulationCompleted -= OnManipulationCompleted;
        }

        private void OnManipulationStarted(GestureRecognizer sender, ManipulationStartedEventArgs e)
        {
            // A single pointer's drag is already sent as mouse events. Only multi-contact
            // manipulations start a gesture, so the same input is never handled both ways.
            if (_touchState != TouchState.Multi)
            {
                return;
            }

            ViewModel.OnGestureBegan(e.ToEditorGestureEventArgs());
        }

        private void OnManipulationCompleted(GestureRecognizer sender, ManipulationCompletedEventArgs e)
        {
            // Not filtered by touch state, so OnGestureEnded can arrive without a matching
            // OnGestureBegan, for example after a one-finger drag.
            ViewModel.OnGestureEnded(e.ToEditorGestureEventArgs());
        }

        private void OnManipulationUpdated(GestureRecognizer sender, ManipulationUpdatedEventArgs e)
        {
            if (_touchState != TouchState.Multi)
            {
                return;
            }

            var gestureEventArgs = e.ToEditorGestureEventArgs();

            // In the original SE, gestures come in via the Windows Touch API, which only supports pinch and spread.
            // But UWP adds the ability to handle rotation. We don't want the canvas to change scale and rotation simultaneously, because it's surprising to the user.
            // But UWP also has the interesting behaviour that sometimes either rotation or scale won't fire, and the numbers given get threshold-ed,
            // so that sometimes you'll get a second wave of a gesture when you release, to make the drags work more naturally.
            // The result of this is that sometimes - mostly when operating on an existing symbol is gesture - you'll fire a rotation followed
            // by some extra scaling, which gets released to make the image feel smooth.
            // So, we want to fire *both* of the methods - because the model handles redirecting to the appropriate thing depending
            // on whether you're editing a symbol - but in cases when the user hasn't *both* rotated and scaled at the same time.
            // Hence calling both of these methods, but letting the model handle it.
            ViewModel.OnGestureScale(gestureEventArgs);
            ViewModel.OnGestureRotate(gestureEventArgs);
        }

        private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Capture keeps moves and the release coming to this element even when the pointer
            // leaves it. HasCapture depends on this.
            CapturePointer(e.Pointer);

            // A third or later press leaves the state at Multi.
            switch (_touchState)
            {
                case TouchState.None:
                    _touchState = TouchState.Single;
                    break;
                case TouchState.Single:
                    _touchState = TouchState.Multi;
                    break;
            }

            _gestureRecognizer.SafeProcessDownEvent(e.GetCurrentPoint(this));

            // Mouse events are sent only while exactly one contact is down. Once a second contact
            // makes the state Multi, the first contact gets no further move or up.
            if (_touchState == TouchState.Single)
            {
                ViewModel.OnMouseDown(e.ToEditorMouseEventArgs(this));
            }
        }

        private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // Moves without capture, such as a hovering mouse, are ignored.
            if (!HasCapture)
            {
                return;
            }

            // Intermediate points give the recognizer every sample of a fast move, not only the
            // latest one.
            _gestureRecognizer.SafeProcessMoveEvents(e.GetIntermediatePoints(this));

            if (_touchState == TouchState.Single)
            {
                ViewModel.OnMouseMove(e.ToEditorMouseEventArgs(this));
            }
        }

        private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (!HasCapture)
            {
                return;
            }

            // Any release ends the gesture and resets the state, even if another contact is still
            // down. Lifting one finger of a pinch ends it.
            _gestureRecognizer.SafeCompleteGesture();

            if (_touchState == TouchState.Single)
            {
                ViewModel.OnMouseUp(e.ToEditorMouseEventArgs(this));
            }

            _touchState = TouchState.None;
            ReleasePointerCapture(e.Pointer);
        }

        private void OnPointerCancelled(object sender, PointerRoutedEventArgs e)
        {
            _gestureRecognizer.SafeCompleteGesture();
            _touchState = TouchState.None;
            ReleasePointerCapture(e.Pointer);
        }

        private void OnPointWheelChanged(object sender, PointerRoutedEventArgs e)
        {
            // On a standard wheel this is usually 120 per notch, positive when rolled away from
            // the user.
            var delta = e.GetCurrentPoint(this).Properties.MouseWheelDelta;
            ViewModel.OnMouseWheel(delta, e.ToEditorMouseEventArgs(this));
        }

        private void OnXamlRootChanged(Microsoft.UI.Xaml.XamlRoot sender, XamlRootChangedEventArgs args)
        {
            // Raised when the window moves to a display with a different scale. Dpi can change
            // while the size in view units stays the same, so no SizeChanged follows.
            ViewModel.OrientViewport((float)Dpi, new SKSize((float)ActualWidth, (float)ActualHeight));
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The size from the event is passed rather than ActualWidth and ActualHeight.
            ViewModel.OrientViewport((float)Dpi, new SKSize((float)e.NewSize.Width, (float)e.NewSize.Height));
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;

            ViewModel.Draw(canvas);
            // Cleared after drawing, so the next request from the view model schedules a new
            // frame.
            _isInvalidated = false;
        }

        private void OnEditorInvalidate()
        {
            if (_isInvalidated)
            {
                return;
            }

            Invalidate();
            _isInvalidated = true;
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Detached first so the view model stops requesting redraws of this canvas. OnUnloaded
            // is reused so all handlers are removed even if Unloaded never fired.
            ViewModel.InvalidateAction = null;
            OnUnloaded(this, new RoutedEventArgs());
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;

            DataContextHandler?.Dispose();
        }

        #endregion

        /// <summary>
        /// Multi means a second press arrived before any release.
        /// </summary>
        private enum TouchState
        {
            None,
            Single,
            Multi
        }
    }
}
