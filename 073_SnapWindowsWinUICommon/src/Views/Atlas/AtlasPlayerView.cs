/*
 * Hosts an Atlas player view model in a WinUI control. It draws through a SkiaSharp canvas and
 * turns pointer, key, character and focus events into view-model calls. The view is also the
 * platform service the view model calls back into for cursor changes, highlight visuals,
 * coordinate mapping and video playback. Redraw requests either invalidate the canvas at once or
 * queue one deferred invalidate, and _pendingRedraw drops further requests until the next paint. A
 * low-priority idle loop reschedules itself until disposal, and Dispose unsubscribes the handlers
 * and releases the video service, releasing the shared one only for its last user.
 */
using System;
using System.Threading.Tasks;
using Windows.System;
using Windows.UI.Core;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SkiaSharp.Views.Windows;
using Snap.Core;
using Snap.Core.Atlas.Services;
using Snap.Core.Common;
using Snap.Core.ViewModels.Atlas;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access;
using Briteza.Atlas;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;
using Briteza.Atlas.WinUI;
using Briteza.DataStructures;
using MousePointer = Briteza.Atlas.Interfaces.BritezaAtlasMousePointer;
using WinUIAtlasExtensions = Briteza.Atlas.WinUI.Extensions; // avoid conflict with our Extension class

namespace Snap.Windows.WinUI.Common.Views.Atlas;

