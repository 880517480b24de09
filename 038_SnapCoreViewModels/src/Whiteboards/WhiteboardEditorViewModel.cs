/*
 * Runs the whiteboard editor screen. The constructor resolves the dialog, font and resource
 * services from the IoC container and builds a WhiteboardEditor for the page set. It then creates
 * the bar and toolbar view models around that same editor. A one-way binding copies the editor's
 * current canvas into CurrentWhiteboardCanvas, whose setter builds a new WhiteboardCanvasViewModel
 * for each new canvas. Delete and clear requests reach the editor only after a confirmation
 * dialog. The "more" menu opens as a positioned dialog placed by GetMenuPosition. The culture is
 * captured once and reused for the font, labels and dialogs.
 */
using System;
using System.Globalization;
using MvvmCross.Commands;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.WhiteBoard;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Whiteboards;

public class WhiteboardEditorViewModel : SnapViewModelBase, ILocalizable
{
    /// <summary>
    /// Only the current canvas is copied from the editor; because its setter swaps the canvas view
    /// model, this binding is what drives that swap.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<WhiteboardEditorViewModel, IWhiteboardEditor> _bindingDescription =
        new()
        {
            { vm => vm.CurrentWhiteboardCanvas,  m => m.CurrentWhiteboardCanvas},
        };

    private          SimpleOneWayBindingContext<WhiteboardEditorViewModel, IWhiteboardEditor> _bindingContext;
    private readonly string                                            _buttonFontFamily;
    /// <summary>
    /// Held in a field so the dialog's own result callback can pass this same instance to
    /// CloseDialog.
    /// </summary>
    private          AlertDialogViewModel                              _clearWhiteboardAlertDialogViewModel;
    private          WhiteboardCanvas                                  _currentWhiteboardCanvas;
    private          AlertDialogViewModel                              _deleteWhiteboardAlertDialogViewModel;
    private readonly IDialogPresenter                                  _dialogPresenter;
    private readonly CultureInfo                                       _localizationCulture;
    private          IWhiteboardEditor                                 _editor;
    private readonly PageSet _pageSet;
    /// <summary>
    /// Non-null while the menu dialog is open; ShowMenu uses it to refuse a second menu.
    /// </summary>
    private          WhiteboardMenuViewModel _whiteboardMenuViewModel;
    private Func<BritezaPoint> _getMenuPosition;
    private IMvxCommand _showMenuCommand;
    private IBritezaImage _showMenuImage;
    private string _showMenuLabel;
    private WhiteboardCanvasViewModel _whiteboardCanvasViewModel;

    /// <summary>
    /// pageSetViewModel may be null and is only handed to the toolbar; onExit is passed on to the
    /// editor.
    /// </summary>
    public WhiteboardEditorViewModel(PageSet pageSet, PageSetViewModel? pageSetViewModel, Action onExit = null)
    {
        _pageSet = pageSet;

        _dialogPresenter = Ioc.CoreIoc.Provider.Resolve<IDialogPresenter>();

        // Captured once, so a later change of Strings.Culture does not affect this instance's
        // font, labels or dialogs.
        _localizationCulture = Strings.Culture;

        var cultureFontProvider = CoreIoc.Provider.Resolve<ICultureFontProvider>();
        _buttonFontFamily = cultureFontProvider.GetDefaultFontFamilyForCulture(_localizationCulture);

        ShowMenuCommand = new MvxCommand(ShowMenu);
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        ShowMenuImage = resourceService.GetImage(@"more_2.emf");

        _editor = new WhiteboardEditor(_pageSet, _buttonFontFamily, onExit);
        // The editor must exist before the binding is built, since the binding reads from it.
        _bindingContext = new SimpleOneWayBindingContext<WhiteboardEditorViewModel, IWhiteboardEditor>(this, _editor, _bindingDescription);

        // The bar and the toolbar share the same editor instance as this view model.
        WhiteboardBarViewModel = new WhiteboardBarViewModel(_editor);
        WhiteboardToolbarViewModel = new WhiteboardToolbarViewModel(_editor, pageSetViewModel, _localizationCulture);

        // Sets ShowMenuLabel now, so the label exists before any view binds to it.
        Localize();
    }

    /// <summary>
    /// Supplied by the view and read when the menu opens. Delegate equality means that assigning a
    /// delegate with the same target and method raises no notification.
    /// </summary>
    public Func<BritezaPoint> GetMenuPosition
    {
        get => _getMenuPosition;
        set
        {
            if (Equals(_getMenuPosition, value))
            {
                return;
            }
            _getMenuPosition = value;
            RaisePropertyChanged(() => GetMenuPosition);
        }
    }

    public BritezaColor BackgroundColor => BritezaColors.Frost;

    public BritezaColor MenuButtonColor => new BritezaColor(255, 255, 255, 128);

    public IMvxCommand ShowMenuCommand
    {
        get => _showMenuCommand;
        private set
        {
            if (Equals(_showMenuCommand, value))
            {
                return;
            }
            _showMenuCommand = value;
            RaisePropertyChanged(() => ShowMenuCommand);
        }

    }

