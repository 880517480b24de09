using System;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models.Tools;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;
using Briteza.Device;

namespace Snap.Core.ViewModels.SymbolEditor
{
    /// <summary>
    /// A view model used to bind the shortcut bar to logic.
    /// </summary>
    public class SymbolEditorShortcutBarViewModel: SnapViewModelBase
    {
        private static readonly SimpleOneWayBindingDescription<SymbolEditorShortcutBarViewModel, Snap.Core.SymbolEditor.Editor>
            _bindingDescription;
        private readonly string _addImageButtonImageKey;

        private readonly SimpleOneWayBindingContext<SymbolEditorShortcutBarViewModel, Snap.Core.SymbolEditor.Editor>
            _bindingContext;

        private readonly Snap.Core.SymbolEditor.Editor _editor;
        private readonly string _redoButtonImageKey;
        private readonly string _resetViewButtonImageKey;
        private readonly IResourceService _resourceService;
        /// <summary>
        /// This callback is passed on to each new FillToolViewModel.
        /// </summary>
        private readonly Action _showColorPanelAction;
        private readonly string _undoButtonImageKey;
        private bool                       _canRedo;
        private bool                       _canUndo;
        private Snap.Core.SymbolEditor.Models.Tools.EditorTool _currentTool;
        private float                      _zoomScale;
        private BritezaCommand                 _addImageCommand;
        private BritezaCommand                 _undoCommand;
        private BritezaCommand                 _redoCommand;
        private BritezaCommand                 _resetViewCommand;
        private IBritezaImage                  _addImageButtonImage;
        private IBritezaImage                  _undoButtonImage;
        private IBritezaImage                  _redoButtonImage;
        private IBritezaImage                  _resetViewButtonImage;
        private string                     _addImageText;
        private SelectToolViewModel        _selectToolViewModel;
        private FillToolViewModel          _fillToolViewModel;
        private EraseToolViewModel         _eraseToolViewModel;

        /// <summary>
        /// Sets static bindings
        /// </summary>
        static SymbolEditorShortcutBarViewModel()
        {
            // Built once for the type and shared by every instance. Each pair maps an Editor
            // property (right) onto the view model property (left) that it feeds.
            var bd = new SimpleOneWayBindingDescription<SymbolEditorShortcutBarViewModel, Snap.Core.SymbolEditor.Editor>();
            bd.Add(v => v.CurrentTool, s => s.CurrentTool);
            bd.Add(v => v.CanUndo, s => s.CanUndo);
            bd.Add(v => v.CanRedo, s => s.CanRedo);
            bd.Add(v => v.ZoomScale, vm => vm.ZoomScale);

            _bindingDescription = bd;
        }

        /// <summary>
        /// Initializes the shortcut bar view model.
        /// </summary>
        /// <param name="editor">The symbol editor.</param>
        /// <param name="showImageChooser">Callback for showing image chooser.</param>
        /// <param name="showColorPanel">Callback for showing the color panel.</param>
        public SymbolEditorShortcutBarViewModel(Snap.Core.SymbolEditor.Editor editor,
                                                System.Action showImageChooser, Action showColorPanel)
        {
            // These are resource keys for IResourceService.GetImage. The images are fetched once
            // in this constructor and are not reloaded later.
            _addImageButtonImageKey = "add_image.emf";
            _redoButtonImageKey = "redo.emf";
            _resetViewButtonImageKey = "zoom_reset.emf";
            _undoButtonImageKey = "undo.emf";
            _editor = editor;
            // Adding an image is always allowed.
            AddImageCommand = new BritezaCommand(showImageChooser, () => true);
            // These predicates read CanUndo and CanRedo, which change only through their setters.
            // Those setters raise CanExecuteChanged so the buttons re-query.
            UndoCommand = new BritezaCommand(() => _editor.Undo(), () => CanUndo);
            RedoCommand = new BritezaCommand(() => _editor.Redo(), () => CanRedo);
            // Reset is enabled only when zoomed in more than 0.1 above 1. For example, 1.05 gives
            // 0.05 and stays disabled, while 1.25 gives 0.25 and enables it. Any zoom at or below
            // 1 gives zero or less and never enables it.
            ResetViewCommand = new BritezaCommand(_editor.ResetView, () => ZoomScale - 1f > 0.1);
            _showColorPanelAction = showColorPanel;

            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();

            // Load button images
            AddImageButtonImage = _resourceService.GetImage(_addImageButtonImageKey);
            UndoButtonImage = _resourceService.GetImage(_undoButtonImageKey);
            RedoButtonImage = _resourceService.GetImage(_redoButtonImageKey);
            ResetViewButtonImage = _resourceService.GetImage(_resetViewButtonImageKey);

            // This must come after the commands are assigned. The CanUndo, CanRedo and ZoomScale
            // setters it drives call RaiseCanExecuteChanged on those commands.
            _bindingContext
                = new SimpleOneWayBindingContext<SymbolEditorShortcutBarViewModel, Snap.Core.SymbolEditor.Editor>(this,
                    _editor, _bindingDescription);

            // Sets AddImageText. Call Localize again to refresh the text after a language change.
            Localize();
        }