public sealed class AtlasPlayerView : ContentControl, IReactiveAccessibleHost, IDisposable, IDataContextHandlerOwner,
                                      IAtlasPlayerPlatformService, IBritezaAtlasMousePointerService, IBritezaAtlasOnScreenKeyboardController
{
    // A single Video player service per device, so we only do the expensive lookup once per device
    private static readonly BritezaAtlasWinUIVideoPlayerService _cachedVideoPlayerService = new();
    /// <summary>
    /// Number of live views holding the shared service; the constructor increments it and Dispose
    /// decrements it.
    /// </summary>
    private static int _cachedVideoPlayerUsers;

    private readonly PlayerCanvas _playerCanvas;
    private readonly ContainerVisual _selectionSharpenVisual;
    private readonly ContainerVisual _sharpenVisual;
    private bool _disposed;
    /// <summary>
    /// Set when the view model itself asks for focus, so the GotFocus that follows does not report
    /// OnFocus(true) back to it; cleared by GotFocus or LostFocus.
    /// </summary>
    private bool _internalFocusing;
    /// <summary>
    /// Remembers whether the last key-down arrived already handled, so the CharacterReceived that
    /// follows it is ignored.
    /// </summary>
    private bool _keyHandled;
    /// <summary>
    /// True from queuing a deferred invalidate until the next paint; meanwhile redraw requests are
    /// dropped and the idle loop backs off.
    /// </summary>
    private bool _pendingRedraw;

    public AtlasPlayerView(AtlasPlayerViewModel viewModel)
    {
        // The view model is not kept in a field; every later use reads it back from DataContext
        // through the cast in the ViewModel property.
        DataContextHandler = new DataContextHandler(this, viewModel);

        _playerCanvas = new PlayerCanvas(this);
        Content = _playerCanvas;

        // Both highlight visuals are children of the composition visual attached to this control;
        // Dispose destroys them.
        var parent = this.AttachVisual();
        _sharpenVisual = AccessHighlightHelper.CreateSharpenVisual(parent);
        _selectionSharpenVisual = AccessHighlightHelper.CreateSelectionSharpenVisual(parent);

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        SizeChanged += OnSizeChanged;

        GotFocus += OnGotFocus;
        LostFocus += OnLostFocus;
        LosingFocus += OnLosingFocus;

        PointerPressed += OnPointerPressed;
        PointerMoved += OnPointerMoved;
        PointerReleased += OnPointerReleased;
        PointerCanceled += OnPointerCanceled;

        PreviewKeyDown += OnKeyDown;
        KeyUp += OnKeyUp;
        CharacterReceived += OnCharacterReceived;

        ViewModel.OnInvalidatedDrawing += OnPlayerInvalidatedDrawing;
        ViewModel.OnFocused += OnPlayerFocused;

        // The cached service is one static instance shared by every view that uses it. Dispose
        // calls PrepareForBackground on it only when the last view using it is disposed.
        VideoPlayerService = ViewModel.UsesCachePlayer ? _cachedVideoPlayerService : new BritezaAtlasWinUIVideoPlayerService();
        if (ReferenceEquals(VideoPlayerService, _cachedVideoPlayerService)) _cachedVideoPlayerUsers++;
        TextCaretService = new BritezaAtlasWinUITextCaretService(_playerCanvas);

        OnScreenKeyboardController = this;

        ViewModel.PlatformService = this;

        IsTabStop = true;

        // Starts the idle loop at low priority, so it runs behind normal-priority dispatcher work
        // already queued.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, IdleDispatchedHandler);

        IsTabStop = true;
        IsHitTestVisible = true;
        this.SafeFocus(FocusState.Programmatic);
    }

    public AtlasPlayerViewModel ViewModel => (AtlasPlayerViewModel)DataContext;
    /// <summary>
    /// Maps local rects to application coordinates; Sharpen does the reverse with
    /// FromApplicationRect before drawing a highlight.
    /// </summary>
    public Func<BritezaAccessRect, BritezaAccessRect> AccessCoordinateMapper => MapCoordinates;

    public Action<AccessMethodSharpen, BritezaAccessRect, BritezaColor, bool> Sharpener => Sharpen;

    public IBritezaAtlasVideoPlayerService VideoPlayerService { get; }

    public IBritezaAtlasTextCaretService TextCaretService { get; }

    public IBritezaAtlasMousePointerService MousePointerService => this;

    public IBritezaAtlasOnScreenKeyboardController OnScreenKeyboardController { get; }

    #region IDataContextHandlerOwner

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
    }

    #endregion

    /// <summary>
    /// Setting _disposed here also ends the idle loop at its next check of the flag.
    /// </summary>
    public new void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Hit Testing
    /// </summary>
    /// <param name="pt">point in local coordinates</param>
    /// <returns>InteractivityState if an item was hit, null otherwise</returns>
    public IReactiveAccessible? HitTest(BritezaPoint pt)
    {
        // Yields null when there is no data context, as well as when nothing is hit.
        return ViewModel?.ReactiveAccessibleHitTest(pt);
    }

    #region IBritezaAtlasMousePointerService

    public void OnMousePointerChanged(MousePointer mousePointer)
    {
        // ProtectedCursor applies only while the pointer is over this control.
        ProtectedCursor = InputSystemCursor.Create(mousePointer.ToCoreCursorShape());
    }

    #endregion

    #region IBritezaAtlasKeyboardService

    /// <summary>
    /// ShowKeyboard and HideKeyboard are empty, so on-screen keyboard requests from Atlas have no
    /// effect in this view.
    /// </summary>
    public bool? KeyboardHasFocus => null;


    public void ShowKeyboard(BritezaAtlasKeyboardIntent keyboardIntent)
    {
    }

    public void HideKeyboard() { }

    #endregion

    protected override void OnPreviewKeyDown(KeyRoutedEventArgs e)
    {
        base.OnPreviewKeyDown(e);
    }

    protected override void OnKeyDown(KeyRoutedEventArgs e)
    {
        base.OnKeyDown(e);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing) return;
        _disposed = true;

        if (ViewModel != null)
        {
            ViewModel.OnInvalidatedDrawing -= OnPlayerInvalidatedDrawing;
            ViewModel.OnFocused -= OnPlayerFocused;
        }

        // Example: two views share the cached service, so the count is 2; the first Dispose leaves
        // 1 and keeps it, the second reaches 0 and calls PrepareForBackground. A private service
        // is released at once, and the short-circuit leaves the counter untouched.
        if (!ReferenceEquals(VideoPlayerService, _cachedVideoPlayerService) || --_cachedVideoPlayerUsers <= 0)
            VideoPlayerService.PrepareForBackground(); // so it gets released

        Loaded   -= OnLoaded;
        Unloaded -= OnUnloaded;
        SizeChanged -= OnSizeChanged;

        GotFocus  -= OnGotFocus;
        LostFocus -= OnLostFocus;
        LosingFocus -= OnLosingFocus;

        PointerPressed  -= OnPointerPressed;
        PointerMoved    -= OnPointerMoved;
        PointerReleased -= OnPointerReleased;
        PointerCanceled -= OnPointerCanceled;

        PreviewKeyDown -= OnKeyDown;
        KeyUp   -= OnKeyUp;
        CharacterReceived -= OnCharacterReceived;

        DataContextHandler?.Dispose();

        AccessHighlightHelper.DestroySharpen(_sharpenVisual);
        AccessHighlightHelper.DestroySharpen(_selectionSharpenVisual);

        // Removes the canvas from the control, so no further paint reaches the view model.
        Content = null;

        _pendingRedraw = false;
    }

    private void OnPlayerInvalidatedDrawing(bool drawNow, BritezaAtlasRect rect)
    {
        // The rect argument is ignored and the whole canvas is invalidated. Example: a deferred
        // request sets the flag; any request before the paint, even with drawNow true, is dropped;
        // the paint clears the flag.
        if (_pendingRedraw)
            return;

        if (drawNow)
        {
            _playerCanvas.Invalidate();
        }
        else
        {
            _pendingRedraw = true;
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () => _playerCanvas.Invalidate());
        }
    }

    private void OnPlayerFocused(object? sender, EventArgs e)
    {
        _internalFocusing = true;
        Focus(FocusState.Programmatic);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The video service gets the canvas on every load, but unloading only suspends
        // screen-model changes; the service is released only in Dispose.
        VideoPlayerService.PrepareForForeground(_playerCanvas);
        SuspendScreenModelChanges(false);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        SuspendScreenModelChanges(true);
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The canvas is sized to the control explicitly, then the view model gets the same size
        // converted to Atlas units.
        _playerCanvas.Width = e.NewSize.Width;
        _playerCanvas.Height = e.NewSize.Height;

        ViewModel?.SetSize(e.NewSize.ToAtlasSize());
    }

    private void OnLosingFocus(UIElement sender, LosingFocusEventArgs args)
    {
        if (args.NewFocusedElement is null)
            return;

        // Focus stays when it would move to a container above this view; moves to elements outside
        // its ancestor chain go ahead.
        if (HasAncestor(this, (args.NewFocusedElement as FrameworkElement)!))
            args.Cancel = true;
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        _internalFocusing = false;
        ViewModel?.OnFocus(false);
    }

    private void OnGotFocus(object sender, RoutedEventArgs e)
    {
        if (!_internalFocusing)
            ViewModel?.OnFocus(true);

        _internalFocusing = false;
    }

    private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Capture keeps move and release events coming to this control while a drag leaves its
        // bounds. A cancel releases capture without telling the view model.
        CapturePointer(e.Pointer);
        ViewModel?.OnMouseDown(e.ToAtlasMouseEventArgs(this));
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        ViewModel?.OnMouseMoved(e.ToAtlasMouseEventArgs(this));
    }

    private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        ViewModel?.OnMouseUp(e.ToAtlasMouseEventArgs(this));
        ReleasePointerCapture(e.Pointer);
    }

    private void OnPointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        ReleasePointerCapture(e.Pointer);
    }

    private void OnKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Stored before the early return, so CharacterReceived can skip the text for a key some
        // other handler consumed.
        _keyHandled = args.Handled;

        if (args.Handled)
            return;

        GetKeyModifiers(out var alt, out var shift, out var ctrl);
        // The key is passed as its integer virtual-key value; note the view model takes alt, ctrl,
        // shift while GetKeyModifiers yields alt, shift, ctrl.
        ViewModel?.OnKeyDown((int)args.Key, alt, ctrl, shift);
    }

    private void OnKeyUp(object sender, KeyRoutedEventArgs args)
    {
        if (args.Handled)
            return;

        GetKeyModifiers(out var alt, out var shift, out var ctrl);
        ViewModel?.OnKeyUp((int)args.Key, alt, ctrl, shift);
    }

    private void OnCharacterReceived(object sender, CharacterReceivedRoutedEventArgs args)
    {
        if (_keyHandled)
            return;

        GetKeyModifiers(out var alt, out _, out var ctrl);
        // Characters typed with Alt or Ctrl held reach the view model only as key-down events, not
        // as text.
        if (alt || ctrl)
            return;

        var character = args.Character;
        // Each surrogate half is dropped, so characters outside the Basic Multilingual Plane never
        // reach OnKeyPressed.
        if (char.IsSurrogate(character)) return;

        ViewModel?.OnKeyPressed(character);
    }

    private void SuspendScreenModelChanges(bool suspend)
    {
        if (ViewModel is not null)
            ViewModel.SuspendScreenModelChanges = suspend;
    }

    private void Sharpen(AccessMethodSharpen sharpen, BritezaAccessRect rect, BritezaColor color, bool isSelection)
    {
        var britezaRect = FrameworkElementExtensions.FromApplicationRect(this, new BritezaRect(rect.Left, rect.Top, rect.Width, rect.Height)).ToBritezaRect();

        if (isSelection)
        {
            // Only selection highlights get an outline thickness, computed from the rect size;
            // other highlights take their style from the sharpen method.
            var outlineThickness = Snap.Core.ViewModels.Content.GridLayoutValues.ComputeOutlineThickness(new BritezaSize(rect.Width, rect.Height));
            AccessHighlightHelper.SelectionSharpen(_selectionSharpenVisual, britezaRect, 0.0f, outlineThickness, color.ToNativeColor());
        }
        else
        {
            AccessHighlightHelper.Sharpen(_sharpenVisual, sharpen, britezaRect, color.ToNativeColor());
        }
    }

    private static void GetKeyModifiers(out bool alt, out bool shift, out bool ctrl)
    {
        // Reads the key state at call time rather than from the event.
        alt = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Menu).HasFlag(CoreVirtualKeyStates.Down);
        shift = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down);
        ctrl = InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control).HasFlag(CoreVirtualKeyStates.Down);
    }

    private BritezaAccessRect MapCoordinates(BritezaAccessRect rect)
    {
        return this.ToApplicationRect(new BritezaRect(rect.Left, rect.Top, rect.Width, rect.Height)).ToBritezaAccessRect();
    }

    /// <summary>
    /// Each dispatch calls OnIdle until it returns false, a redraw is pending, or 11 calls in a row
    /// return true; the first two cases wait 10 ms, and all three queue a fresh dispatch at low
    /// priority. The loop ends for good when _disposed is set or an exception is caught, since
    /// neither path queues another dispatch.
    /// </summary>
    private async void IdleDispatchedHandler()
    {
        // With no view model at this point, the loop is not started or rescheduled.
        if (ViewModel is null) return;

        try
        {
            var count = 0;
            while (!_disposed)
            {
                if (_pendingRedraw)
                {
                    await Task.Delay(10); // Old DoEvents
                    DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => IdleDispatchedHandler());
                    return;
                }

                if (!ViewModel.OnIdle())
                {
                    await Task.Delay(10); // Old DoEvents
                    DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => IdleDispatchedHandler());
                    return;
                }

                count++;
                if (count > 10) // make sure we don't hang for too long on a high frame rate timeout value or all idle functions return quickly
                {
                    DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => IdleDispatchedHandler());
                    return;
                }
            }
        }
        catch (Exception)
        {
            // prevent a crash when web view is expired and calls are made
        }
    }

    private static bool HasAncestor(DependencyObject thisObject, DependencyObject testObject)
    {
        // Walks upward from this view's parent, so a match means testObject contains this view.
        for (var parent = VisualTreeHelper.GetParent(thisObject); parent != null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent == testObject)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Paints by handing the Skia canvas and the control's DPI to the view model.
    /// </summary>
    private class PlayerCanvas : SKXamlCanvas
    {
        private readonly AtlasPlayerView _owner;

        public PlayerCanvas(AtlasPlayerView owner)
        {
            _owner = owner;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            _owner.ViewModel?.Draw(e.Surface.Canvas, (float)Dpi);
            // Clearing the flag after drawing lets new redraw requests through and lets the idle
            // loop resume OnIdle.
            _owner._pendingRedraw = false;
        }
    }
}
