/*
 * Lets the user pick one of five fixed pen widths for the whiteboard editor. DoodleWidth reads
 * from and writes to the editor, so the editor holds the value. A one-way binding brings the
 * editor's width changes back into this view model. Each width command marks the picker busy,
 * applies its width and closes with Ok.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MvvmCross.Commands;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.WhiteBoard;
using Briteza.DataStructures;
using Snap.Core.ViewModels.ModalWindows;

namespace Snap.Core.ViewModels.Whiteboards;

public class WhiteboardThicknessPickerViewModel : ThicknessPickerViewModel
{
    /// <summary>
    /// Copies the editor's DoodleWidth into this view model's DoodleWidth, so changes made
    /// elsewhere reach the picker.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<WhiteboardThicknessPickerViewModel, IWhiteboardEditor> BindingDescription =
        new ()
        {
            {vm => vm.DoodleWidth, e=> e.DoodleWidth}
        };
    public readonly BritezaColor WhiteColor = PenColors.White.ToBritezaColor();

    private readonly CommandDictionary _commands;
    private readonly IWhiteboardEditor _editor;
    private SimpleOneWayBindingContext<WhiteboardThicknessPickerViewModel, IWhiteboardEditor> _bindingContext;

    public WhiteboardThicknessPickerViewModel(IWhiteboardEditor editor, Action<ModalResult> resultAction, BritezaSize maxSize)
        : base(resultAction, maxSize)
    {
        _editor = editor;
        _commands = new CommandDictionary();
        _bindingContext = new SimpleOneWayBindingContext<WhiteboardThicknessPickerViewModel, IWhiteboardEditor>(this, _editor, BindingDescription);
        Localize();
    }

    /// <summary>
    /// No equality check: setting the current width still calls SetDoodleWidth and raises a change.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public float DoodleWidth
    {
        get => _editor.DoodleWidth;
        set
        {
            _editor.SetDoodleWidth(value);
            RaisePropertyChanged(() => DoodleWidth);
        }
    }

    public IMvxCommand ThinnestCommand => _commands.Get(() =>
        {
            // IsBusy is set before the width is applied and the picker closes; the other four
            // commands follow the same order with their own width.
            IsBusy = true;
            DoodleWidth = PenWidths.PenWidthThinnest;
            Close(ModalResult.Ok);
        }
    );

    public IMvxCommand ThinCommand => _commands.Get(() =>
        {
            IsBusy = true;
            DoodleWidth = PenWidths.PenWidthThin;
            Close(ModalResult.Ok);
        }
    );

    public IMvxCommand MediumCommand => _commands.Get(() =>
        {
            IsBusy = true;
            DoodleWidth = PenWidths.PenWidthMedium;
            Close(ModalResult.Ok);
        }
    );

    public IMvxCommand ThickCommand => _commands.Get(() =>
        {
            IsBusy = true;
            DoodleWidth = PenWidths.PenWidthThick;
            Close(ModalResult.Ok);
        }
    );

    public IMvxCommand ThickestCommand => _commands.Get(() =>
        {
            IsBusy = true;
            DoodleWidth = PenWidths.PenWidthThickest;
            Close(ModalResult.Ok);
        }
    );

    /// <summary>
    /// Only the binding is released; the editor was passed in and stays alive.
    /// </summary>
    public void Dispose()
    {
        _bindingContext?.Dispose();
        _bindingContext = null;
    }
}
