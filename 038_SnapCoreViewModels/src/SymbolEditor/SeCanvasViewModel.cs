/*
 * Connects a drawing surface to the symbol editor. Drawing, viewport orientation, mouse, keyboard
 * and gesture input are all passed to the editor, and most handlers return its result unchanged.
 * At construction it loads the move and zoom-reset cursor images and hands them to the editor. It
 * then fills the localized labels for the canvas keyboard commands. Localize can be called again
 * later to refresh those labels, and InvalidateAction gives the editor a callback without this
 * class keeping its own copy.
 */
namespace Snap.Core.ViewModels.SymbolEditor;

using System;
using Snap.Core.Ioc;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;

public class SeCanvasViewModel: SnapViewModelBase, ILocalizable
{
    private readonly Editor _editor;

    public SeCanvasViewModel(Editor editor)
    {
        // Resolved only for the constructor; the service is not kept in a field.
        var resource = CoreIoc.Provider.Resolve<IResourceService>();

        var defaultMoveCursor = resource.GetImage("move_canvas.emf");
        var resetZoomCursor = resource.GetImage("zoom_reset.emf");

        _editor = editor;
        // The zoom-reset image is passed first and the move image second.
        _editor.SetCursorImages(resetZoomCursor, defaultMoveCursor);

        // Called here so the labels have values before the view first reads them.
        Localize();
    }

    public string? MoveLeftKeyCommandLabel
    {
        get;
        private set
        {
            // Ordinal comparison means a change notification is raised only when the label text
            // actually differs; the other label setters follow the same pattern.
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }

    public string? MoveRightKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? MoveUpKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? MoveDownKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? ZoomInKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? ZoomOutKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? UndoKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? RedoKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? DeleteKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public string? RotateKeyCommandLabel
    {
        get;
        private set
        {
            if (string.Equals(field, value, System.StringComparison.Ordinal))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Stored on the editor and not here, so the getter always reflects whatever the editor
    /// currently holds.
    /// </summary>
    public Action? InvalidateAction
    {
        get => _editor.InvalidateAction;
        set
        {
            // Compares against the editor's current callback to skip redundant notifications.
            if (Equals(InvalidateAction, value))
                return;

            _editor.InvalidateAction = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Rereads every label from the Strings resources. Each setter raises a change event only for
    /// labels whose text changed, for example when the strings resolve to another language.
    /// </summary>
    public void Localize()
    {
        MoveLeftKeyCommandLabel = Strings.SymbolEditorMoveLeftCommandLabel;
        MoveRightKeyCommandLabel = Strings.SymbolEditorMoveRightCommandLabel;
        MoveUpKeyCommandLabel = Strings.SymbolEditorMoveUpCommandLabel;
        MoveDownKeyCommandLabel = Strings.SymbolEditorMoveDownCommandLabel;
        ZoomInKeyCommandLabel = Strings.SymbolEditorZoomInCommandLabel;
        ZoomOutKeyCommandLabel = Strings.SymbolEditorZoomOutCommandLabel;
        UndoKeyCommandLabel = Strings.SymbolEditorUndoCommandLabel;
        RedoKeyCommandLabel = Strings.SymbolEditorRedoCommandLabel;
        DeleteKeyCommandLabel = Strings.SymbolEditorDeleteCommandLabel;
        RotateKeyCommandLabel = Strings.SymbolEditorRotateCommandLabel;
    }


    /// <summary>
    /// Passes the display DPI and viewport size so the editor can place its canvas within the view.
    /// </summary>
    public void OrientViewport(float dpi, SKSize viewportSize)
    {
        _editor.OrientCanvasInViewport(dpi, viewportSize);
    }

    /// <summary>
    /// The editor does all the drawing onto the given Skia canvas.
    /// </summary>
    public void Draw(SKCanvas canvas)
    {
        _editor.Draw(canvas);
    }

    /// <summary>
    /// Each input handler returns the editor's boolean result unchanged.
    /// </summary>
    public bool OnMouseDown(EditorMouseEventArgs args)
    {
        return _editor.OnMouseDown(args);
    }

    public bool OnMouseMove(EditorMouseEventArgs editorMouseEventArgs)
    {
        return _editor.OnMouseMove(editorMouseEventArgs);
    }

    public bool OnMouseUp(EditorMouseEventArgs editorMouseEventArgs)
    {
        return _editor.OnMouseUp(editorMouseEventArgs);
    }

    public bool OnMouseWheel(int mouseWheelDelta, EditorMouseEventArgs editorMouseEventArgs)
    {
        return _editor.OnMouseWheel(mouseWheelDelta, editorMouseEventArgs);
    }

    public bool OnKeyUp(IKeyEvent editorKeyboardEventArgs)
    {
        return _editor.OnKeyUp(editorKeyboardEventArgs);
    }

    public bool OnKeyDown(IKeyEvent editorKeyboardEventArgs)
    {
        return _editor.OnKeyDown(editorKeyboardEventArgs);
    }

    /// <summary>
    /// Unlike the other handlers, this one always returns true, whatever the editor does with the
    /// gesture start.
    /// </summary>
    public bool OnGestureBegan(EditorGestureEventArgs args)
    {
        _editor.OnGestureStarted(args);
        return true;
    }

    public bool OnGestureScale(EditorGestureEventArgs args)
    {
        // The gesture's X and Y are narrowed to float to form the Skia point passed with the scale
        // factor.
        return _editor.OnGestureScale(args.Scale, new SKPoint((float)args.X, (float)args.Y));
    }

    public bool OnGestureRotate(EditorGestureEventArgs args)
    {
        // Uses the same point conversion as scaling, paired with the rotation amount.
        return _editor.OnGestureRotate(args.Rotation, new SKPoint((float)args.X, (float)args.Y));
    }

    public bool OnGesturePan(SKPoint position)
    {
        return _editor.OnGesturePan(position);
    }

    public void OnGestureEnded(EditorGestureEventArgs args)
    {
        // Ends the gesture in the editor and returns nothing.
        _editor.OnGestureEnded(args);
    }
}
