/*
 * Acts as the view model for a whole page set, mirroring PageSet state into layout, toolbar and
 * message bar view models and opening the dialogs the model asks for. A one-way binding context,
 * described once in the static constructor, pushes PageSet properties into the private setters.
 * Most of those setters forward the new value to SnapLayout and set LayoutPending. Each dialog
 * view model lives in its own field from the moment it is shown until its close callback or the
 * matching toggle clears it, and a non-null field is what blocks or toggles a second request.
 * Window resizes, page UI state changes and premium symbol refreshes are forwarded to whichever
 * child view models and dialogs currently exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.EntityModel.BehaviorSupports;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using Briteza.Access;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Content;

public class PageSetViewModel : SnapViewModelBase, IPageSetViewModel, IAccessibilityGroup, IAccessibilityItem, IDisposable, ILocalizable, IKeyboardFilter
{
    /// <summary>
    /// Shared mapping of view-model properties to PageSet properties, built once in the static
    /// constructor and handed to each instance's binding context.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageSetViewModel, PageSet> BindingDescription;

    /// <summary>
    /// Page layouts that have called BeginPageLayoutPendingUpdates without a matching
    /// EndPageLayoutPendingUpdates yet; PageLayoutsArePendingUpdates is true while this set is
    /// non-empty.
    /// </summary>
    private readonly HashSet<PageLayout> _pageLayoutsPendingUpdates = [];
    private readonly IDialogPresenter _dialogPresenter;
    /// <summary>
    /// Handle returned by the weak subscription to SnapLayout.WindowRect, which routes window size
    /// changes to OnRectChanged.
    /// </summary>
    private readonly IDisposable _windowRectSubscription;

    private AccessibleAlertDialogViewModel _alertDialogViewModel;
    private AtlasUtilityPage _atlasUtilityPage;
    private AtlasUtilityPageViewModel _atlasUtilityPageViewModel;
    private IBehaviorSupport _behaviorSupport;
    private BehaviorSupportDialogViewModelBase _behaviorSupportDialogViewModel;
    private SimpleOneWayBindingContext<PageSetViewModel, PageSet> _bindingContext;
    private ICopyToMode _copyToMode;
    private EyeGazeCalibrationDialogViewModel _eyeGazeCalibrationViewModel;
    private EyeGazeMenuDialogViewModel _eyeGazeMenuDialogViewModel;
    private EyeGazeTrackStatusDialogViewModel _eyeGazeTrackStatusDialogViewModel;
    private float _gridMarginFactor;
    private PageLayoutSetting _gridPageLayoutSetting;
    private bool _messageBarVisible;
    private GridDimension _pageSetGridDimension;
    /// <summary>
    /// Last state passed to NotifyPageUiStateChanged; AccessibilityState reads it to decide whether
    /// this group is active.
    /// </summary>
    private PageUiState _pageUiState;
    private ShareDialogViewModel _shareDialogViewModel;
    private GridDimension? _toolbarGridDimension;
    private ToolbarLocation _toolBarLocation;
    private Page _toolBarPage;
    private bool _whiteboardEditing;
    private YouTubeVideoPlayerDialogViewModel _youTubeVideoPlayerDialogViewModel;
    /// <summary>
    /// Raised by every setter that changes layout inputs; nothing in this class sets it back to
    /// false.
    /// </summary>
    private bool _layoutPending;
    private ToolBarViewModel _toolBarViewModel;
    private MessageBarViewModel _messageBarViewModel;
    private bool _pageLayoutsArePendingUpdates;

    public PageSetViewModel(PageSet pageSet, ISnapLayout snapLayout, bool printingMode = false)
    {
        PageSet = pageSet;
        SnapLayout = snapLayout;
        // SnapLayout is assigned before this line because the subscription needs it, and before
        // the bound setters run because they write into it.
        _windowRectSubscription = SnapLayout.SafeWeakSubscribe<BritezaRect>(nameof(SnapLayout.WindowRect), OnRectChanged);

        pageSet.ShareCommand = new BritezaCommand(
            OpenShareDialog);

        // The menu can only be toggled when the user's settings enable at least one off-screen
        // gaze option (pause, sleep or native access); with no user or settings it cannot execute.
        pageSet.ToggleEyeGazeMenuCommand = new BritezaCommand(
            ToggleEyeGazeMenuDialog,
            () => PageSet?.User?.Settings is { } settings && (settings.GazeSelectionOffscreenPause || settings.GazeSelectionOffscreenSleep || settings.GazeSelectionOffscreenNativeAccess));

        pageSet.ToggleEyeGazeTrackStatusCommand = new BritezaCommand(ToggleEyeGazeTrackStatusDialog);

        // Can execute only when no calibration dialog is open and the calibration ops pass
        // validation, so a second start is refused while one is running.
        pageSet.StartCalibrationCommand = new MvxCommand<CalibrationInfo>(
            StartCalibration,
            info => _eyeGazeCalibrationViewModel == null && CalibrationRunner.ValidateOps(info.Ops));

        pageSet.StopCalibrationCommand = new MvxCommand(
            StopCalibration,
            () => _eyeGazeCalibrationViewModel != null);

        pageSet.PlayYouTubeVideoCommand = new MvxCommand<Button>(PlayYouTubeVideo);

        pageSet.VocabPlannerStateChanged += OnVocabPlannerStateChanged;

        // Lets PageSet request a yes/no alert and await the answer through OnShowAlertDialog.
        pageSet.ShowAlertDialogHandler = OnShowAlertDialog;

        PrintingMode = printingMode;

        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

        IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        PagesViewModel = new PagesViewModel(_dialogPresenter, resourceService, this, pageSet);

        // Created last, after the commands, handlers and PagesViewModel exist, because the bound
        // private setters use SnapLayout, PageSet and the child view models.
        _bindingContext = new SimpleOneWayBindingContext<PageSetViewModel, PageSet>(this, pageSet, BindingDescription, true);

        Localize();
    }

    public PageSet PageSet { get; }

    public bool PrintingMode { get; }

    public ISnapLayout SnapLayout { get; }

    public PagesViewModel PagesViewModel { get; }

    /// <summary>
    /// Public so layout consumers can clear it after applying a layout; only a real change raises
    /// PropertyChanged.
    /// </summary>
    public bool LayoutPending
    {
        get => _layoutPending;
        set
        {
            if (_layoutPending == value)
            {
                return;
            }

            _layoutPending = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Bound to PageSet.GridMarginFactor. The value is written to SnapLayout before the field, and
    /// the float comparison is exact, so any tiny difference counts as a change.
    /// </summary>
    public float GridMarginFactor
    {
        get => _gridMarginFactor;
        private set
        {
            if (_gridMarginFactor == value)
            {
                return;
            }

            SnapLayout.MarginFactor = value;
            _gridMarginFactor = value;

            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Bound to PageSet.ActivePageLayoutSetting; only the setting's grid dimension is passed on to
    /// SnapLayout.GridPageGridDimension, and the layout is then marked pending.
    /// </summary>
    public PageLayoutSetting GridPageLayoutSetting
    {
        get => _gridPageLayoutSetting;
        private set
        {
            if (EqualityComparer<PageLayoutSetting>.Default.Equals(_gridPageLayoutSetting, value))
            {
                return;
            }

            _gridPageLayoutSetting = value;

            RaisePropertyChanged();

            SnapLayout.GridPageGridDimension = _gridPageLayoutSetting.GridDimension;
            LayoutPending = true;
        }
    }

    /// <summary>
    /// Bound to PageSet.GridDimension; a change is copied to SnapLayout.PageSetGridDimension and
    /// marks the layout pending.
    /// </summary>
    public GridDimension PageSetGridDimension
    {
        get => _pageSetGridDimension;
        private set
        {
            if (EqualityComparer<GridDimension>.Default.Equals(_pageSetGridDimension, value))
            {
                return;
            }

            _pageSetGridDimension = value;

            RaisePropertyChanged();

            SnapLayout.PageSetGridDimension = _pageSetGridDimension;
            LayoutPending = true;
        }
    }

    /// <summary>
    /// Bound to PageSet.ToolBarGridDimension. Object Equals treats two nulls as equal, so going
    /// from no toolbar dimension to no toolbar dimension does nothing.
    /// </summary>
    public GridDimension? ToolBarGridDimension
    {
        get => _toolbarGridDimension;
        private set
        {
            if (Equals(_toolbarGridDimension, value))
            {
                return;
            }

            _toolbarGridDimension = value;

            RaisePropertyChanged();

            SnapLayout.ToolBarGridDimension = _toolbarGridDimension;
            LayoutPending = true;
        }
    }

    /// <summary>
    /// Bound to PageSet.ActiveBehaviorSupport. While a behavior support dialog is open, a new
    /// non-null value is ignored and the field keeps the old support; only null closes the open
    /// dialog, after which a later non-null value opens a fresh one.
    /// </summary>
    public IBehaviorSupport ActiveBehaviorSupport
    {
        get => _behaviorSupport;
        set
        {
            if (Equals(_behaviorSupport, value))
            {
                return;
            }

            // When a dialog's callback calls DismissBehaviorSupport, PageSet's value becomes null
            // and is expected to arrive here through the binding, which is the path that closes
            // the dialog.
            if (_behaviorSupportDialogViewModel != null)
            {
                if (value != null)
                {
                    return;
                }

                _dialogPresenter.CloseDialog(_behaviorSupportDialogViewModel);
                _behaviorSupportDialogViewModel = null;
            }

            _behaviorSupport = value;
            RaisePropertyChanged();

            HandleNewBehaviorSupport(_behaviorSupport);
        }
    }

    /// <summary>
    /// Bound to PageSet.AtlasUtilityPage, with the same rule as ActiveBehaviorSupport: while its
    /// dialog is open, only null is accepted, which closes it.
    /// </summary>
    public AtlasUtilityPage AtlasUtilityPage
    {
        get => _atlasUtilityPage;
        set
        {
            if (Equals(_atlasUtilityPage, value))
            {
                return;
            }

            if (_atlasUtilityPageViewModel != null)
            {
                if (value != null)
                {
                    return;
                }

                _dialogPresenter.CloseDialog(_atlasUtilityPageViewModel);
                _atlasUtilityPageViewModel = null;
            }

            _atlasUtilityPage = value;
            RaisePropertyChanged();

            if (_atlasUtilityPage == null)
            {
                return;
            }

            // The close callback clears PageSet.AtlasUtilityPage rather than this property, so
            // closing goes through the model and back here via the binding.
            _atlasUtilityPageViewModel = new AtlasUtilityPageViewModel(_atlasUtilityPage, this, _ => PageSet.AtlasUtilityPage = null);
            _atlasUtilityPageViewModel.MaxSize = GetDialogSize();
            _atlasUtilityPageViewModel.Localize();

            _dialogPresenter.ShowDialog(new FullScreenDialogInfo(_atlasUtilityPageViewModel));
        }
    }

    /// <summary>
    /// Bound to PageSet.CopyToMode. Leaving an active mode rebuilds the message bar view model and
    /// clears the field; entering a mode stops the visual timer and removes the message bar view
    /// model while copying is in progress.
    /// </summary>
    public ICopyToMode CopyToMode
    {
        get => _copyToMode;
        private set
        {
            if (Equals(_copyToMode, value))
            {
                return;
            }

            if (_copyToMode != null)
            {
                // UpdateMessageBarViewModel creates a message bar view model only if the bar is
                // visible and none exists; in every other case it sets it to null.
                UpdateMessageBarViewModel();
                _copyToMode = null;
                RaisePropertyChanged();
            }

            if (value == null)
            {
                return;
            }

            PageSet?.User?.VisualTimer?.StopTimer();

            _copyToMode = value;
            RaisePropertyChanged();

            MessageBarViewModel = null;
        }
    }

    /// <summary>
    /// Public and also bound to PageSet.WhiteboardEditing. Entering edit mode stops any running
    /// visual timer; leaving edit mode does not restart it.
    /// </summary>
    public bool WhiteboardEditing
    {
        get => _whiteboardEditing;
        set
        {
            if (_whiteboardEditing == value)
            {
                return;
            }

            _whiteboardEditing = value;
            RaisePropertyChanged();

            if (_whiteboardEditing)
            {
                PageSet?.User?.VisualTimer?.StopTimer();
            }
        }
    }

    public ToolBarViewModel ToolBarViewModel
    {
        get => _toolBarViewModel;
        private set
        {
            if (Equals(_toolBarViewModel, value))
            {
                return;
            }

            _toolBarViewModel = value;

            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Bound to PageSet.CurrentToolBar; each change rebuilds or clears the toolbar view model
    /// through UpdateToolBarViewModel.
    /// </summary>
    public Page ToolBarPage
    {
        get => _toolBarPage;
        private set
        {
            if (Equals(_toolBarPage, value))
            {
                return;
            }

            _toolBarPage = value;

            RaisePropertyChanged();

            UpdateToolBarViewModel(_toolBarPage);
        }
    }

    /// <summary>
    /// Bound to PageSet.ActiveToolBarLocation. The toolbar view model is re-evaluated here because
    /// switching to Off must drop it, and switching back on must recreate it for the current page.
    /// </summary>
    public ToolbarLocation ToolBarLocation
    {
        get => _toolBarLocation;
        private set
        {
            if (_toolBarLocation == value)
            {
                return;
            }

            _toolBarLocation = value;

            RaisePropertyChanged();

            SnapLayout.ToolbarLocation = _toolBarLocation;

            UpdateToolBarViewModel(ToolBarPage);

            LayoutPending = true;
        }
    }

    public MessageBarViewModel MessageBarViewModel
    {
        get => _messageBarViewModel;
        private set
        {
            if (Equals(_messageBarViewModel, value))
            {
                return;
            }

            _messageBarViewModel = value;

            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Bound to PageSet.ActiveMessageBarVisible. Showing the bar creates its view model if missing,
    /// and hiding it clears it, through UpdateMessageBarViewModel.
    /// </summary>
    public bool MessageBarVisible
    {
        get => _messageBarVisible;
        private set
        {
            if (_messageBarVisible == value)
            {
                return;
            }

            _messageBarVisible = value;

            RaisePropertyChanged();

            SnapLayout.MessageBarVisible = _messageBarVisible;

            UpdateMessageBarViewModel();

            LayoutPending = true;
        }
    }

    /// <summary>
    /// Set only by the Begin and End pending-update methods, from the size of
    /// _pageLayoutsPendingUpdates.
    /// </summary>
    public bool PageLayoutsArePendingUpdates
    {
        get => _pageLayoutsArePendingUpdates;
        private set
        {
            if (_pageLayoutsArePendingUpdates == value)
            {
                return;
            }

            _pageLayoutsArePendingUpdates = value;
            RaisePropertyChanged();
        }
    }

    BritezaAccessRect IAccessibilityItem.AccessibilityBounds { get; }

    /// <summary>
    /// Loading and BeginScroll make the whole page set inactive for access methods; every other
    /// state, including EndScroll and Visible, makes it active.
    /// </summary>
    public AccessibilityState AccessibilityState =>
        _pageUiState == PageUiState.Loading || _pageUiState == PageUiState.BeginScroll
            ? AccessibilityState.Inactive
            : AccessibilityState.Active;

    void IAccessibilityItem.AccessibilityHighlight(HighlightInfo highlightInfo)
    {
    }

    /// <summary>
    /// The page set plays no cue of its own, so it completes at once to keep callers that wait on
    /// the callback from stalling.
    /// </summary>
    void IAccessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
    {
        finished?.Invoke();
    }

    /// <summary>
    /// Children are added in the order message bar, toolbar, current page, and any child that is
    /// missing or inactive is skipped.
    /// </summary>
    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        if (MessageBarViewModel?.AccessibilityState == AccessibilityState.Active)
        {
            MessageBarViewModel.BuildAccessibilityModel(model, grouped);
        }

        if (ToolBarViewModel?.AccessibilityState == AccessibilityState.Active)
        {
            ToolBarViewModel.BuildAccessibilityModel(model, grouped);
        }

        if (PagesViewModel?.CurrentPageViewModel?.AccessibilityState == AccessibilityState.Active)
        {
            PagesViewModel?.CurrentPageViewModel?.BuildAccessibilityModel(model, grouped);
        }
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Key and character events are claimed only in Use mode while the message window is visible;
    /// the character filter below uses the same test.
    /// </summary>
    bool IKeyboardFilter.CanHandleKeyEvent(IKeyEvent args) =>
        PageSet.Mode == PageSetMode.Use &&
        PageSet.ActiveMessageWindowVisible;

    bool IKeyboardFilter.CanHandleCharacterEvent(ICharacterEvent args) =>
        PageSet.Mode == PageSetMode.Use &&
        PageSet.ActiveMessageWindowVisible;

    /// <summary>
    /// PagesViewModel always exists once the constructor has run; the other children and dialogs
    /// are localized only if they are currently present.
    /// </summary>
    public void Localize()
    {
        PagesViewModel.TryLocalize();
        MessageBarViewModel?.TryLocalize();
        ToolBarViewModel?.TryLocalize();
        _behaviorSupportDialogViewModel?.TryLocalize();

        _atlasUtilityPageViewModel?.Localize();
    }

    public event PageUiStateChanged PageUiStateChanged;

    /// <summary>
    /// The toolbar view model is kept when it already shows the requested page, so its state is not
    /// rebuilt on every binding push; Off or a null page removes it.
    /// </summary>
    private void UpdateToolBarViewModel(Page page)
    {
        if (ToolBarLocation == ToolbarLocation.Off || page == null)
        {
            ToolBarViewModel = null;
        }
        else if (page == ToolBarViewModel?.Page)
        {
            // No need to do anything
        }
        else
        {
            ToolBarViewModel = new ToolBarViewModel(this, page);
        }
    }

    private void UpdateMessageBarViewModel()
    {
        if (MessageBarVisible && MessageBarViewModel == null)
        {
            FactoryMessageBarViewModel();
        }
        else
        {
            MessageBarViewModel = null;
        }
    }

    private void FactoryMessageBarViewModel()
    {
        MessageBarViewModel = new MessageBarViewModel(this, PageSet.MessageBar);
    }

    /// <summary>
    /// Does nothing when the message window is hidden. An open share dialog is closed and replaced,
    /// so at most one exists; its position is read from its dialog frame each time the presenter
    /// asks.
    /// </summary>
    public void OpenShareDialog()
    {
        if (!PageSet.ActiveMessageWindowVisible)
        {
            return;
        }

        if (_shareDialogViewModel != null)
        {
            _dialogPresenter.CloseDialog(_shareDialogViewModel);
            _shareDialogViewModel = null;
        }

        _shareDialogViewModel = new ShareDialogViewModel(
            this,
            () =>
            {
                _dialogPresenter.CloseDialog(_shareDialogViewModel);
                _shareDialogViewModel = null;
            });

        _dialogPresenter.ShowDialog(new PositionedDialogInfo(_shareDialogViewModel, () => _shareDialogViewModel.DialogFrame.Location));
    }

    /// <summary>
    /// Calling this again while the menu is open closes it. The close callback checks the field
    /// first because the toggle may already have closed and cleared it.
    /// </summary>
    public void ToggleEyeGazeMenuDialog()
    {
        if (_eyeGazeMenuDialogViewModel != null)
        {
            _dialogPresenter.CloseDialog(_eyeGazeMenuDialogViewModel);
            _eyeGazeMenuDialogViewModel = null;
            return;
        }

        _eyeGazeMenuDialogViewModel = new EyeGazeMenuDialogViewModel(
            this,
            _ => {
                if (_eyeGazeMenuDialogViewModel != null)
                {
                    _dialogPresenter.CloseDialog(_eyeGazeMenuDialogViewModel);
                }
                _eyeGazeMenuDialogViewModel = null;
            });

        _dialogPresenter.ShowDialog(new StandardDialogInfo(_eyeGazeMenuDialogViewModel));
    }

    /// <summary>
    /// Same toggle pattern as the eye gaze menu, but the dialog is sized from the window before it
    /// is shown, and OnRectChanged keeps resizing it later.
    /// </summary>
    public void ToggleEyeGazeTrackStatusDialog()
    {
        if (_eyeGazeTrackStatusDialogViewModel != null)
        {
            _dialogPresenter.CloseDialog(_eyeGazeTrackStatusDialogViewModel);
            _eyeGazeTrackStatusDialogViewModel = null;
            return;
        }

        _eyeGazeTrackStatusDialogViewModel = new EyeGazeTrackStatusDialogViewModel(
            this,
            _ => {
                if (_eyeGazeTrackStatusDialogViewModel != null)
                {
                    _dialogPresenter.CloseDialog(_eyeGazeTrackStatusDialogViewModel);
                }
                _eyeGazeTrackStatusDialogViewModel = null;
            });

        _eyeGazeTrackStatusDialogViewModel.DialogSize = GetTrackStatusDialogSize();
        _dialogPresenter.ShowDialog(new StandardDialogInfo(_eyeGazeTrackStatusDialogViewModel));
    }

    /// <summary>
    /// Repeats the command's guard so direct callers cannot open a second calibration or one with a
    /// null or empty ops list.
    /// </summary>
    private void StartCalibration(CalibrationInfo calibrationInfo)
    {
        if (_eyeGazeCalibrationViewModel != null || calibrationInfo.Ops == null || calibrationInfo.Ops.Count() == 0)
        {
            return;
        }

        _eyeGazeCalibrationViewModel = new EyeGazeCalibrationDialogViewModel(
            PageSet,
            calibrationInfo,
            _ => {
                if (_eyeGazeCalibrationViewModel != null)
                {
                    _dialogPresenter.CloseDialog(_eyeGazeCalibrationViewModel);
                }
                _eyeGazeCalibrationViewModel = null;
            });

        _dialogPresenter.ShowDialog(new StandardDialogInfo(_eyeGazeCalibrationViewModel));
    }

    /// <summary>
    /// Closing here and clearing the field is what lets StartCalibrationCommand execute again.
    /// </summary>
    private void StopCalibration()
    {
        if (_eyeGazeCalibrationViewModel == null)
        {
            return;
        }

        _dialogPresenter.CloseDialog(_eyeGazeCalibrationViewModel);
        _eyeGazeCalibrationViewModel = null;
    }

    /// <summary>
    /// Only one video player can be open; further requests are ignored until its close callback
    /// clears the field.
    /// </summary>
    private void PlayYouTubeVideo(Button button)
    {
        if (_youTubeVideoPlayerDialogViewModel != null)
        {
            return;
        }

        _youTubeVideoPlayerDialogViewModel = new YouTubeVideoPlayerDialogViewModel(this,
            button,
            _ =>
            {
                if (_youTubeVideoPlayerDialogViewModel != null)
                {
                    _dialogPresenter.CloseDialog(_youTubeVideoPlayerDialogViewModel);
                }

                _youTubeVideoPlayerDialogViewModel = null;
            });

        _dialogPresenter.ShowDialog(new FullScreenDialogInfo(_youTubeVideoPlayerDialogViewModel));
    }

    /// <summary>
    /// Returns false at once if an alert is already open. Otherwise the task completes when the
    /// user answers, and it is true only for ModalResult.Ok, so "GenericNo" or any other result
    /// gives false.
    /// </summary>
    private async Task<bool> OnShowAlertDialog(string titleKey, string messageKey)
    {
        if (_alertDialogViewModel != null)
        {
            return false;
        }

        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        // The result callback closes the dialog and clears the field before completing the task,
        // so a caller resuming from the await can already open another alert.
        _alertDialogViewModel = new AccessibleAlertDialogViewModel(this, titleKey, messageKey, "GenericYes", "GenericNo", result =>
        {
            _dialogPresenter.CloseDialog(_alertDialogViewModel);
            _alertDialogViewModel = null;

            tcs.SetResult(result == ModalResult.Ok);
        });

        _dialogPresenter.ShowDialog(new PositionedDialogInfo(_alertDialogViewModel, () => _alertDialogViewModel.DialogFrame.Location, () => true));

        return await tcs.Task;
    }

    /// <summary>
    /// Each layout may be registered only once; registering the same layout again throws an
    /// ArgumentException that names the page title.
    /// </summary>
    public void BeginPageLayoutPendingUpdates(PageLayout pageLayout)
    {
        if (!_pageLayoutsPendingUpdates.Add(pageLayout))
        {
            throw new ArgumentException($"{nameof(PageLayout)} for {nameof(Page)} {pageLayout.Page.Title} is already marked for pending updates.");
        }

        PageLayoutsArePendingUpdates = _pageLayoutsPendingUpdates.Count > 0;
    }

    /// <summary>
    /// Must pair with BeginPageLayoutPendingUpdates; removing a layout that was never registered,
    /// or ending it twice, throws. When the last layout ends the flag drops to false.
    /// </summary>
    public void EndPageLayoutPendingUpdates(PageLayout pageLayout)
    {
        if (!_pageLayoutsPendingUpdates.Remove(pageLayout))
        {
            throw new ArgumentException($"{nameof(PageLayout)} for {nameof(Page)} {pageLayout.Page.Title} was not marked for pending updates.");
        }

        PageLayoutsArePendingUpdates = _pageLayoutsPendingUpdates.Count > 0;
    }

    /// <summary>
    /// Toolbar layouts go to the toolbar view model unless the toolbar is Off, grid layouts go to
    /// the current page view model, and any other page type finds no target and is ignored.
    /// </summary>
    public void MakeGridPositionsVisible(PageLayout pageLayout, IEnumerable<GridPosition> gridPositions)
    {
        PageViewModel pageViewModel = null;

        if (pageLayout.Page.PageType == PageType.ToolBar)
        {
            pageViewModel = ToolBarLocation == ToolbarLocation.Off ? null : ToolBarViewModel;
        }
        else if (pageLayout.Page.PageType == PageType.Grid)
        {
            pageViewModel = PagesViewModel.CurrentPageViewModel as PageViewModel;
        }

        if (pageViewModel?.GridViewModel == null)
        {
            // Just ignore if we don't have a grid
            return;
        }

        // Guards against a stale request, for example when the toolbar or current page has changed
        // since the layout asked.
        if (pageViewModel.Page != pageLayout.Page)
        {
            // Request is not for the correct page - ignore
            return;
        }

        // Call action to ensure grid position is visible
        pageViewModel.GridViewModel.MakeGridPositionsVisibleAction?.Invoke(gridPositions);
    }

    /// <summary>
    /// Chooses its target the same way as MakeGridPositionsVisible, then scrolls the matching grid
    /// to the requested screen value.
    /// </summary>
    public void MakePageScreenVisible(Page page, float visibleScreen)
    {
        PageViewModel pageViewModel = null;

        if (page.PageType == PageType.ToolBar)
        {
            pageViewModel = ToolBarLocation == ToolbarLocation.Off ? null : ToolBarViewModel;
        }
        else if (page.PageType == PageType.Grid)
        {
            pageViewModel = PagesViewModel.CurrentPageViewModel as PageViewModel;
        }

        if (pageViewModel?.GridViewModel == null)
        {
            // Just ignore if we don't have a grid
            return;
        }

        if (pageViewModel.Page != page)
        {
            // Request is not for the correct page - ignore
            return;
        }

        // Call action to ensure page screen is visible
        pageViewModel.GridViewModel.MakeScreenVisibleAction?.Invoke(visibleScreen);
    }

    /// <summary>
    /// The state is stored before notifying, so handlers that read AccessibilityState already see
    /// the new value. Loading, Visible, BeginScroll and EndScroll are forwarded to the user's
    /// access method as page change or scroll start and end; the event is raised for every state.
    /// </summary>
    public void NotifyPageUiStateChanged(PageUiState state, PageType pageType)
    {
        _pageUiState = state;
        if (state == PageUiState.Loading)
        {
            PageSet.User.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.PageChangeStarted, null);
        }
        else if (state == PageUiState.Visible)
        {
            PageSet.User.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.PageChangeEnded, null);
        }
        else if (state == PageUiState.BeginScroll)
        {
            PageSet.User.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.ScrollStarted, null);
        }
        else if (state == PageUiState.EndScroll)
        {
            PageSet.User.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.ScrollEnded, null);
        }

        PageUiStateChanged?.Invoke(state, pageType);
    }

    /// <summary>
    /// A vocab planner change is treated as a grid page reload: start maps to Loading and end to
    /// Visible. Other states are ignored.
    /// </summary>
    private void OnVocabPlannerStateChanged(VocabPlannerChangeState state)
    {
        switch (state)
        {
            case VocabPlannerChangeState.ChangeStarted:
                NotifyPageUiStateChanged(PageUiState.Loading, PageType.Grid);
                break;

            case VocabPlannerChangeState.ChangeEnded:
                NotifyPageUiStateChanged(PageUiState.Visible, PageType.Grid);
                break;
        }
    }

    /// <summary>
    /// Forwards the premium symbol status to each child view model and to an open behavior support
    /// dialog, skipping any that is null.
    /// </summary>
    public void RefreshPremiumSymbolStatus(ProductManagement.Snap.SnapProduct associatedProduct, bool enabled)
    {
        ToolBarViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
        MessageBarViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
        PagesViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
        _behaviorSupportDialogViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
    }

    /// <summary>
    /// Acts only when the current page is a PageViewModel and its grid's scroll command accepts the
    /// given index.
    /// </summary>
    public void ScrollGridPageToScreen(int screenIndex)
    {
        if (PagesViewModel?.CurrentPageViewModel is PageViewModel pageViewModel)
        {
            if (pageViewModel.GridViewModel?.ScrollToScreenCommand?.CanExecute(screenIndex) == true)
            {
                pageViewModel.GridViewModel.ScrollToScreenCommand.Execute(screenIndex);
            }
        }
    }

    /// <summary>
    /// Only the disposing path does work. The binding context is released first, then the vocab
    /// planner handler is removed, and each open dialog view model is disposed and its field
    /// cleared.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        _bindingContext?.Dispose();
        _bindingContext = null;

        PageSet.VocabPlannerStateChanged -= OnVocabPlannerStateChanged;

        _alertDialogViewModel?.Dispose();
        _alertDialogViewModel = null;

        _atlasUtilityPageViewModel?.Dispose();
        _atlasUtilityPageViewModel = null;

        _behaviorSupportDialogViewModel?.Dispose();
        _behaviorSupportDialogViewModel = null;

        _eyeGazeCalibrationViewModel?.Dispose();
        _eyeGazeCalibrationViewModel = null;

        _eyeGazeMenuDialogViewModel?.Dispose();
        _eyeGazeMenuDialogViewModel = null;

        _eyeGazeTrackStatusDialogViewModel?.Dispose();
        _eyeGazeTrackStatusDialogViewModel = null;

        _shareDialogViewModel?.Dispose();
        _shareDialogViewModel = null;

        _youTubeVideoPlayerDialogViewModel?.Dispose();
        _youTubeVideoPlayerDialogViewModel = null;
    }

    #region Behavior Supports

    /// <summary>
    /// Picks the dialog by concrete type; a support of any other type sets no dialog view model, so
    /// a later value can replace it directly.
    /// </summary>
    private void HandleNewBehaviorSupport(IBehaviorSupport behaviorSupport)
    {
        if (behaviorSupport == null)
        {
            return;
        }

        if (behaviorSupport is VisualTimer visualTimer)
        {
            HandleVisualTimer(visualTimer);
        }
        else if (behaviorSupport is FirstThen firstThen)
        {
            HandleFirstThen(firstThen);
        }
        else if (behaviorSupport is MiniSchedule miniSchedule)
        {
            HandleMiniSchedule(miniSchedule);
        }
        else if (behaviorSupport is Script script)
        {
            HandleScript(script);
        }
    }

    /// <summary>
    /// On Ok the chosen minutes start the timer with the support's PlayAlarm flag; every result, Ok
    /// or not, dismisses the support.
    /// </summary>
    private void HandleVisualTimer(VisualTimer visualTimer)
    {
        _behaviorSupportDialogViewModel = new VisualTimerDialogViewModel(PageSet, visualTimer.LanguageModel, result =>
        {
            if (result == ModalResult.Ok)
            {
                if (_behaviorSupportDialogViewModel is VisualTimerDialogViewModel visualTimerDialog)
                {
                    StartVisualTimer(visualTimerDialog.SelectedMinutes, visualTimer.PlayAlarm);
                }
            }

            DismissBehaviorSupport();
        });

        ShowBehaviorSupport(_behaviorSupportDialogViewModel);
    }

    /// <summary>
    /// Minutes become a TimeSpan, so 5 gives a five-minute timer; with no user or no timer model
    /// nothing starts.
    /// </summary>
    private void StartVisualTimer(int minutes, bool playAlarm)
    {
        VisualTimerModel timerModel = PageSet?.User?.VisualTimer;

        if (timerModel == null)
        {
            return;
        }

        timerModel.StartTimer(TimeSpan.FromMinutes(minutes), playAlarm);
    }

    private void HandleFirstThen(FirstThen firstThen)
    {
        _behaviorSupportDialogViewModel = new FirstThenDialogViewModel(firstThen, PageSet, firstThen.LanguageModel, result =>
        {
            DismissBehaviorSupport();
        });

        ShowBehaviorSupport(_behaviorSupportDialogViewModel);
    }

    private void HandleMiniSchedule(MiniSchedule miniSchedule)
    {
        _behaviorSupportDialogViewModel = new MiniScheduleDialogViewModel(miniSchedule, PageSet, miniSchedule.LanguageModel, result =>
        {
            DismissBehaviorSupport();
        });

        ShowBehaviorSupport(_behaviorSupportDialogViewModel);
    }

    private void HandleScript(Script script)
    {
        _behaviorSupportDialogViewModel = new ScriptDialogViewModel(script, PageSet, script.LanguageModel, result =>
        {
            DismissBehaviorSupport();
        });

        ShowBehaviorSupport(_behaviorSupportDialogViewModel);
    }

    /// <summary>
    /// The back reference and the size are set before the dialog is shown, so it opens at 0.9 of
    /// the current window size.
    /// </summary>
    private void ShowBehaviorSupport(BehaviorSupportDialogViewModelBase viewModel)
    {
        viewModel.PageSetViewModel = this;
        viewModel.DialogSize = GetDialogSize();
        _dialogPresenter.ShowDialog(new StandardDialogInfo(viewModel));
    }

    /// <summary>
    /// Clearing the model value is the single dismissal path; the ActiveBehaviorSupport setter then
    /// closes and forgets the dialog.
    /// </summary>
    private void DismissBehaviorSupport() => PageSet.ActiveBehaviorSupport = null;

    #endregion Behavior Supports

    private BritezaSize GetDialogSize() => SnapLayout.WindowRect.Size.Scale(0.9f);

    /// <summary>
    /// The square side is the smaller side of 0.85 of the window, and the height is three quarters
    /// of it: a scaled size of 850 by 680 gives 680 by 510.
    /// </summary>
    private BritezaSize GetTrackStatusDialogSize()
    {
        BritezaSize dialogRect = SnapLayout.WindowRect.Size.Scale(0.85f);

        float squareSize = Math.Min(dialogRect.Width, dialogRect.Height);
        return new BritezaSize(squareSize, squareSize * 0.75f);
    }

    #region Event handlers and static constructor.

    /// <summary>
    /// Only the first open dialog in this order is resized: behavior support, then atlas utility
    /// page, then track status; other dialogs keep their size.
    /// </summary>
    private void OnRectChanged(object sender, PropertyChangedEventArgs args)
    {
        if (_behaviorSupportDialogViewModel != null)
        {
            _behaviorSupportDialogViewModel.DialogSize = GetDialogSize();
        }
        else if (_atlasUtilityPageViewModel != null)
        {
            _atlasUtilityPageViewModel.MaxSize = GetDialogSize();
        }
        else if (_eyeGazeTrackStatusDialogViewModel != null)
        {
            _eyeGazeTrackStatusDialogViewModel.DialogSize = GetTrackStatusDialogSize();
        }
    }

    /// <summary>
    /// Each pair maps a view-model property to the PageSet property that feeds it; those private
    /// setters are not called anywhere else in this class, so they change only through the binding.
    /// </summary>
    static PageSetViewModel()
    {
        SimpleOneWayBindingDescription<PageSetViewModel, PageSet> bindingDescription = new();

        bindingDescription.Add(vm => vm.GridMarginFactor, m => m.GridMarginFactor);
        bindingDescription.Add(vm => vm.ToolBarLocation, m => m.ActiveToolBarLocation);
        bindingDescription.Add(vm => vm.PageSetGridDimension, m => m.GridDimension);
        bindingDescription.Add(vm => vm.ToolBarGridDimension, m => m.ToolBarGridDimension);
        bindingDescription.Add(vm => vm.GridPageLayoutSetting, m => m.ActivePageLayoutSetting);
        bindingDescription.Add(vm => vm.MessageBarVisible, m => m.ActiveMessageBarVisible);
        bindingDescription.Add(vm => vm.ToolBarPage, m => m.CurrentToolBar);
        bindingDescription.Add(vm => vm.ActiveBehaviorSupport, m => m.ActiveBehaviorSupport);
        bindingDescription.Add(vm => vm.AtlasUtilityPage, m => m.AtlasUtilityPage);
        bindingDescription.Add(vm => vm.CopyToMode, m => m.CopyToMode);
        bindingDescription.Add(vm => vm.WhiteboardEditing, m => m.WhiteboardEditing);

        BindingDescription = bindingDescription;
    }

    #endregion Event handlers and static constructor.

}
