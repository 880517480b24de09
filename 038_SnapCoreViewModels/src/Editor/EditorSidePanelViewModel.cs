/*
 * Drives the editor's side toolbar: it exposes the commands, button images and visibility or
 * enabled flags for undo and redo, copy and paste, select-all, multi and marquee selection, button
 * visibility and its scope, sorting, deletion, scan group editing and printing. Its state comes
 * mostly from other models through one-way binding contexts, which push source values into this
 * class's setters. Those setters then raise change notifications for every derived flag and
 * refresh the can-execute state of the affected commands. Editing actions are built as edit
 * operations and passed to EditingContext.AddOperation, the same context that Undo and Redo act
 * on. The constructor registers bindings, subscriptions and a ButtonSelections updater, and
 * Dispose releases them.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.WeakSubscription;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Core.ViewModels.Printing;
using Snap.Core.ViewModels.Utilities;
using EditorPanelMode = Snap.Core.Common.EditorPanelMode;

namespace Snap.Core.ViewModels.Editor;

/// <summary>
/// ILocalizable is met only by forwarding Localize to the visibility scope chooser while that
/// dialog is open.
/// </summary>
public class EditorSidePanelViewModel : SnapViewModelBase, IDisposable, ILocalizable
{
    /// <summary>
    /// Each entry pairs a property of this view model (left) with a source property (right). A
    /// SimpleOneWayBindingContext built from the description keeps the left side following the
    /// right, which is how the private setters below get their values.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, IPageSetEditor> EditorBindingDescription = new()
    {
        { vm => vm.IsMultiSelecting, m => m.MultipleSelectionEnabled },
        { vm => vm.IsMarqueeSelecting, m => m.MarqueeSelectEnabled }
    };

    /// <summary>
    /// CanUndo and CanRedo have no other writer except the reset in the EditingContext setter, so
    /// this binding is what enables and disables the undo and redo commands.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, IEditingContext> EditingContextBindingDescription = new()
    {
        { vm => vm.UndoRedoEnabled, m => m.UndoRedoEnabled },
        { vm => vm.CanUndo, m => m.CanUndo },
        { vm => vm.CanRedo, m => m.CanRedo }
    };

    /// <summary>
    /// The clipboard count feeds NumClipboardItems, whose setter refreshes CanPaste, the badge and
    /// PasteCommand.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, ButtonClipboard> ButtonClipboardBindingDescription = new()
    {
        { vm => vm.NumClipboardItems, m => m.NumItems }
    };

    /// <summary>
    /// Whether a labels view model exists decides which chevron image the toggle-labels button
    /// shows.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, SnapViewModel> SnapViewModelBindingDescription = new()
    {
        { vm => vm.EditorSidePanelLabelsViewModel, m => m.EditorSidePanelLabelsViewModel }
    };

    /// <summary>
    /// While page layouts have pending updates, the setter for this flag disables undo, redo,
    /// paste, visibility, delete and sort.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, PageSetViewModel> PageSetViewModelBindingDescription = new()
    {
        { vm => vm.PageLayoutsArePendingUpdates, m => m.PageLayoutsArePendingUpdates }
    };

    /// <summary>
    /// Editor, EditorPanelMode and Selection all follow the panel view model, so the heavier
    /// setters for these properties run whenever the panel changes editor, mode or selection
    /// collection.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, EditorPanelViewModel> EditorPanelViewModelBindingDescription = new()
    {
        { vm => vm.Editor, m => m.Editor },
        { vm => vm.EditorPanelMode, m => m.EditorPanelMode },
        { vm => vm.Selection, m => m.Selection }
    };

    /// <summary>
    /// ButtonVisibility follows ButtonSelections.Visible, and its own setter writes back to
    /// Visible. The equality guards in both directions stop the round trip after one pass.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, ButtonSelections> ButtonSelectionsBindingDescription = new()
    {
        { vm => vm.ButtonVisibility, m => m.Visible }
    };

    /// <summary>
    /// Printing is enabled only while the licensing helper reports licensed pages in the current
    /// page set.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<EditorSidePanelViewModel, PageSetLicensingHelper> PageSetLicensingHelperBindingDescription = new()
    {
        { vm => vm.CanPrint, m => m.HasLicensedPages }
    };

    /// <summary>
    /// Used only to log the outcome of the fire-and-forget page selection started by PrintCommand.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<EditorSidePanelViewModel>>();

    private readonly ButtonClipboard _buttonClipboard;
    private readonly IDialogPresenter _dialogPresenter;
    private readonly EditorPanelViewModel _editorPanelViewModel;
    private readonly IGlobalSettings _globalSettings;

    /// <summary>
    /// Field initializers run before the constructor body, so this service is already resolved when
    /// the constructor loads the images.
    /// </summary>
    private readonly IResourceService ResourceService = CoreIoc.Provider.Resolve<IResourceService>();

    /// <summary>
    /// Fixed images loaded once in the constructor; the public image properties switch between
    /// these pairs as the state changes.
    /// </summary>
    private readonly IBritezaImage _hideVisibilityGlobalButtonImage;
    private readonly IBritezaImage _hideVisibilityLocalButtonImage;
    private readonly IBritezaImage _marqueeSelectButtonImage;
    private readonly IBritezaImage _marqueeSelectEnabledButtonImage;
    private readonly IBritezaImage _multiSelectButtonImage;
    private readonly IBritezaImage _multiSelectEnabledButtonImage;
    private readonly IBritezaImage _selectAllButtonImage;
    private readonly IBritezaImage _selectAllSelectedButtonImage;
    private readonly IBritezaImage _showVisibilityGlobalButtonImage;
    private readonly IBritezaImage _showVisibilityLocalButtonImage;
    private readonly SnapViewModel _snapViewModel;
    private readonly IBritezaImage _toggleLabelsButtonImage;
    private readonly IBritezaImage _toggleLabelsOpenButtonImage;

    /// <summary>
    /// Binding contexts and subscriptions are kept so they can be disposed. The editor, editing
    /// context and licensing contexts are replaced on each Editor change, the ButtonSelections
    /// context is rebuilt on each mode change, and the rest live until Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, ButtonClipboard> _buttonClipboardBindingContext;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, ButtonSelections> _buttonSelectionsBindingContext;
    private bool _buttonVisibility;
    private bool _canPrint;
    private bool _canRedo;
    private bool _canUndo;

    /// <summary>
    /// Kept so the confirmation callback can close the same dialog instance that was shown.
    /// </summary>
    private AlertDialogViewModel _confirmDeletePageAlertDialogViewModel;
    private IEditingContext _editingContext;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, IEditingContext> _editingContextBindingContext;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, IPageSetEditor> _editorBindingContext;
    private IPageSetEditor _editor;
    private EditorPanelMode _editorPanelMode;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, EditorPanelViewModel> _editorPanelViewModelBindingContext;
    private EditorSidePanelLabelsViewModel _editorSidePanelLabelsViewModel;

    private IDisposable _globalVisbilityChangeEnabledSubscription;
    private AlertDialogViewModel _groupScanNavButtonsAlertDialogViewModel;
    /// <summary>
    /// True only when at least one page or toolbar element is selected and no message bar element
    /// is; OnSelectionChanged recomputes it.
    /// </summary>
    private bool _hasNonMessageBarSelection;
    private IDisposable _homePageSubscription;
    private IDisposable _keyboardPageSubscription;
    private bool _isMarqueeSelecting;
    private bool _isMultiSelecting;

    private int _numClipboardItems;
    /// <summary>
    /// The page captured when the delete confirmation opens, so the confirmed delete targets that
    /// page even if navigation moves on before the dialog closes.
    /// </summary>
    private Snap.Core.EntityModel.Page _pagePendingDeleteConfirmation;
    private PageSetLicensingHelper _pageSetLicensingHelper;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, PageSetLicensingHelper> _pageSetLicensingHelperBindingContext;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, PageSetViewModel> _pageSetViewModelBindingContext;
    /// <summary>
    /// Held so the wizard's completion callback can close its own dialog.
    /// </summary>
    private PagePrintingWizardViewModel _printWizardViewModel;

    /// <summary>
    /// OnSelectionChanged partitions the selection into these three lists by the page each
    /// placement belongs to; copy, delete and sort read them.
    /// </summary>
    private IReadOnlyList<ElementPlacement> _selectedMessageBarElements;
    private IReadOnlyList<ElementPlacement> _selectedPageElements;
    private IReadOnlyList<ElementPlacement> _selectedToolBarElements;
    private ReadOnlyObservableCollection<ISelectable> _selection;
    private IDisposable _selectionChangedSubscription;
    private SimpleOneWayBindingContext<EditorSidePanelViewModel, SnapViewModel> _snapViewModelBindingContext;

    private VisibilityScopeChooserViewModel _visibilityScopeChooserViewModel;
    private bool _undoRedoEnabled;
    private bool _globalVisibilityChangeEnabled;
    private IBritezaImage _undoButtonImage;
    private IBritezaImage _redoButtonImage;
    private IBritezaImage _currentSelectAllButtonImage;
    private IBritezaImage _currentMultiSelectButtonImage;
    private IBritezaImage _currentMarqueeSelectButtonImage;
    private IBritezaImage _copyButtonImage;
    private IBritezaImage _pasteButtonImage;
    private IBritezaImage _deleteButtonImage;
    private IBritezaImage _currentToggleLabelsButtonImage;
    private IBritezaImage _scanGroupEditingImage;
    private IBritezaImage _printImage;
    private IBritezaImage _sortButtonImage;

    /// <summary>
    /// Commands are created before any binding context, because the setters those contexts drive
    /// call RaiseCanExecuteChanged on the commands.
    /// </summary>
    public EditorSidePanelViewModel(IGlobalSettings globalSettings, SnapViewModel snapViewModel, IDialogPresenter dialogPresenter, EditorPanelViewModel editorPanelViewModel, Action toggleAction)
    {
        _globalSettings = globalSettings;
        _snapViewModel = snapViewModel;
        _dialogPresenter = dialogPresenter;
        _editorPanelViewModel = editorPanelViewModel;
        _buttonClipboard = CoreIoc.Provider.Resolve<ButtonClipboard>();

        // In a right-to-left layout the undo and redo images are swapped, so each arrow points the
        // way that matches the reading direction.
        UndoButtonImage = ResourceService.GetImage(SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ? "redo.emf" : "undo.emf");
        RedoButtonImage = ResourceService.GetImage(SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ? "undo.emf" : "redo.emf");
        CopyButtonImage = ResourceService.GetImage("copy.emf");
        PasteButtonImage = ResourceService.GetImage("paste.emf");
        // The chained assignment stores the idle image in its fixed field and also makes it the
        // initial current image; the same pattern is used for multi-select, marquee and
        // toggle-labels.
        SelectAllButtonImage = _selectAllButtonImage = ResourceService.GetImage("select_all.emf");
        _selectAllSelectedButtonImage = ResourceService.GetImage("select_all_teal.emf");
        MultiSelectButtonImage = _multiSelectButtonImage = ResourceService.GetImage("SelectMultiple_Dark.emf");
        _multiSelectEnabledButtonImage = ResourceService.GetImage("SelectMultiple_Selected.emf");
        MarqueeSelectButtonImage = _marqueeSelectButtonImage = ResourceService.GetImage("marquee_select.emf");
        _marqueeSelectEnabledButtonImage = ResourceService.GetImage("marquee_select_teal.emf");
        _hideVisibilityGlobalButtonImage = ResourceService.GetImage("hide_global.emf");
        _hideVisibilityLocalButtonImage = ResourceService.GetImage("hide_local.emf");
        _showVisibilityGlobalButtonImage = ResourceService.GetImage("show_global.emf");
        _showVisibilityLocalButtonImage = ResourceService.GetImage("show_local.emf");
        DeleteButtonImage = ResourceService.GetImage("delete.emf");
        ToggleLabelsButtonImage = _toggleLabelsButtonImage = ResourceService.GetImage("double_chevron_left.emf");
        _toggleLabelsOpenButtonImage = ResourceService.GetImage("double_chevron_right.emf");
        ScanGroupEditingImage = ResourceService.GetImage("scanning_square.emf");
        PrintImage = ResourceService.GetImage("print.emf");
        SortButtonImage = ResourceService.GetImage("sorting_down.emf");

        // Editor must already be set when the command runs, since it is dereferenced without a
        // null check. Like most commands here, it turns marquee selection off after acting.
        UndoCommand = new MvxCommand(() =>
        {
            editorPanelViewModel.ButtonSelections.InUndoRedoOp = true;
            EditingContext?.Undo();
            Editor.MarqueeSelectEnabled = false;
            // defer resetting this value until the model updaters fire
            editorPanelViewModel.ButtonSelections.InUndoRedoOp = false;
        }, () => CanUndo && PageLayoutsArePendingUpdates == false);
        RedoCommand = new MvxCommand(() =>
        {
            editorPanelViewModel.ButtonSelections.InUndoRedoOp = true;
            EditingContext?.Redo();
            Editor.MarqueeSelectEnabled = false;
             // defer resetting this value until the model updaters fire
            editorPanelViewModel.ButtonSelections.InUndoRedoOp = false;
        }, () => CanRedo && PageLayoutsArePendingUpdates == false);
        // Page elements are copied first, then toolbar elements; message bar placements are never
        // included, and CanCopy already blocks any selection that contains one.
        CopyCommand = new MvxCommand(() =>
        {
            _buttonClipboard.Copy(_selectedPageElements.Concat(_selectedToolBarElements));
            Editor.MarqueeSelectEnabled = false;
        }, () => CanCopy);
        PasteCommand = new MvxCommand(DoPaste, () => CanPaste);
        // Has no can-execute predicate, so it stays enabled whenever it is visible.
        SelectAllCommand = new MvxCommand(() =>
        {
            Editor.SelectAll();
            Editor.MarqueeSelectEnabled = false;
        });
        MultiSelectCommand = new MvxCommand(() =>
        {
            Editor.MultipleSelectionEnabled = !Editor.MultipleSelectionEnabled;
            Editor.MarqueeSelectEnabled = false;
        });
        MarqueeSelectCommand = new MvxCommand(() =>
        {
            Editor.MarqueeSelectEnabled = !Editor.MarqueeSelectEnabled;
            Editor.MultipleSelectionEnabled = true;
        });
        // Flipping ButtonVisibility writes ButtonSelections.Visible, and the updater registered
        // below turns that change into visibility edit operations.
        VisibilityCommand = new MvxCommand(() =>
        {
            ButtonVisibility = !ButtonVisibility;
            Editor.MarqueeSelectEnabled = false;
        }, () => CanToggleVisibility);

        // Assigning the property raises a change notification that lets the view show the chooser.
        // The chooser starts from the current global-scope flag and reports back through
        // OnVisibilityScopeChooserModalEnded.
        ChangeVisibilityScopeCommand = new MvxCommand(() =>
                {
                    VisibilityScopeChooserViewModel = new VisibilityScopeChooserViewModel(OnVisibilityScopeChooserModalEnded, GlobalVisibilityChangeEnabled);
                    Editor.MarqueeSelectEnabled = false;
                },
                () => CanToggleScopeVisibility);
        
        SortCommand = new MvxCommand(SortSelectionAlpha, () => CanSortSelection);
        DeleteCommand = new MvxCommand(DeleteSelection, () => CanDelete);
        ToggleLabelsCommand = new MvxCommand(toggleAction);
        // When the page set can navigate by swipe and the user has not chosen button navigation, a
        // warning offering to enable navigation buttons is shown first. Otherwise the scan group
        // editor opens directly.
        EditScanGroupsCommand = new MvxCommand(() =>
        {
            if (Editor.PageSet.HasSwipeNavigationCapability && !Editor.PageSet.User.Settings.UseButtonNavigation)
            {
                _groupScanNavButtonsAlertDialogViewModel = new AlertDialogViewModel(
                    "GenericWarning",
                    "ScanGroupEditingNavTypeWarning",
                    "EnableNavButtons",
                    "GenericCancel",
                    OnGroupScanNavButtonsAlertDialogClosed);

                _dialogPresenter.ShowDialog(new StandardDialogInfo(_groupScanNavButtonsAlertDialogViewModel));

            }
            else
            {
                _snapViewModel.ScanGroupEditorViewModel = _snapViewModel.FactoryScanGroupEditorViewModel();
            }
        });

        // The wizard is shown first, then the current page is preselected asynchronously; any
        // failure of that task goes to the logger rather than to the caller.
        PrintCommand = new MvxCommand(() =>
        {
            _printWizardViewModel = new PagePrintingWizardViewModel(
                Editor,
                result =>
                {
                    _dialogPresenter.CloseDialog(_printWizardViewModel);
                    _printWizardViewModel = null;
                });

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_printWizardViewModel));

            _printWizardViewModel.SelectPagesAsync(new[] { Editor.PageSet.Navigator.CurrentPage.UniqueId }).FireAndForget(_logger);
        }, () => CanPrint);

        // These contexts live for the whole lifetime of the view model and are released only in
        // Dispose.
        _snapViewModelBindingContext = new SimpleOneWayBindingContext<EditorSidePanelViewModel, SnapViewModel>(this, snapViewModel, SnapViewModelBindingDescription);
        _pageSetViewModelBindingContext = new SimpleOneWayBindingContext<EditorSidePanelViewModel, PageSetViewModel>(this,
            _snapViewModel.PageSetViewModel,
            PageSetViewModelBindingDescription);
        _editorPanelViewModelBindingContext =
            new SimpleOneWayBindingContext<EditorSidePanelViewModel, EditorPanelViewModel>(this, editorPanelViewModel, EditorPanelViewModelBindingDescription);
        _buttonClipboardBindingContext = new SimpleOneWayBindingContext<EditorSidePanelViewModel, ButtonClipboard>(this, _buttonClipboard, ButtonClipboardBindingDescription);
        _buttonSelectionsBindingContext =
            new SimpleOneWayBindingContext<EditorSidePanelViewModel, ButtonSelections>(this, _editorPanelViewModel.ButtonSelections, ButtonSelectionsBindingDescription);

        // The subscription is made before the initial value is read, so a change that lands
        // between the two steps is still picked up.
        _globalVisbilityChangeEnabledSubscription = _globalSettings.SafeWeakSubscribe<bool>(nameof(IGlobalSettings.GlobalVisbilityChangeEnabled), OnGlobalVisibilityChangeEnabledChanged);
        GlobalVisibilityChangeEnabled = _globalSettings.GlobalVisbilityChangeEnabled;

        // Paired with UnRegisterModelUpdater in Dispose; it routes changes to
        // ButtonSelections.Visible into OnUpdateButtonSelectionsVisibility.
        _editorPanelViewModel.ButtonSelections.RegisterModelUpdater(nameof(ButtonSelections.Visible), OnUpdateButtonSelectionsVisibility);

        Localize();
    }

    /// <summary>
    /// Set only through the SnapViewModel binding.
    /// </summary>
    public EditorSidePanelLabelsViewModel EditorSidePanelLabelsViewModel
    {
        get
        {
            return _editorSidePanelLabelsViewModel;
        }
        private set
        {
            if (Equals(_editorSidePanelLabelsViewModel, value))
                return;

            _editorSidePanelLabelsViewModel = value;

            RaisePropertyChanged(() => EditorSidePanelLabelsViewModel);

            // A null value selects the left chevron image and any instance selects the right
            // chevron.
            ToggleLabelsButtonImage = value == null ? _toggleLabelsButtonImage : _toggleLabelsOpenButtonImage;
        }
    }

    public VisibilityScopeChooserViewModel VisibilityScopeChooserViewModel
    {
        get => _visibilityScopeChooserViewModel;
        private set
        {
            if (Equals(_visibilityScopeChooserViewModel, value))
                return;

            _visibilityScopeChooserViewModel = value;

            RaisePropertyChanged(() => VisibilityScopeChooserViewModel);
        }
    }

    /// <summary>
    /// Everything tied to the previous editor is released before the field changes, so the old
    /// editor's bindings and navigator events can no longer reach this object. Setting
    /// EditingContext to null also resets CanUndo and CanRedo.
    /// </summary>
    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
                return;

            _editorBindingContext?.Dispose();
            _editorBindingContext = null;
            EditingContext = null;

            _pageSetLicensingHelperBindingContext?.Dispose();
            _pageSetLicensingHelperBindingContext = null;
            _pageSetLicensingHelper?.Dispose();
            _pageSetLicensingHelper = null;

            _homePageSubscription?.Dispose();
            _homePageSubscription = null;

            _keyboardPageSubscription?.Dispose();
            _keyboardPageSubscription = null;

            _editor = value;

            RaisePropertyChanged(() => CanDelete);
            RaisePropertyChanged(() => CanSortSelection);
            RaisePropertyChanged(() => Editor);

            // A null editor leaves every per-editor binding, helper and subscription empty until
            // another editor is assigned.
            if (_editor != null)
            {
                _editorBindingContext = new SimpleOneWayBindingContext<EditorSidePanelViewModel, IPageSetEditor>(this,_editor,EditorBindingDescription);

                EditingContext = _editor.EditingContext;

                // The licensing helper is built per page set; through its binding it sets CanPrint
                // from HasLicensedPages.
                _pageSetLicensingHelper = new PageSetLicensingHelper(
                    _editor.PageSet,
                    LockablePageInfo.ConvertToLockablePageInfo);

                _pageSetLicensingHelperBindingContext = new SimpleOneWayBindingContext<EditorSidePanelViewModel, PageSetLicensingHelper>(
                    this,
                    _pageSetLicensingHelper,
                    PageSetLicensingHelperBindingDescription);

                // Both navigator flags share one handler, because Screen-mode deletion depends on
                // whether the current page is the home page or the keyboard page.
                _homePageSubscription = _editor.PageSet.Navigator.SafeWeakSubscribe<bool>(nameof(PageSetNavigator.IsOnPageSetHome), OnIsOnHomeOrKeyboardPageChanged);
                _keyboardPageSubscription = _editor.PageSet.Navigator.SafeWeakSubscribe<bool>(nameof(PageSetNavigator.IsOnPageSetKeyboard), OnIsOnHomeOrKeyboardPageChanged);
            }

            // Raised after the new editor is stored, since the scope check reads its page set.
            RaisePropertyChanged(() => CanToggleScopeVisibility);
        }
    }

    /// <summary>
    /// Private setter, assigned only from the Editor setter.
    /// </summary>
    public IEditingContext EditingContext
    {
        get => _editingContext;
        private set
        {
            if (Equals(_editingContext, value))
                return;

            _editingContextBindingContext?.Dispose();
            _editingContextBindingContext = null;
            
            _editingContext = value;

            RaisePropertyChanged(() => EditingContext);

            // With no context left, nothing would drive CanUndo and CanRedo, so they are forced to
            // false, which disables both commands.
            if (_editingContext != null)
            {
                _editingContextBindingContext = new SimpleOneWayBindingContext<EditorSidePanelViewModel,IEditingContext>(this, value, EditingContextBindingDescription);
            }
            else
            {
                CanUndo = false;
                CanRedo = false;
            }
        }
    }

    /// <summary>
    /// The ButtonSelections binding is torn down on every change and rebuilt only for modes other
    /// than None. In None mode, ButtonVisibility stops following ButtonSelections.Visible.
    /// </summary>
    public EditorPanelMode EditorPanelMode
    {
        get => _editorPanelMode;
        private set
        {
            if (_editorPanelMode == value)
                return;

            _buttonSelectionsBindingContext?.Dispose();
            _buttonSelectionsBindingContext = null;

            _editorPanelMode = value;

            RaisePropertyChanged(() => UndoIsVisible);
            RaisePropertyChanged(() => ToggleLabelsButtonIsVisible);
            RaisePropertyChanged(() => RedoIsVisible);
            RaisePropertyChanged(() => CopyIsVisible);
            RaisePropertyChanged(() => PasteIsVisible);
            RaisePropertyChanged(() => ClipboardCountBadgeIsVisible);
            RaisePropertyChanged(() => SelectAllIsVisible);
            RaisePropertyChanged(() => MultiSelectIsVisible);
            RaisePropertyChanged(() => MultiSelectCountBadgeIsVisible);
            RaisePropertyChanged(() => MarqueeSelectIsVisible);
            RaisePropertyChanged(() => VisibilityIsVisible);
            RaisePropertyChanged(() => SortIsVisible);
            RaisePropertyChanged(() => DeleteIsVisible);
            RaisePropertyChanged(() => EditScanGroupsVisible);
            RaisePropertyChanged(() => PrintVisible);
            RaisePropertyChanged(() => CanDelete);
            RaisePropertyChanged(() => CanSortSelection);
            RaisePropertyChanged(() => EditorPanelMode);

            if (_editorPanelMode != EditorPanelMode.None)
            {
                if (_editorPanelViewModel?.ButtonSelections != null)
                {
                    _buttonSelectionsBindingContext =
                        new SimpleOneWayBindingContext<EditorSidePanelViewModel, ButtonSelections>(this,
                            _editorPanelViewModel.ButtonSelections,
                            ButtonSelectionsBindingDescription);
                }
            }

            // CanDelete depends on the mode, so the delete command is refreshed here in addition
            // to the property notification above.
            DeleteCommand.RaiseCanExecuteChanged();
        }
    }

    public bool CanUndo
    {
        get => _canUndo;
        private set
        {
            if (_canUndo == value)
                return;

            _canUndo = value;

            RaisePropertyChanged(() => CanUndo);
            UndoCommand.RaiseCanExecuteChanged();
        }
    }

    public bool CanRedo
    {
        get => _canRedo;
        private set
        {
            if (_canRedo == value)
                return;

            _canRedo = value;

            RaisePropertyChanged(() => CanRedo);
            RedoCommand.RaiseCanExecuteChanged();
        }
    }

    public bool UndoRedoEnabled
    {
        get => _undoRedoEnabled;
        private set
        {
            if (_undoRedoEnabled == value)
                return;

            _undoRedoEnabled = value;

            RaisePropertyChanged(() => UndoIsVisible);
            RaisePropertyChanged(() => ToggleLabelsButtonIsVisible);
            RaisePropertyChanged(() => RedoIsVisible);
            RaisePropertyChanged(() => UndoRedoEnabled);
        }
    }

    /// <summary>
    /// ClipboardCountBadgeIsVisible and CanPaste both derive from this count, so both are notified.
    /// </summary>
    public int NumClipboardItems
    {
        get => _numClipboardItems;
        private set
        {
            if (_numClipboardItems == value)
                return;

            _numClipboardItems = value;

            RaisePropertyChanged(() => ClipboardCountBadgeIsVisible);
            RaisePropertyChanged(() => NumClipboardItems);
            RaisePropertyChanged(() => CanPaste);

            PasteCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Private and set only by the panel binding. Each new collection gets a weak change
    /// subscription, and OnSelectionChanged runs immediately so the partition lists match the new
    /// collection. When the collection is null, the lists are emptied.
    /// </summary>
    private ReadOnlyObservableCollection<ISelectable> Selection
    {
        get => _selection;
        set
        {
            if (Equals(_selection, value))
                return;

            _selectionChangedSubscription?.Dispose();
            _selectionChangedSubscription = null;

            _selection = value;

            RaisePropertyChanged(() => SelectionCount);
            RaisePropertyChanged(() => MultiSelectCountBadgeIsVisible);
            RaisePropertyChanged(() => CanCopy);
            RaisePropertyChanged(() => CanDelete);
            RaisePropertyChanged(() => CanToggleVisibility);
            RaisePropertyChanged(() => Selection);

            if (value != null)
                _selectionChangedSubscription = ((INotifyCollectionChanged)_selection).WeakSubscribe(OnSelectionChanged);

            OnSelectionChanged();
        }
    }

    /// <summary>
    /// A null selection counts as 0.
    /// </summary>
    public int SelectionCount => Selection?.Count ?? 0;

    /// <summary>
    /// Public setter, but fed by the editor binding from MultipleSelectionEnabled; it also swaps
    /// the multi-select image.
    /// </summary>
    public bool IsMultiSelecting
    {
        get => _isMultiSelecting;
        set
        {
            if (_isMultiSelecting == value)
                return;

            _isMultiSelecting = value;

            RaisePropertyChanged(() => MultiSelectCountBadgeIsVisible);
            RaisePropertyChanged(() => IsMultiSelecting);

            MultiSelectButtonImage = value ? _multiSelectEnabledButtonImage : _multiSelectButtonImage;
        }
    }

    /// <summary>
    /// For example, VisibilityCommand flips false to true, this setter writes Visible = true, and
    /// the binding then pushes true back here, where the guard returns early.
    /// </summary>
    public bool ButtonVisibility
    {
        get => _buttonVisibility;
        private set
        {
            if (_buttonVisibility == value)
                return;

            _buttonVisibility = value;

            RaisePropertyChanged(() => VisibilityButtonImage);
            RaisePropertyChanged(() => ButtonVisibility);

            _editorPanelViewModel.ButtonSelections.Visible = _buttonVisibility;
        }
    }

    private bool _pageLayoutsArePendingUpdates;

    /// <summary>
    /// Copy is not gated by this flag; every other editing command listed below is.
    /// </summary>
    public bool PageLayoutsArePendingUpdates
    {
        get => _pageLayoutsArePendingUpdates;
        set
        {
            if (_pageLayoutsArePendingUpdates == value)
                return;

            _pageLayoutsArePendingUpdates = value;

            RaisePropertyChanged(() => CanPaste);
            RaisePropertyChanged(() => ClipboardCountBadgeIsVisible);
            RaisePropertyChanged(() => CanToggleVisibility);
            RaisePropertyChanged(() => CanDelete);
            RaisePropertyChanged(() => CanSortSelection);

            RaisePropertyChanged(() => PageLayoutsArePendingUpdates);

            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
            PasteCommand.RaiseCanExecuteChanged();
            VisibilityCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
            SortCommand.RaiseCanExecuteChanged();
        }
    }

    public bool IsMarqueeSelecting
    {
        get => _isMarqueeSelecting;
        set
        {
            if (_isMarqueeSelecting == value)
                return;

            _isMarqueeSelecting = value;

            RaisePropertyChanged(() => IsMarqueeSelecting);
            MarqueeSelectButtonImage = value ? _marqueeSelectEnabledButtonImage : _marqueeSelectButtonImage;
        }
    }

    /// <summary>
    /// Decides both the visibility button image and whether OnUpdateButtonSelectionsVisibility
    /// changes the button itself or only its placement on one layout.
    /// </summary>
    public bool GlobalVisibilityChangeEnabled
    {
        get => _globalVisibilityChangeEnabled;
        private set
        {
            if (_globalVisibilityChangeEnabled == value)
                return;

            _globalVisibilityChangeEnabled = value;

            RaisePropertyChanged(() => VisibilityButtonImage);
            RaisePropertyChanged(() => GlobalVisibilityChangeEnabled);
        }
    }

    public IBritezaImage UndoButtonImage
    {
        get => _undoButtonImage;
        private set
        {
            if (Equals(_undoButtonImage, value))
                return;

            _undoButtonImage = value;
            RaisePropertyChanged(() => UndoButtonImage);
        }
    }

    public IBritezaImage RedoButtonImage
    {
        get => _redoButtonImage;
        private set
        {
            if (Equals(_redoButtonImage, value))
                return;

            _redoButtonImage = value;
            RaisePropertyChanged(() => RedoButtonImage);
        }
    }

    public IBritezaImage SelectAllButtonImage
    {
        get => _currentSelectAllButtonImage;
        private set
        {
            if (Equals(_currentSelectAllButtonImage, value))
                return;

            _currentSelectAllButtonImage = value;
            RaisePropertyChanged(() => SelectAllButtonImage);
        }
    }

    public IBritezaImage MultiSelectButtonImage
    {
        get => _currentMultiSelectButtonImage;
        private set
        {
            if (Equals(_currentMultiSelectButtonImage, value))
                return;

            _currentMultiSelectButtonImage = value;
            RaisePropertyChanged(() => MultiSelectButtonImage);
        }
    }

    public IBritezaImage MarqueeSelectButtonImage
    {
        get => _currentMarqueeSelectButtonImage;
        private set
        {
            if (Equals(_currentMarqueeSelectButtonImage, value))
                return;

            _currentMarqueeSelectButtonImage = value;
            RaisePropertyChanged(() => MarqueeSelectButtonImage);
        }
    }

    public IBritezaImage CopyButtonImage
    {
        get => _copyButtonImage;
        private set
        {
            if (Equals(_copyButtonImage, value))
                return;

            _copyButtonImage = value;
            RaisePropertyChanged(() => CopyButtonImage);
        }
    }

    public IBritezaImage PasteButtonImage
    {
        get => _pasteButtonImage;
        private set
        {
            if (Equals(_pasteButtonImage, value))
                return;

            _pasteButtonImage = value;
            RaisePropertyChanged(() => PasteButtonImage);
        }
    }

    public IBritezaImage DeleteButtonImage
    {
        get => _deleteButtonImage;
        private set
        {
            if (Equals(_deleteButtonImage, value))
                return;

            _deleteButtonImage = value;
            RaisePropertyChanged(() => DeleteButtonImage);
        }
    }

    /// <summary>
    /// Computed with no backing field, and notified from the ButtonVisibility and
    /// GlobalVisibilityChangeEnabled setters. For example, ButtonVisibility true with global scope
    /// false yields the hide-local image.
    /// </summary>
    public IBritezaImage VisibilityButtonImage
    {
        get
        {
            if (ButtonVisibility)
            {
                return GlobalVisibilityChangeEnabled ? _hideVisibilityGlobalButtonImage : _hideVisibilityLocalButtonImage;
            }
            return GlobalVisibilityChangeEnabled ? _showVisibilityGlobalButtonImage : _showVisibilityLocalButtonImage;
        }
    }

    public IBritezaImage ToggleLabelsButtonImage
    {
        get => _currentToggleLabelsButtonImage;
        private set
        {
            if (Equals(_currentToggleLabelsButtonImage, value))
                return;

            _currentToggleLabelsButtonImage = value;
            RaisePropertyChanged(() => ToggleLabelsButtonImage);
        }
    }

    public IBritezaImage ScanGroupEditingImage
    {
        get => _scanGroupEditingImage;
        private set
        {
            if (Equals(_scanGroupEditingImage, value))
                return;
            _scanGroupEditingImage = value;
            RaisePropertyChanged(() => ScanGroupEditingImage);
        }
    }

    public IBritezaImage PrintImage
    {
        get => _printImage;
        private set
        {
            if (Equals(_printImage, value))
                return;

            _printImage = value;
            RaisePropertyChanged(() => PrintImage);
        }
    }

    public IBritezaImage SortButtonImage
    {
        get => _sortButtonImage;
        private set
        {
            if (Equals(_sortButtonImage, value))
                return;

            _sortButtonImage = value;
            RaisePropertyChanged(() => SortButtonImage);
        }
    }

    /// <summary>
    /// Created once in the constructor and never replaced, so views can bind to them directly.
    /// </summary>
    public IMvxCommand UndoCommand { get; }
    public IMvxCommand RedoCommand { get; }
    public IMvxCommand CopyCommand { get; }
    public IMvxCommand PasteCommand { get; }
    public IMvxCommand SelectAllCommand { get; }
    public IMvxCommand MultiSelectCommand { get; }
    public IMvxCommand MarqueeSelectCommand { get; }
    public IMvxCommand VisibilityCommand { get; }
    public IMvxCommand ChangeVisibilityScopeCommand { get; }
    public IMvxCommand DeleteCommand { get; }
    public IMvxCommand ToggleLabelsCommand { get; }
    public IMvxCommand EditScanGroupsCommand { get; }
    public IMvxCommand PrintCommand { get; }
    public IMvxCommand SortCommand { get; }
    /// <summary>
    /// Undo and redo appear only in Keyboard and Screen modes, and only while the editing context
    /// allows undo and redo.
    /// </summary>
    public bool UndoIsVisible => (EditorPanelMode == EditorPanelMode.Keyboard || EditorPanelMode == EditorPanelMode.Screen) && UndoRedoEnabled;

    public bool RedoIsVisible => (EditorPanelMode == EditorPanelMode.Keyboard || EditorPanelMode == EditorPanelMode.Screen) && UndoRedoEnabled;

    public bool CopyIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    public bool PasteIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    /// <summary>
    /// The clipboard badge appears only where Paste appears and paste is currently possible.
    /// </summary>
    public bool ClipboardCountBadgeIsVisible => CanPaste && PasteIsVisible;

    public bool SelectAllIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    public bool MultiSelectIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    /// <summary>
    /// For example, in Keyboard mode with 3 items selected but multi-select off, the badge stays
    /// hidden.
    /// </summary>
    public bool MultiSelectCountBadgeIsVisible => MultiSelectIsVisible && SelectionCount > 0 && IsMultiSelecting;

    public bool MarqueeSelectIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    public bool VisibilityIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    public bool SortIsVisible => EditorPanelMode == EditorPanelMode.Keyboard;

    public bool DeleteIsVisible => EditorPanelMode == EditorPanelMode.Keyboard || EditorPanelMode == EditorPanelMode.Screen;

    /// <summary>
    /// DeleteIsVisible already covers both Keyboard and Screen, and every other term needs one of
    /// those modes, so the result is true in exactly those two modes.
    /// </summary>
    public bool ToggleLabelsButtonIsVisible => UndoIsVisible || RedoIsVisible || SelectAllIsVisible ||
                                               MultiSelectIsVisible || MarqueeSelectIsVisible || CopyIsVisible || PasteIsVisible ||
                                               VisibilityIsVisible || DeleteIsVisible || SortIsVisible;

    public bool EditScanGroupsVisible => EditorPanelMode == EditorPanelMode.Screen;

    /// <summary>
    /// The printing service is resolved and queried on each read; nothing here raises a
    /// notification when its availability changes.
    /// </summary>
    public bool PrintVisible => EditorPanelMode == EditorPanelMode.Screen && CoreIoc.Provider.Resolve<IPagePrintingService>().PrintingAvailable();
    /// <summary>
    /// False when there is no editor or page set.
    /// </summary>
    public bool CanToggleScopeVisibility => _editor?.PageSet?.HasDynamicGridCapability == true;

    /// <summary>
    /// For example, two page buttons selected gives true. Adding one message bar element clears
    /// _hasNonMessageBarSelection and gives false. A message-window element anywhere in the
    /// selection also gives false.
    /// </summary>
    private bool CanCopy
    {
        get
        {
            if (!_hasNonMessageBarSelection)
                return false;

            if (Selection == null || Selection.Count == 0)
                return false;

            return !Selection.OfType<ElementPlacement>().Any(ep => ep.Element.ElementType == ElementType.MessageWindow);
        }
    }

    private bool CanPaste => NumClipboardItems > 0 && PageLayoutsArePendingUpdates == false;

    /// <summary>
    /// For example, with no pending updates and one ordinary button selected, this is true; an
    /// empty or null selection makes it false.
    /// </summary>
    private bool CanToggleVisibility => PageLayoutsArePendingUpdates == false &&
      Selection is { Count: > 0 } && !Selection.OfType<ElementPlacement>().Any(ep => ep.Element.ElementType == ElementType.MessageWindow);

    /// <summary>
    /// Keyboard mode needs a non-empty selection. If only message bar placements are selected,
    /// deletion is allowed unless one of them is a message window. In Screen mode the current page
    /// is deletable unless it is a home page, the dashboard or the keyboard page. Every other mode
    /// returns false.
    /// </summary>
    private bool CanDelete
    {
        get
        {
            var pageSet = _editor?.PageSet;

            if (pageSet is null)
                return false;

            if (PageLayoutsArePendingUpdates)
                return false;

            switch (EditorPanelMode)
            {
                case EditorPanelMode.Keyboard:
                {
                    if (Selection is not { Count: > 0 })
                        return false;

                    if (_hasNonMessageBarSelection)
                        return true;

                    return !_selectedMessageBarElements.Any(ep => ep.Element.ElementType == ElementType.MessageWindow);
                }

                case EditorPanelMode.Screen:
                {
                    // These checks are also being made when the page is pushed in VMAR, might
                    // want to look into consolidating them into some centralized code
                    return
                        !pageSet.IsAHomePageId(pageSet.Navigator.CurrentPage.UniqueId) &&
                        !pageSet.Navigator.IsOnDashboard() &&
                        !pageSet.Navigator.IsOnPageSetKeyboard;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Sorting needs two or more buttons within one region. For example, two page buttons give
    /// true, while one page button plus one toolbar button gives false.
    /// </summary>
    private bool CanSortSelection
    {
        get
        {
            if (_editor?.PageSet == null)
            {
                return false;
            }

            if (EditorPanelMode != EditorPanelMode.Keyboard)
            {
                return false;
            }

            if (PageLayoutsArePendingUpdates)
            {
                return false;
            }

            return _selectedPageElements.Count > 1 || _selectedToolBarElements.Count > 1;
        }
    }

    /// <summary>
    /// Set through the licensing helper binding; its setter refreshes PrintCommand.
    /// </summary>
    private bool CanPrint
    {
        get => _canPrint;
        set
        {
            if (_canPrint == value)
                return;

            _canPrint = value;

            RaisePropertyChanged(() => CanPrint);
            PrintCommand.RaiseCanExecuteChanged();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Localize()
    {
        VisibilityScopeChooserViewModel?.Localize();
    }

    /// <summary>
    /// Releases the updater registration, every binding context, the licensing helper and every
    /// subscription. Each field is nulled, so a second call finds nothing left to release.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (_editorPanelViewModel?.ButtonSelections != null)
            {
                _editorPanelViewModel.ButtonSelections.UnRegisterModelUpdater(nameof(ButtonSelections.Visible), OnUpdateButtonSelectionsVisibility);
            }

            _editorBindingContext?.Dispose();
            _editorBindingContext = null;

            _editingContextBindingContext?.Dispose();
            _editingContextBindingContext = null;

            _buttonClipboardBindingContext?.Dispose();
            _buttonClipboardBindingContext = null;

            _snapViewModelBindingContext?.Dispose();
            _snapViewModelBindingContext = null;

            _pageSetViewModelBindingContext?.Dispose();
            _pageSetViewModelBindingContext = null;

            _editorPanelViewModelBindingContext?.Dispose();
            _editorPanelViewModelBindingContext = null;

            _buttonSelectionsBindingContext?.Dispose();
            _buttonSelectionsBindingContext = null;

            _pageSetLicensingHelperBindingContext?.Dispose();
            _pageSetLicensingHelperBindingContext = null;

            _pageSetLicensingHelper?.Dispose();
            _pageSetLicensingHelper = null;

            _selectionChangedSubscription?.Dispose();
            _selectionChangedSubscription = null;

            _homePageSubscription?.Dispose();
            _homePageSubscription = null;

            _keyboardPageSubscription?.Dispose();
            _keyboardPageSubscription = null;

            _globalVisbilityChangeEnabledSubscription?.Dispose();
            _globalVisbilityChangeEnabledSubscription = null;
        }
    }

    /// <summary>
    /// The clipboard decides the target. Toolbar content pastes into the current toolbar's layout,
    /// grid content into the layout of the navigator's current page, and any other type, or a
    /// missing layout, makes the paste do nothing.
    /// </summary>
    private void DoPaste()
    {
        if (NumClipboardItems <= 0)
            return;

        Editor.MarqueeSelectEnabled = false;

        var pasteablePageType = _buttonClipboard.PasteablePageType;

        var pageLayout = pasteablePageType switch
        {
            PageType.ToolBar => _editor?.PageSet?.CurrentToolBar.CurrentLayout,
            PageType.Grid => _editor?.PageSet?.Navigator?.CurrentPage.CurrentLayout,
            _ => null
        };

        if (pageLayout == null)
            return;

        // The factory may return null, for example when nothing fits, in which case no operation
        // is queued.
        var pasteOperation = _buttonClipboard.FactoryPasteOperation(pageLayout, "PasteButtonsOperationDescription", _snapViewModel.MakeGridPositionsVisible);

        if (pasteOperation == null)
            return;

        EditingContext?.AddOperation(pasteOperation, pageLayout.Page);
    }

    /// <summary>
    /// Message mode never deletes. Keyboard mode removes the selected buttons as undoable
    /// operations, and Screen mode asks before removing the current page.
    /// </summary>
    private void DeleteSelection()
    {
        if (EditorPanelMode == EditorPanelMode.Message)
        {
            return;
        }

        if (EditorPanelMode == EditorPanelMode.Keyboard)
        {
            // Only element references can be removed. On pages other than Base any reference
            // qualifies, while on Base pages only buttons do.
            bool IsElementPlacementRemovable(ElementPlacement ep)
            {
                if (ep.Element is not ElementReference)
                    return false;

                if (ep.PageLayout.Page.PageType != PageType.Base)
                    return true;

                // Allow blank layout buttons to be deleted
                return ep.Element.ElementType == ElementType.Button;
            }

            // Grouping by layout yields one batch operation per layout, so each layout's removals
            // undo as a single step.
            var filteredSelection = Editor.Selection
                .OfType<ElementPlacement>()
                .Where(IsElementPlacementRemovable)
                .GroupBy(ep => ep.PageLayout);

            foreach (var epsByPageLayout in filteredSelection)
            {
                var pageLayout = epsByPageLayout.Key;
                var page = pageLayout.Page;
                var removeOperations = epsByPageLayout.Select(ep => page.FactoryRemoveElementReferenceOperation((ElementReference)ep.Element, "RemoveButtonOperationDescription")).ToList();
                var batchEditOperation = page.FactoryBatchEditOperation(removeOperations, "RemoveButtonOperationDescription");
                // The positions are passed to the operation as a delegate over this query.
                var gridPositions = epsByPageLayout.Select(ep => ep.GridPosition);
                var removeElementPlacementsOperation = new ViewModelRemoveElementPlacementsOperation(batchEditOperation, pageLayout, () => gridPositions, Editor, _snapViewModel.MakeGridPositionsVisible);

                EditingContext?.AddOperation(removeElementPlacementsOperation, page);
            }

            Editor.MarqueeSelectEnabled = false;
        }
        else if (EditorPanelMode == EditorPanelMode.Screen)
        {
            // The page is captured now, and the confirmation callback deletes this page rather
            // than whatever is current when the dialog closes.
            _pagePendingDeleteConfirmation = _editor?.PageSet.Navigator.CurrentPage;
            if (_pagePendingDeleteConfirmation == null) return;

            _confirmDeletePageAlertDialogViewModel = new AlertDialogViewModel(
                new DefaultLocalizedTextProvider("DeletePageConfirmationTitle"),
                new DeletePageConfirmationMessageLocalizer(_pagePendingDeleteConfirmation.Title),
                "GenericDelete",
                "GenericCancel",
                OnPageDeleteConfirmationClosed);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_confirmDeletePageAlertDialogViewModel));
        }
    }

    /// <summary>
    /// The resulting order is: buttons with non-empty labels, compared case-insensitively in the
    /// page's culture, then empty-label buttons, then blank-content buttons, then placements with
    /// no button. For example, "  apple", "Banana", a button with label "" and a blank button sort
    /// in exactly that order.
    /// </summary>
    private void SortSelectionAlpha()
    {
        Comparer<ElementPlacement> FactoryComparer(Snap.Core.EntityModel.Page page)
        {
            return Comparer<ElementPlacement>.Create((x, y) =>
            {
                var lbx = x.GetButton();
                var lby = y.GetButton();

                if (lbx == null && lby == null)
                    return 0;
                if (lbx == null)
                    return 1;
                if (lby == null)
                    return -1;

                // Special blank buttons sort to the end of the
                // list, while the label (or message, whichever
                // is not empty) for the normal button are compared.
                //
                var isLbxBlank = lbx.ContentType == ButtonContentType.Blank;
                var isLbyBlank = lby.ContentType == ButtonContentType.Blank;

                if (isLbxBlank && !isLbyBlank)
                    return 1;

                if (!isLbxBlank && isLbyBlank)
                    return -1;

                // Leading spaces are trimmed so they do not affect the order, and a null or
                // whitespace-only label counts as empty.
                var lbxText = lbx.CurrentLabel?.TrimStart() ?? string.Empty;
                var lbyText = lby.CurrentLabel?.TrimStart() ?? string.Empty;

                var isLbxEmpty = string.IsNullOrWhiteSpace(lbxText);
                var isLbyEmpty = string.IsNullOrWhiteSpace(lbyText);

                // Empty (but non-blank) buttons sort to the end
                // of the list, after blank button.
                //
                if (isLbxEmpty && !isLbyEmpty)
                    return 1;

                if (!isLbxEmpty && isLbyEmpty)
                    return -1;

                // Passing true ignores case, and the culture comes from the page's language model,
                // so the order follows that page's language rather than the UI culture.
                return string.Compare(lbxText, lbyText, true, page.LanguageModel.CultureInfo);
            });
        }

        SortSelection(FactoryComparer);
    }

    /// <summary>
    /// Orders buttons by raw lexeme frequency from the page's language model, most frequent first,
    /// using the message when it is non-empty and the label otherwise. For example, px = 5 and py =
    /// 12 give 7, so y sorts before x.
    /// </summary>
    private void SortSelectionFrequency()
    {
        Comparer<ElementPlacement> FactoryComparer(Snap.Core.EntityModel.Page page)
        {
            return Comparer<ElementPlacement>.Create((x, y) =>
            {
                var lbx = x.GetButton();
                var lby = y.GetButton();

                if (lbx == null && lby == null)
                    return 0;

                if (lbx == null || lby == null)
                    return -1;

                var lx = !string.IsNullOrEmpty(lbx.Message) ? lbx.Message : lbx.Label ?? string.Empty;
                var ly = !string.IsNullOrEmpty(lby.Message) ? lby.Message : lby.Label ?? string.Empty;

                var px = page.LanguageModel.GetRawLexemeFrequency(lx);
                var py = page.LanguageModel.GetRawLexemeFrequency(ly);

                return py - px;
            });
        }

        SortSelection(FactoryComparer);
    }

    /// <summary>
    /// Runs only in Keyboard mode. Button references are grouped per layout, and only Grid and
    /// ToolBar pages are sorted. Each page gets its own button comparer, and the grid order
    /// defaults to reading order for the page's language unless the caller passes a comparer.
    /// </summary>
    private void SortSelection(Func<Snap.Core.EntityModel.Page, IComparer<ElementPlacement>> buttonElementPlacementComparerFactory, IComparer<GridRect> gridRectComparer = null)
    {
        if (EditorPanelMode == EditorPanelMode.Keyboard)
        {
            // ToList materializes the filtered selection before grouping, so the grouping does not
            // re-read Editor.Selection while operations are being queued.
            var filteredSelection = this.Editor.Selection
                .OfType<ElementPlacement>()
                .Where(ep => ep.Element is ElementReference { ElementType: ElementType.Button })
                .ToList()
                .GroupBy(ep => ep.PageLayout);

            foreach (var elementPlacementsByPageLayout in filteredSelection)
            {
                var pageLayout = elementPlacementsByPageLayout.Key;
                var page = pageLayout.Page;

                if (page.PageType is PageType.Grid or PageType.ToolBar)
                {
                    var bepc = buttonElementPlacementComparerFactory.Invoke(page);
                    var gridPositions = elementPlacementsByPageLayout.Select(ep => ep.GridPosition).ToList();

                    // Accounting for RTL languages
                    var grsc = gridRectComparer ?? (page.LanguageModel.CultureInfo.TextInfo.IsRightToLeft ? PageLayout.GridRectComparerR2LT2B : PageLayout.GridRectComparerL2RT2B);

                    // A null operation means the layout produced nothing to sort, and nothing is
                    // queued.
                    var sortOperation = pageLayout.FactorySortElementPlacementsOperation(gridPositions, bepc, string.Empty, grsc);

                    if (sortOperation != null)
                    {
                        var vmSortElementPlacementsOperation = new ViewModelSortElementPlacementsOperation(sortOperation, pageLayout, () => gridPositions, _editor, _snapViewModel.MakeGridPositionsVisible);

                        EditingContext?.AddOperation(vmSortElementPlacementsOperation, page);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adapter from the collection-changed event to the parameterless recomputation.
    /// </summary>
    private void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs propertyChangedEventArgs)
    {
        OnSelectionChanged();
    }

    /// <summary>
    /// Rebuilds the three partition lists from the panel's selection. Placements on the current
    /// toolbar page go to the toolbar list, those on the message bar page to the message bar list,
    /// and all others to the page list. Items that are not placements, or have no page, are
    /// skipped. The flag, select-all image and command states are then refreshed from the new
    /// lists.
    /// </summary>
    private void OnSelectionChanged()
    {
        var selectedMessageBarElements = new List<ElementPlacement>();
        var selectedToolBarElements = new List<ElementPlacement>();
        var selectedPageElements = new List<ElementPlacement>();

        if (_editorPanelViewModel.Selection != null)
        {
            var toolBar = _editor?.PageSet.CurrentToolBar;
            var messageBar = _editor?.PageSet.MessageBar;

            foreach (var selectable in _editorPanelViewModel.Selection)
            {
                var ep = selectable as ElementPlacement;
                var page = ep?.PageLayout?.Page;
                if (page != null)
                {
                    var selectedElementPlacementList
                        = page == toolBar
                            ? selectedToolBarElements
                            : page == messageBar
                                ? selectedMessageBarElements
                                : selectedPageElements;
                    selectedElementPlacementList.Add(ep);
                }
            }
        }

        _selectedMessageBarElements = selectedMessageBarElements;
        _selectedToolBarElements = selectedToolBarElements;
        _selectedPageElements = selectedPageElements;

        // For example, 2 page elements with 0 message bar elements gives true, while 2 page
        // elements with 1 message bar element gives false.
        _hasNonMessageBarSelection = _selectedPageElements.Count + _selectedToolBarElements.Count > 0 && _selectedMessageBarElements.Count == 0;

        SelectAllButtonImage = _editor != null && _editor.AreAllButtonsSelected() ? _selectAllSelectedButtonImage : _selectAllButtonImage;

        VisibilityCommand.RaiseCanExecuteChanged();
        CopyCommand.RaiseCanExecuteChanged();
        DeleteCommand.RaiseCanExecuteChanged();
        SortCommand.RaiseCanExecuteChanged();

        RaisePropertyChanged(() => SelectionCount);
        RaisePropertyChanged(() => MultiSelectCountBadgeIsVisible);
    }

    /// <summary>
    /// The choice is read before the property is cleared, since clearing it drops the chooser. Only
    /// Ok writes and saves the setting, and the settings subscription then updates
    /// GlobalVisibilityChangeEnabled. Any other result just closes the chooser.
    /// </summary>
    private void OnVisibilityScopeChooserModalEnded(ModalResult modalResult)
    {
        var global = VisibilityScopeChooserViewModel.GlobalVisibilityChangeEnabled;

        VisibilityScopeChooserViewModel = null;

        if (modalResult == ModalResult.Ok)
        {
            _globalSettings.GlobalVisbilityChangeEnabled = global;
            ((IPersistable)_globalSettings).Save(true);
        }
    }

    /// <summary>
    /// Invoked by ButtonSelections when Visible changes, with newValue carrying the new bool.
    /// Selections whose placement is not an element reference are dropped, and the rest are grouped
    /// by layout. Each layout gets one batch operation, so a multi-button toggle undoes per layout.
    /// </summary>
    private void OnUpdateButtonSelectionsVisibility(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
    {
        if (source == null || source.Count == 0)
            return;

        var listOfBsByPageLayout = source
            .Where(buttonSelection => buttonSelection.ElementPlacement?.Element is ElementReference)
            .GroupBy(buttonSelection => buttonSelection.ElementPlacement.PageLayout);

        foreach (var bsListByPageLayout in listOfBsByPageLayout)
        {
            var pageLayout = bsListByPageLayout.Key;
            var page = pageLayout?.Page;
            if (page == null)
                continue;

            List<IEditOperation> editOperations;
            // Global scope changes the button itself, so the change can reach every placement of
            // it. Local scope changes only this placement on this layout.
            if (GlobalVisibilityChangeEnabled)
            {
                editOperations = bsListByPageLayout.Select(buttonSelection => buttonSelection.Button
                                .FactoryChangeButtonVisibilityOperation((bool)newValue,
                                    "ButtonVisibilityChangeDescription")).
                    ToList();
            }
            else
            {
                editOperations = bsListByPageLayout.Select(buttonSelection =>
                        pageLayout.FactoryElementPlacementVisibilityOperation(buttonSelection.ElementPlacement, (bool)newValue,
                            "ButtonVisibilityChangeDescription"))
                    .ToList();
            }

            var batchEditOperation = page.FactoryBatchEditOperation(editOperations, "ButtonVisibilityChangeDescription");

            var gridPositions = bsListByPageLayout.Select(bs => bs.ElementPlacement.GridPosition);

            var eeeOperation = new ViewModelEditElementPlacementsOperation(batchEditOperation, pageLayout, () => gridPositions, Editor,
                _snapViewModel.MakeGridPositionsVisible);
            EditingContext?.AddOperation(eeeOperation, page);
        }
    }

    /// <summary>
    /// Only Ok with a captured page queues the page-removal operation. In every case the dialog is
    /// closed and both fields are cleared, so a later delete starts fresh.
    /// </summary>
    private void OnPageDeleteConfirmationClosed(ModalResult result)
    {
        if (result == ModalResult.Ok && _pagePendingDeleteConfirmation != null)
        {
            EditingContext?.AddOperation(_editor?.PageSet.FactoryAddRemovePageOperation(_pagePendingDeleteConfirmation, "RemovePageOperationDescription"),
                _editor?.PageSet);
        }

        _dialogPresenter.CloseDialog(_confirmDeletePageAlertDialogViewModel);
        _confirmDeletePageAlertDialogViewModel = null;
        _pagePendingDeleteConfirmation = null;
    }

    /// <summary>
    /// Screen-mode CanDelete reads the home and keyboard page state, so the delete command is
    /// refreshed when either changes.
    /// </summary>
    private void OnIsOnHomeOrKeyboardPageChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        DeleteCommand.RaiseCanExecuteChanged();
    }


    /// <summary>
    /// Pulls the current setting rather than using the event arguments, so this property always
    /// ends up matching the stored value.
    /// </summary>
    private void OnGlobalVisibilityChangeEnabledChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        GlobalVisibilityChangeEnabled = _globalSettings.GlobalVisbilityChangeEnabled;
    }

    /// <summary>
    /// The dialog closes in every case. Any result other than Cancel switches the user to
    /// navigation buttons, saves the settings and opens the scan group editor, the same editor the
    /// command opens directly when no warning is needed.
    /// </summary>
    private void OnGroupScanNavButtonsAlertDialogClosed(ModalResult result)
    {
        _dialogPresenter.CloseDialog(_groupScanNavButtonsAlertDialogViewModel);
        _groupScanNavButtonsAlertDialogViewModel = null;

        if (result == ModalResult.Cancel)
            return;

        var userSettings = Editor.PageSet.User.Settings;

        userSettings.TouchNavigationType = NavigationType.NavigationButtons;
        Editor.PageSet.PreferNavigationButtons = userSettings.UseButtonNavigation = true;
        userSettings.Save(true);

        _snapViewModel.ScanGroupEditorViewModel = _snapViewModel.FactoryScanGroupEditorViewModel();
    }

    /// <summary>
    /// Formats the delete confirmation text at request time, so it follows whichever culture the
    /// dialog asks for.
    /// </summary>
    private class DeletePageConfirmationMessageLocalizer : ILocalizedTextProvider
    {
        private readonly string _pageTitle;

        public DeletePageConfirmationMessageLocalizer(string pageTitle)
        {
            _pageTitle = pageTitle;
        }

        public string GetLocalizedText(CultureInfo culture = null)
        {
            // A null culture falls back to Strings.Culture before the format string is looked up
            // and the page title inserted.
            if (culture == null) culture = Strings.Culture;

            return string.Format(Localizer.Instance.Localize("DeletePageConfirmationFormat", culture), _pageTitle);
        }
    }
}
