/*
 * Wraps the editor's current whiteboard canvas for a view. The canvas is captured once at
 * construction. A one-way binding copies its WhiteboardTool into this object, and the canvas's
 * invalidate requests are raised again through this object's DoInvalidate event. Surface resizing,
 * pointer input, the began, scale, translate, rotate and ended gestures, and drawing all go
 * straight to that canvas. Dispose releases the binding, unhooks the handler and disposes the
 * canvas, so any later call reaches a disposed canvas.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MvvmCross.Commands;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WhiteBoard;

namespace Snap.Core.ViewModels.Whiteboards;

public class WhiteboardCanvasViewModel : SnapViewModelBase
{
    /// <summary>
    /// WhiteboardTool is the only property copied from the canvas into this view model.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<WhiteboardCanvasViewModel, WhiteboardCanvas> _bindingDescription =
        new()
        {
            {vm => vm.WhiteboardTool, m => m.WhiteboardTool},
        };

    private          SimpleOneWayBindingContext<WhiteboardCanvasViewModel, WhiteboardCanvas> _bindingContext;
    private readonly WhiteboardCanvas _canvas;
    private          WhiteboardTool _whiteboardTool;

    public WhiteboardCanvasViewModel(IWhiteboardEditor editor, string font)
    {
        // Fixed for the life of this instance: if the editor later switches canvas, this view
        // model keeps the old one.
        _canvas = editor.CurrentWhiteboardCanvas;
        // Dispose removes this handler; until then the canvas holds a reference to this view model
        // through the event.
        _canvas.DoInvalidate += OnInvalidate;

        _bindingContext = new SimpleOneWayBindingContext<WhiteboardCanvasViewModel, WhiteboardCanvas>(this, _canvas, _bindingDescription);
    }

    public WhiteboardTool WhiteboardTool
    {
        get => _whiteboardTool;
        set
        {
            // Returns early on an equal value, so the binding raises no redundant change
            // notification.
            if (_whiteboardTool == value)
            {
                return;
            }
            _whiteboardTool = value;
            RaisePropertyChanged(nameof(WhiteboardTool));
        }
    }

    private void OnInvalidate(Action postInvalidateAction)
    {
        // With no subscriber the request is dropped and postInvalidateAction never runs.
        DoInvalidate?.Invoke(postInvalidateAction);
    }

    public event InvalidateEventHandler DoInvalidate;

    public void Dispose()
    {
        _bindingContext?.Dispose();
        // The field is nulled so a second Dispose does not release the binding again.
        _bindingContext = null;

        _canvas.DoInvalidate -= OnInvalidate;
        _canvas.Dispose();
    }

    public void OnSurfaceResize(int width, int height, float scale)
    {
        _canvas.OnSurfaceResize(width, height, scale);
    }

    public void HandleViewInput(InputType pressed, SKPoint pointInView)
    {
        _canvas.HandleViewInput(pressed, pointInView);
    }

    public void Draw(SKCanvas canvas)
    {
        _canvas.Draw(canvas);
    }

    public void OnGestureBegan()
    {
        _canvas.OnGestureBegan();
    }
    public void OnGestureScale(SKPoint scaleInView, SKPoint centroidInView)
    {
        _canvas.OnGestureScale(scaleInView, centroidInView);
    }

    public void OnGestureEnded()
    {
        _canvas.OnGestureEnded();
    }

    public void OnGestureTranslate(SKPoint translationInView)
    {
        _canvas.OnGestureTranslate(translationInView);
    }

    public void OnGestureRotate(float rotation)
    {
        _canvas.OnGestureRotate(rotation);
    }

}
