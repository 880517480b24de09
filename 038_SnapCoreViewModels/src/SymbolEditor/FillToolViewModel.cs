/*
 * Drives the fill tool's cursor and eye dropper mode. Two one-way bindings feed it: the fill tool
 * supplies the eye dropper state and the color under the pointer, and the editor supplies the
 * current fill color. Each incoming value picks a cursor image and hands it to the fill tool. That
 * image is either a plain empty image or a full image tinted with the color. The eye dropper
 * command only flips the fill tool's flag, and the binding on that flag updates EyeDropperActive
 * here.
 */
namespace Snap.Core.ViewModels.SymbolEditor;

using Snap.Core.Locale;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;

public class FillToolViewModel: SnapViewModelBase
{   
    /// <summary>
    /// The mask color passed to TryColorize together with the chosen color when the full cursor
    /// images are tinted.
    /// </summary>
    private static readonly BritezaColor _maskColor = new BritezaColor(0xfffe79fe);
    private static readonly SimpleOneWayBindingDescription<FillToolViewModel, FillTool> _bindingDescription;
    private static readonly SimpleOneWayBindingDescription<FillToolViewModel, Editor> _editorBindingDescription;

    private readonly SimpleOneWayBindingContext<FillToolViewModel, FillTool> _bindingContext;
    private readonly Editor _editor;
    private readonly SimpleOneWayBindingContext<FillToolViewModel, Editor> _editorBindingContext;
    private readonly FillTool _fillTool;
    private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
    private BritezaColor _currentColor;
    private bool _eyeDropperActive;
    private IBritezaImage _eyeDropperCursorImage;
    private IBritezaImage _paintBucketCursorImage;
    private BritezaColor _pointerColor;

    public FillToolViewModel(Editor editor, Action showColorPanel)
    {
        _editor = editor;
        _fillTool = _editor.FillTool;
        // The panel action comes from the caller, and both commands can always execute.
        ColorCommand = new BritezaCommand(showColorPanel, () => true);
        EyeDropperCommand = new BritezaCommand(HandleEyeDropper, () => true);
        // Both cursors start as the empty images until a color arrives.
        _paintBucketCursorImage = PaintBucketEmptyImage;
        _eyeDropperCursorImage = EyeDropperEmptyImage;
        _bindingContext = new SimpleOneWayBindingContext<FillToolViewModel, FillTool>(this, _fillTool,
            _bindingDescription);
        _editorBindingContext = new SimpleOneWayBindingContext<FillToolViewModel, Editor>(this, _editor,
            _editorBindingDescription);
    }

    public bool EyeDropperActive
    {
        get => _eyeDropperActive;
        set
        {
            if (_eyeDropperActive == value)
                return;

            _eyeDropperActive = value;
            RaisePropertyChanged();
            // Switching modes puts the cursor for the newly active mode back on the fill tool,
            // using whichever image was last built for that mode.
            _editor.FillTool.SetCursor(_eyeDropperActive ? EyeDropperImage : PaintBucketImage);
        }
    }

    /// <summary>
    /// Each read calls the resource service again.
    /// </summary>
    private IBritezaImage EyeDropperEmptyImage => _resourceService.GetImage("eye_dropper_empty.emf");
    private IBritezaImage EyeDropperFullImage => _resourceService.GetImage("eye_dropper_cursor.emf");

    private IBritezaImage PaintBucketEmptyImage => _resourceService.GetImage("paint_bucket_empty.emf");
    private IBritezaImage PaintBucketFullImage => _resourceService.GetImage("paint_bucket_cursor.emf");

    public BritezaCommand ColorCommand
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }

    public BritezaCommand EyeDropperCommand
    {
        get;
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged();
        }
    }
    
    public IBritezaImage EyeDropperImage
    {
        get => _eyeDropperCursorImage;
        set
        {
            if (_eyeDropperCursorImage == value) 
                return;
            
            _eyeDropperCursorImage = value;
            RaisePropertyChanged();
        }
    }
    
    public IBritezaImage PaintBucketImage
    {
        get => _paintBucketCursorImage;
        set
        {
            if (_paintBucketCursorImage == value) 
                return;
            
            _paintBucketCursorImage = value;
            RaisePropertyChanged();
        }
    }

    public BritezaColor CurrentColor
    {
        get => _currentColor;
        set
        {
            if (Equals(_currentColor, value)) return;
            // While the eye dropper is active, incoming fill colors are dropped without being
            // stored.
            if (EyeDropperActive)
                return;
            
            _currentColor = value;
            RaisePropertyChanged();
            // A new fill color rebuilds the paint bucket cursor, resets the eye dropper preview to
            // empty and shows the paint bucket cursor.
            PaintBucketImage = GetPaintBucketImageWithColor(_currentColor);
            EyeDropperImage = EyeDropperEmptyImage;
            _editor.FillTool.SetCursor(PaintBucketImage);
        }
    }

    public BritezaColor  ColorUnderMouse
    {
        get => _pointerColor;
        set
        {
            if (Equals(_pointerColor, value))
                return;

            // Pointer colors are tracked only in eye dropper mode; outside it they are not stored.
            if (!EyeDropperActive || ReferenceEquals(_pointerColor, value))
                return;
            
            _pointerColor = value;
            RaisePropertyChanged();
            // The eye dropper cursor previews the sampled color and is shown right away.
            EyeDropperImage = GetEyeDropperImageWithColor(value);
            _editor.FillTool.SetCursor(EyeDropperImage);
        }
    }

    private IBritezaImage GetEyeDropperImageWithColor(BritezaColor value)
    {
        // A missing or fully transparent color (alpha 0) falls back to the empty image instead of
        // tinting.
        return value is null || value.A == 0
            ? EyeDropperEmptyImage
            : EyeDropperFullImage.TryColorize(_maskColor, value);
    }

    private IBritezaImage GetPaintBucketImageWithColor(BritezaColor value)
    {
        return value is null || value.A == 0
            ? PaintBucketEmptyImage
            : PaintBucketFullImage.TryColorize(_maskColor, value);
    }
    
    private void HandleEyeDropper()
    {
        // Only the fill tool's flag changes here; EyeDropperActive on this view model follows
        // through the binding declared in the static constructor.
        _fillTool.EyeDropperActive = !_fillTool.EyeDropperActive;
    }

    static FillToolViewModel()
    {
        // Runs before any instance is built, so both descriptions exist when the constructor
        // creates its binding contexts.
        var bindings = new SimpleOneWayBindingDescription<FillToolViewModel, FillTool>();
        bindings.Add(vm => vm.EyeDropperActive, v => v.EyeDropperActive);
        bindings.Add(vm => vm.ColorUnderMouse, v => v.ColorUnderMouse);
        _bindingDescription = bindings;

        var bindings2 = new SimpleOneWayBindingDescription<FillToolViewModel, Editor>();
        bindings2.Add(vm => vm.CurrentColor, v => v.CurrentColor);
        _editorBindingDescription = bindings2;
    }
} 