        /// <summary>
        /// Gets or Sets a <see cref="BritezaCommand"/> used to show the Image Chooser in the <see cref="SymbolEditorView"/>.
        /// </summary>
        public BritezaCommand AddImageCommand
        {
            get => _addImageCommand;
            private set
            {
                if (Equals(_addImageCommand, value))
                {
                    return;
                }

                _addImageCommand = value;
                RaisePropertyChanged(() => AddImageCommand);
            }
        }

        /// <summary>
        /// Gets or Sets a <see cref="BritezaCommand"/> for undoing an action in the <see cref="SeView"/>.
        /// </summary>
        public BritezaCommand UndoCommand
        {
            get => _undoCommand;
            private set
            {
                if (Equals(_undoCommand, value))
                {
                    return;
                }

                _undoCommand = value;
                RaisePropertyChanged(() => UndoCommand);
            }
        }

        /// <summary>
        /// Gets or Sets a <see cref="BritezaCommand"/> for redoing an action in the <see cref="SeView"/>.
        /// </summary>
        public BritezaCommand RedoCommand
        {
            get => _redoCommand;
            private set
            {
                if (Equals(_redoCommand, value))
                {
                    return;
                }

                _redoCommand = value;
                RaisePropertyChanged(() => RedoCommand);
            }
        }

        /// <summary>
        /// Gets or Sets a <see cref="BritezaCommand"/> for resetting the zoom scale in the <see cref="SeView"/>.
        /// </summary>
        public BritezaCommand ResetViewCommand
        {
            get => _resetViewCommand;
            private set
            {
                if (Equals(_resetViewCommand, value))
                {
                    return;
                }

                _resetViewCommand = value;
                RaisePropertyChanged(() => ResetViewCommand);
            }
        }

        /// <summary>
        /// Gets or sets the image for the AddImage button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage AddImageButtonImage
        {
            get => _addImageButtonImage;
            private set
            {
                if (Equals(_addImageButtonImage, value))
                {
                    return;
                }

                _addImageButtonImage = value;
                RaisePropertyChanged(() => AddImageButtonImage);
            }
        }

        /// <summary>
        /// Gets or sets the image for the Undo button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage UndoButtonImage
        {
            get => _undoButtonImage;
            private set
            {
                if (Equals(_undoButtonImage, value))
                {
                    return;
                }

                _undoButtonImage = value;
                RaisePropertyChanged(() => UndoButtonImage);
            }
        }

        /// <summary>
        /// Gets or sets the image for the Redo button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage RedoButtonImage
        {
            get => _redoButtonImage;
            private set
            {
                if (Equals(_redoButtonImage, value))
                {
                    return;
                }

                _redoButtonImage = value;
                RaisePropertyChanged(() => RedoButtonImage);
            }
        }

        /// <summary>
        /// Gets or sets the image for the ResetView button in the <see cref="SeView"/>.
        /// </summary>
        public IBritezaImage ResetViewButtonImage
        {
            get => _resetViewButtonImage;
            private set
            {
                if (Equals(_resetViewButtonImage, value))
                {
                    return;
                }

                _resetViewButtonImage = value;
                RaisePropertyChanged(() => ResetViewButtonImage);
            }
        }

