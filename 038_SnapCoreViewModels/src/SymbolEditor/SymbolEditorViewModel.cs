/*
 * Hosts a symbol editor session in which one Editor, built from the symbol picker delegate's
 * image, is shared by the canvas, toolbar and shortcut bar view models. This class opens the image
 * chooser and the color popover that those children ask for. Closing callbacks copy results into
 * the editor, such as an added image or a new current color, and then drop the child view model.
 * Image reports the edited result, falling back to the delegate's image when nothing changed.
 */
using System;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.SymbolEditor;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.SymbolEditor
{
    /// <summary>
    /// A view model for <see cref="SeView"/>.This class houses view models usefull to <see cref="SeView"/>.
    /// </summary>
    public class SymbolEditorViewModel: SnapViewModelBase
    {
        private readonly IDialogPresenter _dialogPresenter;
        private readonly Snap.Core.SymbolEditor.Editor _editor;
        private readonly ISymbolPickerViewModelDelegate _symbolPickerDelegate;
        /// <summary>
        /// Created only when the image chooser closes asking for camera permission; cleared by its
        /// own close callback.
        /// </summary>
        private CameraPermissionDialogViewModel _cameraPermissionDialogViewModel;
        private SymbolEditorColorViewModel          _symbolEditorColorViewModel;
        private SymbolEditorToolbarViewModel        _toolbarViewModel;
        private SeCanvasViewModel                   _canvasViewModel;
        private SymbolEditorShortcutBarViewModel    _shortcutBarViewModel;
        private SymbolEditorImageChooserViewModel   _symbolEditorImageChooserViewModel;
        /// <summary>
        /// The Func itself is handed to PopoverDialogInfo when ShowColorPanel runs, so the value
        /// set at that moment is the one the popover gets.
        /// </summary>
        private Func<PopoverDialogSource>          _colorPanelDialogSource;

        /// <summary>
        /// Creates a new instance of the <see cref="SymbolEditorViewModel"/> using the symbolPickerDelegate.
        /// </summary>
        /// <param name="symbolPickerDelegate">The delegate for interacting with a symbol picker.</param>
        public SymbolEditorViewModel(ISymbolPickerViewModelDelegate symbolPickerDelegate)
        {
            _symbolPickerDelegate = symbolPickerDelegate;
            // The editor must exist before the child view models below, each of which receives
            // this same instance.
            _editor = new Snap.Core.SymbolEditor.Editor(_symbolPickerDelegate.Image);
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            CanvasViewModel = new SeCanvasViewModel(_editor);
            ToolbarViewModel = new SymbolEditorToolbarViewModel(_editor);
            // The shortcut bar calls back into ShowImageChooser and ShowColorPanel, so those
            // dialogs are opened here rather than by the bar.
            ShortcutBarViewModel = new SymbolEditorShortcutBarViewModel(_editor, ShowImageChooser, ShowColorPanel);

            _cameraPermissionDialogViewModel?.Localize();
        }

        /// <summary>
        /// Gets or sets a <see cref="SymbolEditorToolbarViewModel"/> instance.
        /// </summary>
        public SymbolEditorToolbarViewModel ToolbarViewModel
        {
            get => _toolbarViewModel;
            private set
            {
                if (Equals(_toolbarViewModel, value))
                {
                    return;
                }

                _toolbarViewModel = value;
                RaisePropertyChanged(() => ToolbarViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SeCanvasViewModel"/> instance.
        /// </summary>
        public SeCanvasViewModel CanvasViewModel
        {
            get => _canvasViewModel;
            private set
            {
                if (Equals(_canvasViewModel, value))
                {
                    return;
                }

                _canvasViewModel = value;
                RaisePropertyChanged(() => CanvasViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SymbolEditorShortcutBarViewModel"/> instance.
        /// </summary>
        public SymbolEditorShortcutBarViewModel ShortcutBarViewModel
        {
            get => _shortcutBarViewModel;
            private set
            {
                if (Equals(_shortcutBarViewModel, value))
                {
                    return;
                }

                _shortcutBarViewModel = value;
                RaisePropertyChanged(() => ShortcutBarViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="SymbolEditorImageChooserViewModel"/> instance.
        /// </summary>
        public SymbolEditorImageChooserViewModel SymbolEditorImageChooserViewModel
        {
            get => _symbolEditorImageChooserViewModel;
            private set
            {
                if (Equals(_symbolEditorImageChooserViewModel, value))
                {
                    return;
                }

                _symbolEditorImageChooserViewModel = value;
                RaisePropertyChanged(() => SymbolEditorImageChooserViewModel);
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="PopoverDialogSource"/> used to anchor the color popover.
        /// </summary>
        public Func<PopoverDialogSource> GetColorPanelDialogSource
        {
            get => _colorPanelDialogSource;
            set
            {
                if (Equals(_colorPanelDialogSource, value))
                {
                    return;
                }

                _colorPanelDialogSource = value;
                RaisePropertyChanged(() => GetColorPanelDialogSource);
            }
        }

        /// <summary>
        /// Gets an <see cref="IBritezaImage"/> that represents the image the <see cref="Editor"/> is working with.
        /// </summary>
        public IBritezaImage Image
        {
            get
            {
                // A fresh snapshot is taken on each read; if it equals the editor's original
                // image, the delegate's current Image is returned instead of the snapshot.
                IBritezaImage currentImage = _editor.Snapshot();
                return _editor.OriginalImage.Equals(currentImage)
                    ? _symbolPickerDelegate.Image
                    : currentImage;
            }
        }

        /// <summary>
        /// Shows the image chooser when the user requests it.
        /// </summary>
        public void ShowImageChooser()
        {
            // Only assigns the property, which raises a change notification; the dialog presenter
            // is not called here. The maximum size comes from the editor's TargetSize, and
            // OnImageChooserClosed is the result action.
            SymbolEditorImageChooserViewModel = new SymbolEditorImageChooserViewModel(OnImageChooserClosed,
                                                                                      _editor.TargetSize.ToBritezaSize(),
                                                                                      _symbolPickerDelegate);
        }

        private void ShowColorPanel()
        {
            // The field keeps the color view model so OnColorPanelClosed can read its color and
            // close the same dialog.
            _symbolEditorColorViewModel = new SymbolEditorColorViewModel(_editor, OnColorPanelClosed);
            _dialogPresenter.ShowDialog(new PopoverDialogInfo(_symbolEditorColorViewModel,
                                                              GetColorPanelDialogSource,
                                                              () => true,
                                                              false));
        }

        private void OnImageChooserClosed(ModalResult result)
        {
            // Returns without acting when no chooser is held, for example on a second call for the
            // same chooser, since the first call clears the property.
            if (SymbolEditorImageChooserViewModel == null)
            {
                return;
            }

            if (result == ModalResult.Ok)
            {
                // Ok adds the chosen image to the editor; any other result falls through to the
                // camera permission check.
                _editor.AddImage(SymbolEditorImageChooserViewModel.SelectedImage);
            }
            else if (SymbolEditorImageChooserViewModel != null &&
                     SymbolEditorImageChooserViewModel.ShowCameraPermissionDialog)
            {
                _cameraPermissionDialogViewModel =
                    new CameraPermissionDialogViewModel(modalResult =>
                    {
                        // Closes and forgets the dialog for any result; the modal result is not
                        // used.
                        _dialogPresenter.CloseDialog(_cameraPermissionDialogViewModel);
                        _cameraPermissionDialogViewModel = null;
                    });

                // The permission dialog is not shown now; the chooser is given an action that
                // shows it, stored before the property is cleared below.
                SymbolEditorImageChooserViewModel.ActionAfterClose = () =>
                {
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_cameraPermissionDialogViewModel));
                };
            }


            // Cleared on every path past the null check, raising a change notification for the
            // chooser property.
            SymbolEditorImageChooserViewModel = null;
        }

        private void OnColorPanelClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                // The color is read before the field is cleared below; any result other than Ok
                // leaves the editor's color unchanged.
                _editor.CurrentColor = _symbolEditorColorViewModel.CurrentColor;
            }

            _dialogPresenter.CloseDialog(_symbolEditorColorViewModel);
            _symbolEditorColorViewModel = null;
        }
    }
}