    public IBritezaImage ShowMenuImage
    {
        get => _showMenuImage;
        private set
        {
            if (Equals(_showMenuImage, value))
            {
                return;
            }
            _showMenuImage = value;
            RaisePropertyChanged(() => ShowMenuImage);
        }

    }

    public string ShowMenuLabel
    {
        get => _showMenuLabel;
        private set
        {
            if (string.Equals(_showMenuLabel, value, StringComparison.Ordinal))
                return;

            _showMenuLabel = value;
            RaisePropertyChanged(() => ShowMenuLabel);
        }
    }

    public WhiteboardBarViewModel WhiteboardBarViewModel { get; }

    public WhiteboardToolbarViewModel WhiteboardToolbarViewModel { get; }

    /// <summary>
    /// Set only from the CurrentWhiteboardCanvas setter.
    /// </summary>
    public WhiteboardCanvasViewModel CurrentWhiteboardCanvasViewModel
    {
        get => _whiteboardCanvasViewModel;
        private set
        {
            if (Equals(_whiteboardCanvasViewModel, value))
            {
                return;
            }
            _whiteboardCanvasViewModel = value;
            RaisePropertyChanged(() => CurrentWhiteboardCanvasViewModel);
        }
    }

    public Whiteboard CurrentWhiteboard => _editor.CurrentWhiteboard;

    public WhiteboardCanvas CurrentWhiteboardCanvas
    {
        get => _currentWhiteboardCanvas;
        set
        {
            if (Equals(_currentWhiteboardCanvas, value))
            {
                return;
            }

            // A null canvas clears the canvas view model. Otherwise the new view model reads the
            // editor's CurrentWhiteboardCanvas, not value, so the two match when this setter is
            // driven by the editor binding. The canvas view model is notified before
            // CurrentWhiteboardCanvas itself.
            CurrentWhiteboardCanvasViewModel = value == null ? null : new WhiteboardCanvasViewModel(_editor, _buttonFontFamily);

            _currentWhiteboardCanvas = value;
            RaisePropertyChanged(() => CurrentWhiteboardCanvas);
        }
    }

    public void Localize()
    {
        ShowMenuLabel = Localizer.Instance.Localize("More", _localizationCulture);
    }

    public void SelectWhiteboard(Guid whiteboardUniqueId)
    {
        WhiteboardBarViewModel.SelectWhiteboard(whiteboardUniqueId);
    }

    /// <summary>
    /// Returns whatever the editor produces; the menu treats null as nothing to share.
    /// </summary>
    public IBritezaImage GetSnapshot(SnapshotImageFormat format)
    {
        return _editor.Snapshot(format);
    }

    /// <summary>
    /// A null whiteboard returns at once and shows no dialog.
    /// </summary>
    public void DeleteWhiteboard(Whiteboard whiteboard)
    {
        if (whiteboard == null)
        {
            return;
        }

        _deleteWhiteboardAlertDialogViewModel = new AlertDialogViewModel(
            "WhiteboardDeleteTitle",
            "WhiteboardDeletePrompt",
            "GenericDelete",
            "GenericCancel",
            result =>
            {
                if (result == ModalResult.Ok)
                {
                    _editor.DeleteWhiteboard(whiteboard);
                }
                // Runs for every result, so Cancel also dismisses the dialog; only Ok deletes.
                _dialogPresenter.CloseDialog(_deleteWhiteboardAlertDialogViewModel);
            });

        _dialogPresenter.ShowDialog(new StandardDialogInfo(_deleteWhiteboardAlertDialogViewModel));
    }

    /// <summary>
    /// Asks for confirmation before clearing; unlike the delete dialog, this one is given the
    /// captured culture.
    /// </summary>
    public void ClearDoodles()
    {
        _clearWhiteboardAlertDialogViewModel = new AlertDialogViewModel(
            "WhiteboardClearTitle",
            "WhiteboardClearPrompt",
            "ClearTitle",
            "GenericCancel",
            result =>
            {
                if (result == ModalResult.Ok)
                {
                    _editor.ClearDoodles();
                }
                _dialogPresenter.CloseDialog(_clearWhiteboardAlertDialogViewModel);
            },
            _localizationCulture);

        _dialogPresenter.ShowDialog(new StandardDialogInfo(_clearWhiteboardAlertDialogViewModel));
    }

    private void ShowMenu()
    {
        // A repeated tap while the menu is open does nothing.
        if (_whiteboardMenuViewModel != null)
        {
            return;
        }

        // Whatever the result, the dialog closes and the field resets, which lets ShowMenu open
        // the menu again.
        _whiteboardMenuViewModel = new WhiteboardMenuViewModel(this, result =>
        {
            _dialogPresenter.CloseDialog(_whiteboardMenuViewModel);
            _whiteboardMenuViewModel = null;
        }, _localizationCulture);

        // The current GetMenuPosition delegate is passed here, so assigning a new one later does
        // not affect a menu that is already open.
        _dialogPresenter.ShowDialog(new PositionedDialogInfo(_whiteboardMenuViewModel, GetMenuPosition, () => true));
    }

}