        /// <summary>
        /// Gets or sets the text for the AddImage button in the <see cref="SeView"/>.
        /// </summary>
        public string AddImageText
        {
            get => _addImageText;
            private set
            {
                if (string.Equals(_addImageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _addImageText = value;
                RaisePropertyChanged(() => AddImageText);
            }
        }

        /// <summary>
        /// Gets the <see cref="SelectToolViewModel"/> for the shortcut bar.
        /// </summary>
        public SelectToolViewModel SelectToolViewModel
        {
            get => _selectToolViewModel;
            private set
            {
                if (Equals(_selectToolViewModel, value))
                {
                    return;
                }

                _selectToolViewModel = value;
                RaisePropertyChanged(() => SelectToolViewModel);
            }
        }

        /// <summary>
        /// Gets the <see cref="FillToolViewModel"/> for the shortcut bar.
        /// </summary>
        public FillToolViewModel FillToolViewModel
        {
            get => _fillToolViewModel;
            private set
            {
                if (Equals(_fillToolViewModel, value))
                {
                    return;
                }

                _fillToolViewModel = value;
                RaisePropertyChanged(() => FillToolViewModel);
            }
        }

        /// <summary>
        /// Gets the <see cref="EraseToolViewModel"/> for the shortcut bar.
        /// </summary>
        public EraseToolViewModel EraseToolViewModel
        {
            get => _eraseToolViewModel;
            private set
            {
                if (Equals(_eraseToolViewModel, value))
                {
                    return;
                }

                _eraseToolViewModel = value;
                RaisePropertyChanged(() => EraseToolViewModel);
            }
        }

        /// <summary>
        /// Gets or sets the current <see cref="Models.Tools.EditorTool"/> being worked with.
        /// </summary>
        public Snap.Core.SymbolEditor.Models.Tools.EditorTool CurrentTool
        {
            get => _currentTool;
            set
            {
                // This is an identity comparison, so a different tool object of the same type
                // still rebuilds the tool view model.
                if (ReferenceEquals(_currentTool, value))
                {
                    return;
                }

                // All three are cleared first so that at most one tool view model is non-null.
                // Each clear raises its own change notification.
                EraseToolViewModel = null;
                FillToolViewModel = null;
                SelectToolViewModel = null;

                _currentTool = value;
                RaisePropertyChanged(() => CurrentTool);

                // value is dereferenced here, so assigning null throws after _currentTool and its
                // notification have already been set.
                switch (value.ToolType)
                {
                    case EditorToolType.Select:
                        SelectToolViewModel = new SelectToolViewModel(_editor);
                        break;
                    case EditorToolType.Fill:
                        // Only the fill tool gets the color panel callback.
                        FillToolViewModel
                            = new FillToolViewModel(_editor, _showColorPanelAction);
                        break;
                    case EditorToolType.Erase:
                        EraseToolViewModel = new EraseToolViewModel(_editor);
                        break;
                    // Any other tool type leaves all three tool view models null.
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current zoom scale of the editor.
        /// </summary>
        public float ZoomScale
        {
            get => _zoomScale;
            set
            {
                // This is an exact float comparison, so any change, however small, is stored and
                // notified.
                if (_zoomScale == value)
                {
                    return;
                }

                _zoomScale = value;
                RaisePropertyChanged(() => ZoomScale);
                // The reset button's enabled state depends on ZoomScale, so it must be re-queried
                // on every change.
                ResetViewCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The editor can undo an action.
        /// </summary>
        public bool CanUndo
        {
            get => _canUndo;
            set
            {
                // The notification and CanExecuteChanged fire only on a real change.
                if (_canUndo != value)
                {
                    _canUndo = value;
                    RaisePropertyChanged(() => CanUndo);
                    UndoCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The editor can redo an action.
        /// </summary>
        public bool CanRedo
        {
            get => _canRedo;
            set
            {
                if (_canRedo != value)
                {
                    _canRedo = value;
                    RaisePropertyChanged(() => CanRedo);
                    RedoCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Localizes text fields.
        /// </summary>
        public void Localize()
        {
            AddImageText = Strings.AddImageTitle;
        }
    }
}
