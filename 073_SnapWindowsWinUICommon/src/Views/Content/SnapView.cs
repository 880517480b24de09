/*
 * Acts as the root panel of a Snap window: it hosts child views built from view-model properties,
 * lays them out from the rectangles of the view model's SnapLayout, stacks modal dialogs, and
 * routes keyboard and pointer input to switches, the active access method and the keyboard
 * service. HandleNewDataContext builds two one-way bindings, and each bound setter removes and
 * disposes the old child view before adding a new one at a fixed z-index. MeasureOverride writes
 * the window size and editor visibility into SnapLayout before reading its rectangles, and
 * ArrangeOverride then marks the layout as settled on a low-priority dispatcher callback. Key
 * events arrive through the WindowKey* methods, while pointer input is caught by a transparent
 * input-filter grid that exists only while a pointer switch or reactive access method is active.
 * Shared state includes the switch table _hotKeys, the tab-stop nesting level, the dialog stack
 * and the pressed-key and surrogate trackers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Briteza.Access;
using BasicAccess = Briteza.Access.BasicAccess;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.ViewManagement;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.CopyTo;
using Snap.Core.ViewModels.Editor;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Core.ViewModels.GuidedWalkthrough;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Core.ViewModels.VocabPlanner;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.CopyTo;
using Snap.Windows.WinUI.Common.Views.Editor;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.GuidedWalkthrough;
using Snap.Windows.WinUI.Common.Views.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Views.VocabPlanner;
using Snap.Windows.WinUI.Common.Views.Whiteboards;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.UI.Xaml;
using WinRT.Interop;
using Colors = Microsoft.UI.Colors;
using VirtualKey = Windows.System.VirtualKey;
using Utils = Snap.Windows.WinUI.Common.Common.Utils;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    /// <summary>
    /// Root panel of one window. Children are stacked by the ZIndex constants further down, and
    /// children with equal z-index fall back to their order in Children. The panel stays
    /// non-hit-testable until the low-priority callback queued in OnLoaded runs.
    /// </summary>
    public sealed class SnapView : Panel, IDisposable, IDataContextHandlerOwner, IUINotificationDisplayManager, INotifyPropertyChanged, IApplicationEventHandler, ICompositionRoot, ISnapWindowRoot, IWindowRoot
    {
        /// <summary>
        /// Registers with the application-event and notification-publishing services right away,
        /// but subscribes to dialogs, size changes and the input pane only in OnLoaded. The view
        /// model is not applied here; OnLoaded assigns it to DataContextHandler.
        /// </summary>
        public SnapView(SnapWindow snapWindow, SnapViewModel viewModel, IDialogPresenter dialogPresenter, ICompositionOwner compositionOwner)
        {
            SnapWindow = snapWindow;
            _compositionOwner = compositionOwner;
            ViewModel = viewModel;
            _dialogPresenter = dialogPresenter;
            Loaded += OnLoaded;
            Unloaded += OnUnLoaded;
            _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
            _appEventService.RegisterApplicationEventHandler(this);
            CoreIoc.Provider.Resolve<IUINotificationPublishingService>().RegisterDisplayManager(this);
            _hotKeys = new();
            // Input is blocked until OnLoaded's low-priority callback sets this back to true, so
            // pointer events cannot reach half-built children during the first load.
            IsHitTestVisible = false;
            DataContextHandler = new (this);

            // Registered with handledEventsToo set to true, so SnapView_PointerPressed still sees
            // presses that a child view has already marked handled. This is what lets a press
            // anywhere dismiss the side-panel labels.
            AddHandler(PointerPressedEvent, new PointerEventHandler(SnapView_PointerPressed), true);

            // Both overlay canvases are created once here and live for the whole life of the view,
            // unlike the view-model driven children, which are swapped by the property setters.
            InitializeNotificationCanvas();
            InitializeSearchHighlightCanvas();
        }
        #region Properties

        /// <summary>
        /// These lazily resolved services are stored in static fields, so the first instance to
        /// touch one resolves it and every later SnapView reuses the same object.
        /// </summary>
        private static IScopedDispatcher ScopedDispatcher => _scopedDispatcher ?? (_scopedDispatcher = CoreIoc.Provider.Resolve<IScopedDispatcher>());
        private static IKeyboardService KeyboardService => _keyboardService ?? (_keyboardService = CoreIoc.Provider.Resolve<IKeyboardService>());
        private static ILogger Logger => _logger ?? (_logger = CoreIoc.Provider.Resolve<ILogger<SnapView>>());
        private static ISwitchHandler SwitchHandler => _switchHandler ?? (_switchHandler = CoreIoc.Provider.Resolve<ISwitchHandler>());
        private static PowerUserSettings PowerUserSettings => _powerUserSettings ?? (_powerUserSettings = CoreIoc.Provider.Resolve<IGlobalSettings>().PowerUser);

        public SnapViewModel ViewModel { get; private set; }

        /// <summary>
        /// The getter reads through to the view model, while the setter is driven by the binding.
        /// Inserting at index 0 puts the page set first in Children, so other ContentZIndex views
        /// such as the top bar, added later, draw above it.
        /// </summary>
        public PageSetViewModel PageSetViewModel
        {
            get => ViewModel?.PageSetViewModel;
            set
            {
                // Every view-model slot follows the same rule: remove and dispose the previous
                // view before anything else, so a null value simply leaves the slot empty.
                if (_pageSetView != null)
                {
                    Children.Remove(_pageSetView);
                    _pageSetView.Dispose();
                    _pageSetView = null;
                }
                if (value is null) return;
                _pageSetView = new(value, Composition);
                Canvas.SetZIndex(_pageSetView, ContentZIndex);
                Children.Insert(0, _pageSetView);
                AutomationProperties.SetAutomationId(_pageSetView, "anchor_page_set");
            }
        }

        public TopBarViewModel TopBarViewModel
        {
            get => ViewModel?.TopBarViewModel;
            set
            {
                if (_topBarView != null)
                {
                    Children.Remove(_topBarView);
                    _topBarView.Dispose();
                    _topBarView = null;
                }
                if (value is null) return;

                // Unlike most children, the top bar receives this view as its second argument. Its
                // flow direction follows the user-interface layout direction.
                _topBarView = new(value, this);
                _topBarView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
                Canvas.SetZIndex(_topBarView, ContentZIndex);
                Children.Add(_topBarView);
            }
        }

        public EditorPanelViewModel EditorPanelViewModel
        {
            get => ViewModel?.EditorPanelViewModel;
            set
            {
                if (_editorPanelView != null)
                {
                    Children.Remove(_editorPanelView);
                    _editorPanelView.Dispose();
                    _editorPanelView = null;
                }

                if (value is null) return;

                _editorPanelView = new (value);
                _editorPanelView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
                Canvas.SetZIndex(_editorPanelView, EditorZIndex);
                // While the editor is hidden, the new view is created but kept out of Children.
                // The EditorVisibilityState setter adds it later, and until then MeasureOverride
                // and ArrangeOverride skip it because IsChild is false.
                if (_editorVisibilityState != EditorVisibilityState.Hidden)
                    Children.Add(_editorPanelView);
            }
        }

        public EditorSidePanelViewModel EditorSidePanelViewModel
        {
            get => ViewModel?.EditorSidePanelViewModel;
            set
            {
                if (_editorSidePanelView != null)
                {
                    Children.Remove(_editorSidePanelView);
                    _editorSidePanelView.Dispose();
                    _editorSidePanelView = null;
                }
                if (value is null) return;
                _editorSidePanelView = new (value);
                Canvas.SetZIndex(_editorSidePanelView, SidePanelViewZIndex);
                if (_editorVisibilityState != EditorVisibilityState.Hidden)
                    Children.Add(_editorSidePanelView);
            }
        }

        /// <summary>
        /// A null value starts the labels' own animated Dismiss instead of removing them at once,
        /// and the dismiss callback does the removal and disposal afterwards. A non-null value is
        /// ignored unless the side panel view exists.
        /// </summary>
        public EditorSidePanelLabelsViewModel EditorSidePanelLabelsViewModel
        {
            get => ViewModel?.EditorSidePanelLabelsViewModel;
            set
            {
                if (_editorSidePanelLabelsView != null && value is null)
                {
                    _editorSidePanelLabelsView.Dismiss().FireAndForget(Logger);
                    return;
                }
                if (value is null) return;
                if (_editorSidePanelView != null)
                {
                    if (_editorSidePanelLabelsView != null)
                    {
                        // The old view's dismiss callback is detached first because the local
                        // callback below works on the field, not on a captured instance; if an old
                        // view could still fire it, it would remove and dispose the replacement.
                        _editorSidePanelLabelsView.RemoveDismissCallback();
                        Children.Remove(_editorSidePanelLabelsView);
                        _editorSidePanelLabelsView.Dispose();
                        _editorSidePanelLabelsView = null;
                    }
                    
                    void SidePanelDismissedCallback()
                    {
                        Children.Remove(_editorSidePanelLabelsView);
                        _editorSidePanelLabelsView.Dispose();
                        _editorSidePanelLabelsView = null;
                    }

                    _editorSidePanelLabelsView = new (value, SidePanelDismissedCallback);
                    Canvas.SetZIndex(_editorSidePanelLabelsView, SidePanelLabelsViewZIndex);
                    Children.Add(_editorSidePanelLabelsView);
                }
            }
        }

        /// <summary>
        /// Unlike the other slots, the getter reads the view model from the hosted view, so it
        /// returns null whenever no CopyToView is attached.
        /// </summary>
        public CopyToViewModel CopyToViewModel
        {
            get => _copyToView?.ViewModel;
            set
            {
                if (_copyToView != null)
                {
                    Children.Remove(_copyToView);
                    _copyToView.Dispose();
                    _copyToView = null;
                }

                // The CopyToChanged notice is queued at low priority so the access method hears
                // about it after the child change has gone through layout. It is sent for both
                // replacement and removal, even before the null check.
                DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
                {
                    AccessMethod?.OnScreenModelNotification(ScreenModelNotification.CopyToChanged, null);
                });
                if (value is null) return;
                _copyToView = new (value, Composition);
                Children.Add(_copyToView);
            }
        }

        /// <summary>
        /// The getter dereferences ViewModel without a null check, unlike most sibling properties.
        /// </summary>
        public ScanGroupEditorViewModel ScanGroupEditorViewModel
        {
            get => ViewModel.ScanGroupEditorViewModel;
            set
            {
                if (_scanGroupEditorView != null)
                {
                    Children.Remove(_scanGroupEditorView);
                    _scanGroupEditorView.Dispose();
                    _scanGroupEditorView = null;
                }
                if (value is null) return;
                _scanGroupEditorView = new (value, Composition);
                Children.Add(_scanGroupEditorView);
            }
        }

        public VocabPlannerModeViewModel VocabPlannerModeViewModel
        {
            get => ViewModel?.VocabPlannerModeViewModel;
            set
            {
                if (_vocabPlannerModeView != null)
                {
                    Children.Remove(_vocabPlannerModeView);
                    _vocabPlannerModeView.Dispose();
                    _vocabPlannerModeView = null;
                }
                if (value is null) return;
                _vocabPlannerModeView = new (value);
                Children.Add(_vocabPlannerModeView);
            }
        }

        /// <summary>
        /// The equality check makes repeated identical values a no-op, so LayoutSettled is only
        /// cleared on a real change.
        /// </summary>
        public EditorVisibilityState EditorVisibilityState
        {
            get => _editorVisibilityState;
            set
            {
                if (_editorVisibilityState == value)
                    return;

                _editorVisibilityState = value;
                if (_editorVisibilityState == EditorVisibilityState.Hidden)
                {
                    Children.Remove(_editorPanelView);
                    Children.Remove(_editorSidePanelView);
                }
                else
                {
                    // Returns whether the element was actually added, so the caller can tell
                    // whether Children changed.
                    bool AddIfMissing(UIElement element)
                    {
                        if (Children.Contains(element)) return false;
                        Children.Add(element);
                        return true;
                    }

                    var editorPanelAdded = AddIfMissing(_editorPanelView);
                    var sidePanelAdded = AddIfMissing(_editorSidePanelView);

                    // When both panels were already children, nothing in Children changed, so
                    // measure and arrange are invalidated by hand. That makes MeasureOverride copy
                    // the new state into SnapLayout.EditorVisibilityState.
                    if (!editorPanelAdded && !sidePanelAdded)
                        InvalidateLayout();
                }

                // LayoutSettled stays false until the low-priority callback queued at the end of
                // ArrangeOverride sets it back to true.
                ViewModel.LayoutSettled = false;
            }
        }

        /// <summary>
        /// Bound from SnapLayout.EditorHeight. Every assignment, even of the same value, triggers a
        /// fresh measure and arrange.
        /// </summary>
        public float? EditorHeight
        {
            get => _editorHeight;
            set
            {
                _editorHeight = value;
                InvalidateLayout();
            }
        }

        public NewUserWizardViewModel NewUserWizardViewModel
        {
            get => ViewModel?.NewUserWizardViewModel;
            set
            {
                // The old wizard is torn down first and ReEnableTabStops is called before the new
                // one calls DisableTabStops, so _tabLevel rises and falls in matching pairs across
                // a replacement.
                if (_newUserWizardView != null)
                {
                    Children.Remove(_newUserWizardView);
                    _newUserWizardView.Dispose();
                    _newUserWizardView = null;
                    ReEnableTabStops();
                    CanDisplayNotifications = true;
                }

                if (value is null) return;
                DisableTabStops();
                _newUserWizardView = new(value);
                _newUserWizardView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
                Canvas.SetZIndex(_newUserWizardView, NewUserWizardZIndex);
                Children.Add(_newUserWizardView);
                // While the wizard is on screen, the notification display manager reports that
                // notifications cannot be shown, and PropertyChanged announces the change.
                CanDisplayNotifications = false;
            }
        }

        public GuidedWalkthroughViewModel GuidedWalkthroughViewModel
        {
            get => ViewModel?.GuidedWalkthroughViewModel;
            set
            {
                // Same tab-stop pairing as the new-user wizard: controls disabled when a
                // walkthrough appears are restored by level when it is replaced or cleared.
                if (_guidedWalkthroughView != null)
                {
                    Children.Remove(_guidedWalkthroughView);
                    _guidedWalkthroughView.Dispose();
                    _guidedWalkthroughView = null;
                    ReEnableTabStops();
                }
                if (value is null) return;
                DisableTabStops();
                _guidedWalkthroughView = new(value);
                _guidedWalkthroughView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
                Canvas.SetZIndex(_guidedWalkthroughView, GuidedWalkthroughZIndex);
                Children.Add(_guidedWalkthroughView);
            }
        }
        
        public WhiteboardEditorViewModel WhiteboardEditorViewModel
        {
            get => ViewModel?.WhiteboardEditorViewModel;
            set
            {
                // The whiteboard editor also suspends tab stops for the rest of the UI, yet it
                // sits at ContentZIndex, so its stacking among the content views depends on when
                // it was added.
                if (_whiteboardEditorView != null)
                {
                    Children.Remove(_whiteboardEditorView);
                    _whiteboardEditorView.Dispose();
                    _whiteboardEditorView = null;
                    ReEnableTabStops();
                }
                if (value is null) return;
                DisableTabStops();
                _whiteboardEditorView = new(value, Composition);
                _whiteboardEditorView.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
                Canvas.SetZIndex(_whiteboardEditorView, ContentZIndex);
                Children.Add(_whiteboardEditorView);
            }
        }

        /// <summary>
        /// Every assignment re-runs ConfigureForAccessibility, which rebuilds switch bindings and
        /// adds or removes the input-filter grid.
        /// </summary>
        public IAccessMethod AccessMethod
        {
            get => _accessMethod;
            set
            {
                _accessMethod = value;
                ConfigureForAccessibility();
            }
        }

        /// <summary>
        /// Null whenever the current access method does not implement IReactiveAccessMethod. The
        /// input handlers call it through the null-conditional operator for that reason.
        /// </summary>
        public IReactiveAccessMethod ReactiveAccessMethod => _accessMethod as IReactiveAccessMethod;

        /// <summary>
        /// The stored value is not read by ConfigureForAccessibility, which checks
        /// AccessMethod.State instead; the setter only serves to trigger a re-evaluation when the
        /// state changes.
        /// </summary>
        public AccessMethodState AccessMethodState
        {
            get => _accessMethodState;
            set
            {
                _accessMethodState = value;
                ConfigureForAccessibility();
            }
        }

        public ScanningUpLevelViewModel ScanningUpLevelViewModel
        {
            get => ViewModel.ScanningUpLevelViewModel;
            // The previous up-level view is removed but not disposed, because it is a plain
            // AccessibleButton created here.
            set
            {
                if (_scanningUpLevelView != null)
                {
                    Children.Remove(_scanningUpLevelView);
                    _scanningUpLevelView = null;
                }
                if (value is null) return;
                // The view-model bounds are converted into this view's coordinates and clamped to
                // the visible area before being turned into a Width, Height and a Margin measured
                // from each edge.
                var scaledArea = this.FromApplicationRect(value.Bounds);
                var scaledScreenBounds = new global::Windows.Foundation.Rect(0, 0, (float)ActualWidth, (float)ActualHeight);
                var validatedBounds = ValidateAccessibilityMenuRect(scaledArea, scaledScreenBounds);
                var w = validatedBounds.Width;
                var h = validatedBounds.Height;
                var l = validatedBounds.Left;
                var t = validatedBounds.Top;
                // The Margin turns the clamped rectangle into offsets: the right margin is
                // ActualWidth minus the rectangle's right edge, and the bottom margin works the
                // same way. For example, a clamped rect (800, 650, 200, 150) in a 1000 by 800 view
                // gives margins (800, 650, 0, 0).
                _scanningUpLevelView = new()
                {
                    Padding = new (5),
                    Width = w,
                    Height = h,
                    SnapCornerRadius = new (5),
                    Background = new SolidColorBrush(BritezaColors.Teal.ToWColor()),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new (l, t, ActualWidth - validatedBounds.Right, ActualHeight - validatedBounds.Bottom)
                };

                var binding = new Binding
                {
                    // Specifies that the Image property of the ScanningUpLevelViewModel is the source of this binding.
                    Source = value,            
                    Path = new PropertyPath("Image"),
                    Mode = BindingMode.OneWay

                };
                // The button's content follows the view model's Image property one way, so image
                // changes appear without rebuilding the button.
                _scanningUpLevelView.SetBinding(ContentControl.ContentProperty, binding);
                Canvas.SetZIndex(_scanningUpLevelView, ScanningUpLevelViewZIndex);
                Children.Add(_scanningUpLevelView);
            }
        }

        /// <summary>
        /// Replacing the notification slides the old view out, with disposal on completion, while
        /// the new one slides in, so both can be animating at once. A null value only hides the
        /// current notification.
        /// </summary>
        public NotificationViewModel NotificationViewModel
        {
            get => _notificationViewModel;
            set
            {
                if (_currentNotificationView is not null)
                    HideNotificationView(_currentNotificationView);

                _notificationViewModel = value;

                // The canvas check guards against the canvas having been torn down; in that case
                // the view model is stored but nothing is shown.
                if (_notificationViewModel is not null && _notificationCanvas is not null)
                {
                    _currentNotificationView = InitializeNotificationView();
                    ShowNotificationView(_currentNotificationView);
                }
                else
                {
                    _currentNotificationView = null;
                }
            }
        }

        /// <summary>
        /// TryResolve leaves the field null when no wrapper is registered, so each access retries
        /// the resolution until one is found.
        /// </summary>
        private IEyeControlWrapper EyeControlWrapper
        {
            get
            {
                if (_eyeControlWrapper is null)
                    CoreIoc.Provider.TryResolve<IEyeControlWrapper>(out _eyeControlWrapper);

                return _eyeControlWrapper;
            }
        }

        /// <summary>
        /// The top of the dialog stack is the dialog that is currently active; it returns null when
        /// no dialog is open.
        /// </summary>
        private DialogContainer CurrentDialog => _openDialogs.Count > 0 ? _openDialogs.Peek() : null;

        public ICompositionFactory Composition => _compositionOwner.Composition;

        #endregion

        #region Binding

        /// <summary>
        /// Static binding descriptions are shared by every SnapView. Each entry pairs a view
        /// property setter with the view-model property it mirrors.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SnapView, SnapViewModel> SnapViewModelBindingDescription;
        private static readonly SimpleOneWayBindingDescription<SnapView, ISnapLayout> SnapLayoutBindingDescription;

        /// <summary>
        /// Each Add pairs a SnapView property with a view-model property of the same name, so a
        /// view-model change reaches the matching setter above. EditorHeight comes from the
        /// SnapLayout binding instead of SnapViewModel.
        /// </summary>
        static SnapView()
        {
            SnapViewModelBindingDescription = new();
            SnapViewModelBindingDescription.Add(v => v.PageSetViewModel, vm => vm.PageSetViewModel);
            SnapViewModelBindingDescription.Add(v => v.TopBarViewModel, vm => vm.TopBarViewModel);
            SnapViewModelBindingDescription.Add(v => v.EditorPanelViewModel, vm => vm.EditorPanelViewModel);
            SnapViewModelBindingDescription.Add(v => v.EditorSidePanelViewModel, vm => vm.EditorSidePanelViewModel);
            SnapViewModelBindingDescription.Add(v => v.EditorSidePanelLabelsViewModel, vm => vm.EditorSidePanelLabelsViewModel);
            SnapViewModelBindingDescription.Add(v => v.EditorVisibilityState, vm => vm.EditorVisibilityState);
            SnapViewModelBindingDescription.Add(v => v.NewUserWizardViewModel, vm => vm.NewUserWizardViewModel);
            SnapViewModelBindingDescription.Add(v => v.GuidedWalkthroughViewModel, vm => vm.GuidedWalkthroughViewModel);
            SnapViewModelBindingDescription.Add(v => v.WhiteboardEditorViewModel, vm => vm.WhiteboardEditorViewModel);
            SnapViewModelBindingDescription.Add(v => v.AccessMethod, vm => vm.AccessMethod);
            SnapViewModelBindingDescription.Add(v => v.AccessMethodState, vm => vm.AccessMethodState);
            SnapViewModelBindingDescription.Add(v => v.ScanningUpLevelViewModel, vm => vm.ScanningUpLevelViewModel);
            SnapViewModelBindingDescription.Add(v => v.NotificationViewModel, vm => vm.NotificationViewModel);
            SnapViewModelBindingDescription.Add(v => v.CopyToViewModel, vm => vm.CopyToViewModel);
            SnapViewModelBindingDescription.Add(v => v.ScanGroupEditorViewModel, vm => vm.ScanGroupEditorViewModel);
            SnapViewModelBindingDescription.Add(v => v.VocabPlannerModeViewModel, vm => vm.VocabPlannerModeViewModel);

            SnapLayoutBindingDescription = new();
            SnapLayoutBindingDescription.Add(v => v.EditorHeight, vm => vm.EditorHeight);
        }
        #endregion

        #region Accessibility Zoom
        /// <summary>
        /// Always allows zooming, whatever the visual or bounds.
        /// </summary>
        public bool CanAccessZoom(Visual visual, BritezaRect visualLocalBounds)
        {
            return true;
        }

        /// <summary>
        /// Builds a composition overlay once and reuses it: a container on top of this view's
        /// visual holds a sprite for the background and a redirect visual that mirrors the target.
        /// Later calls only retarget the redirect visual.
        /// </summary>
        public void StartAccessZoom(Visual visual, BritezaRect visualLocalBounds, Color? backgroundColor = null)
        {
	        if (visual is null)
                return;

			// Hides any zoom already running, because _zoomVisual is passed as the visual to
			// cancel.
			CancelAccessZoom(_zoomVisual);

            if (_rootVisual is null)
            {
                _rootVisual = this.AttachVisual();
            }

            if (_zoomContainerVisual is null)
            {
                // Create the container as well as the visuals that show the visual and its background color
                _zoomContainerVisual = Composition.Compositor.CreateContainerVisual();
                // Both children are inserted at the bottom, so the redirect visual ends up last
                // and the sprite first. The retarget branch relies on that by taking LastOrDefault
                // as the RedirectVisual, and the background step relies on it by taking
                // FirstOrDefault as the sprite.
                _zoomContainerVisual.Children.InsertAtBottom(Composition.Compositor.CreateRedirectVisual(visual));
                _zoomContainerVisual.Children.InsertAtBottom(Composition.Compositor.CreateSpriteVisual());
                _rootVisual.Children.InsertAtTop(_zoomContainerVisual);
            }
            else
            {
                (_zoomContainerVisual.Children.LastOrDefault() as RedirectVisual).Source = visual;
            }
            _zoomVisual = visual;

            // Calculate the container view's frame along with its scale
            BritezaRect zoomRect = AccessZoomHelper.GetSafeZoomRect(new BritezaRect(0, 0, (float)ActualWidth, (float)ActualHeight), visualLocalBounds, out var scale);
            _zoomContainerVisual.SetFrame(zoomRect);

            // Adjust the container's scale to zoom the visual
            Matrix4x4 matrix = Matrix4x4.CreateScale(scale);
            _zoomContainerVisual.TransformMatrix = matrix;
            // Adjust the background's scale so that it backs the same portion of the UI as what is zoomed if it was at scale = 1
            if (_zoomContainerVisual.Children.FirstOrDefault() is SpriteVisual bgVisual)
            {
                // The sprite is scaled by 1/scale so that, after the container's own scale, it
                // covers exactly the frame. For example, with scale 2 and a 400 by 300 frame, the
                // sprite is 400 by 300 locally, shrinks to 200 by 150, and is scaled back up to
                // 400 by 300 on screen.
                var bgMatrix = Matrix4x4.CreateScale(1 / scale);
                bgVisual.TransformMatrix = bgMatrix;
                bgVisual.SetFrame(new BritezaRect(0, 0, zoomRect.Width, zoomRect.Height));
                // When no colour is given the background is transparent, so only the mirrored
                // visual is seen.
                bgVisual.Brush = Composition.Compositor.CreateColorBrush(backgroundColor ?? Colors.Transparent);
            }

            _zoomContainerVisual.IsVisible = true;
        }

        /// <summary>
        /// A cancel for a visual other than the one being zoomed is ignored, so one element cannot
        /// end another's zoom. The container stays in place, hidden, for the next StartAccessZoom.
        /// </summary>
        public void CancelAccessZoom(Visual visual)
        {
            // Cancel only if the zoom is started for the requested visual
            if (_zoomContainerVisual is null || _zoomVisual is null || _zoomVisual != visual)
                return;

            _zoomContainerVisual.IsVisible = false;
            _zoomVisual = null;
        }
        #endregion

        #region Focusable Elements State Save/Restore

        /// <summary>
        /// Each call opens a new nesting level, even when there is nothing to disable, so it always
        /// needs a matching ReEnableTabStops. Controls already disabled at a lower level are
        /// excluded, so every control is recorded under exactly one level.
        /// </summary>
        private void DisableTabStops()
        {
            _tabLevel++;

            var tabStopControls = this.GetTabStopControls();
            if (!tabStopControls.Any()) return;

            var allModified = _modifiedTabStopChildren.SelectMany(kvp => kvp.Value).ToList();
            // Except yields a sequence that is stored as is under the new level and enumerated
            // again both here and in ReEnableTabStops.
            var tabStopControlsToChange = tabStopControls.Except(allModified);

            _modifiedTabStopChildren.Add(_tabLevel, tabStopControlsToChange);

            foreach (var element in tabStopControlsToChange)
            {
                element.IsTabStop = false;
            }
        }

        /// <summary>
        /// Restores only the controls recorded at the current level, then closes that level, so
        /// overlays must be closed in reverse order of opening. A level with no entry, because
        /// DisableTabStops found nothing, is just closed.
        /// </summary>
        private void ReEnableTabStops()
        {
            if (!_modifiedTabStopChildren.ContainsKey(_tabLevel))
            {
                _tabLevel--;
                return;
            }
            foreach (var element in _modifiedTabStopChildren[_tabLevel])
            {
                element.IsTabStop = true;
            }
            _modifiedTabStopChildren.Remove(_tabLevel);
            _tabLevel--;
        }
        #endregion

        /// <summary>
        /// The callback is kept for the Draw handler. Invalidate forces a redraw, and that redraw
        /// paints the overlay and starts the fade-out.
        /// </summary>
        public void ShowSearchHighlightAnimation(Func<ICanvasResourceCreator, CanvasGeometry> createCutOutGeometry)
        {
            _searchHighlightCutoutCallback = createCutOutGeometry;
            _searchHighlightCanvas.Visibility = Visibility.Visible;
            _searchHighlightCanvas.Invalidate();
        }

        /// <summary>
        /// Clearing the callback matters: a later Draw with no callback takes the clearing path
        /// instead of painting.
        /// </summary>
        public void ClearSearchHighlight()
        {
            _searchHighlightCutoutCallback = null;
            _searchHighlightFadeOutStoryboard?.Stop();
            _searchHighlightCanvas.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// SnapLayout is written before it is read: WindowRect and EditorVisibilityState are set
        /// from this pass, so the rectangles read next match the current size. Only children
        /// actually in Children are measured, which is how hidden editor panels are skipped.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var snapLayout = ViewModel.SnapLayout;
            snapLayout.WindowRect = new BritezaRect(0.0f, 0.0f, (float)availableSize.Width, (float)availableSize.Height);
            snapLayout.EditorVisibilityState = _editorVisibilityState;

            var topBarRect = snapLayout.TopBarRect.ToWRect().FullExtent();
            var editorPanelRect = snapLayout.EditorRect.ToWRect().FullExtent();
            var sidePanelRect = snapLayout.RightEditorBarRect.ToWRect().FullExtent();
            var pageSetRect = snapLayout.PageSetRect.ToWRect().FullExtent();

            if (IsChild(_topBarView))
                _topBarView.Measure(new(topBarRect.Width, topBarRect.Height));

            if (IsChild(_pageSetView))
                _pageSetView.Measure(new(pageSetRect.Width, pageSetRect.Height));

            if (IsChild(_editorPanelView))
                _editorPanelView.Measure(new(editorPanelRect.Width, editorPanelRect.Height));

            if (IsChild(_editorSidePanelView))
                _editorSidePanelView.Measure(new(sidePanelRect.Width, sidePanelRect.Height));

            // The labels may use all the width to the left of the side panel. For example, a 1200
            // wide window with a 100 wide side panel allows 1100.
            if (IsChild(_editorSidePanelLabelsView))
                _editorSidePanelLabelsView.Measure(new(availableSize.Width - sidePanelRect.Width,
                    sidePanelRect.Height));

            // Full-window overlays and every open dialog are measured with the whole available
            // size. The panel itself always asks for exactly the space it was offered.
            if (IsChild(_copyToView))
                _copyToView.Measure(availableSize);

            if (IsChild(_scanGroupEditorView))
                _scanGroupEditorView.Measure(availableSize);

            if (IsChild(_vocabPlannerModeView))
                _vocabPlannerModeView.Measure(availableSize);

            if (IsChild(_newUserWizardView))
                _newUserWizardView.Measure(availableSize);

            if (IsChild(_guidedWalkthroughView))
                _guidedWalkthroughView.Measure(availableSize);
            
            if (IsChild(_whiteboardEditorView))
                _whiteboardEditorView.Measure(availableSize);
            
            if (IsChild(_scanningUpLevelView))
                _scanningUpLevelView.Measure(availableSize);

            foreach (var dialog in _openDialogs)
            {
                dialog.Measure(availableSize);
            }

            if (IsChild(_notificationCanvas))
                _notificationCanvas.Measure(availableSize);

            if (IsChild(_searchHighlightCanvas))
                _searchHighlightCanvas.Measure(availableSize);

            if (IsChild(_inputFilterWindow))
                _inputFilterWindow.Measure(availableSize);

            return availableSize;
        }

        /// <summary>
        /// Places each child in the rectangle SnapLayout computed during measure, and stretches
        /// overlays and dialogs over the full window.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var snapLayout = ViewModel.SnapLayout;

            // arrange top bar
            var topBarRect = snapLayout.TopBarRect.ToWRect().FullExtent();
            if (IsChild(_topBarView))
                _topBarView.Arrange(topBarRect);

            // arrange editor panel
            var editorPanelRect = snapLayout.EditorRect.ToWRect().FullExtent();
            if (IsChild(_pageSetView))
                _pageSetView.Arrange(snapLayout.PageSetRect.ToWRect().FullExtent());
            if (IsChild(_editorPanelView))
                _editorPanelView.Arrange(editorPanelRect);

            // arrange side panel
            var sidePanelRect = snapLayout.RightEditorBarRect.ToWRect().FullExtent();
            if (IsChild(_editorSidePanelView))
                _editorSidePanelView.Arrange(sidePanelRect);

            // arrange side panel label if present
            if (IsChild(_editorSidePanelLabelsView))
                _editorSidePanelLabelsView.Arrange(new(sidePanelRect.Left -
                                                       _editorSidePanelLabelsView.DesiredSize.Width, sidePanelRect.Top,
                    _editorSidePanelLabelsView.DesiredSize.Width,
                    sidePanelRect.Height));

            // Arrange dialogs
            var fullRect = new global::Windows.Foundation.Rect(0, 0, finalSize.Width, finalSize.Height);
            if (IsChild(_copyToView))
                _copyToView.Arrange(fullRect);

            if (IsChild(_scanGroupEditorView))
                _scanGroupEditorView.Arrange(fullRect);

            if (IsChild(_vocabPlannerModeView))
                _vocabPlannerModeView.Arrange(fullRect);

            if (IsChild(_newUserWizardView))
                _newUserWizardView.Arrange(fullRect);

            if (IsChild(_guidedWalkthroughView))
                _guidedWalkthroughView.Arrange(fullRect);
            
            if (IsChild(_whiteboardEditorView))
                _whiteboardEditorView.Arrange(fullRect);
            
            if (IsChild(_scanningUpLevelView))
                _scanningUpLevelView.Arrange(fullRect);
            
            foreach (var dialog in _openDialogs)
            {
                dialog.Arrange(fullRect);
            }

            if (IsChild(_notificationCanvas))
                _notificationCanvas.Arrange(fullRect);

            if (IsChild(_searchHighlightCanvas))
                _searchHighlightCanvas.Arrange(fullRect);

            if (IsChild(_inputFilterWindow))
                _inputFilterWindow.Arrange(fullRect);

            // LayoutSettled is set only after the current layout pass has finished, by a
            // low-priority callback, which pairs with the EditorVisibilityState setter clearing
            // it.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                ViewModel.LayoutSettled = true;
            });

            return finalSize;
        }

        /// <summary>
        /// Both are invalidated because some changes only alter SnapLayout's rectangles, and
        /// arrange must pick up the new positions as well as the new sizes.
        /// </summary>
        private void InvalidateLayout()
        {
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Does nothing unless something other than the window root has focus and the keyboard
        /// really covers part of the window. Focus inside the editor panel shrinks the layout; any
        /// other focus slides the whole window content up instead.
        /// </summary>
        void OnInputPaneShowing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            if (!TryGetFocusedElement(out UIElement focus) || args.OccludedRect.Height == 0)
                return;

            var snapLayout = ViewModel?.SnapLayout;

            if (focus?.FindAncestor<EditorPanelView>() is not null && snapLayout is not null)
            {
                // Recording the keyboard height in SnapLayout lets the layout make room for it,
                // and setting EnsuredFocusedElementInView tells the system not to scroll the
                // content on its own.
                snapLayout.BottomAttachedKeyboardHeight = (float)args.OccludedRect.Height;
                args.EnsuredFocusedElementInView = true;
                InvalidateLayout();
            }
            else
            {
                var focusRect = (focus as FrameworkElement)?.ToApplicationRect().ToWRect() ?? global::Windows.Foundation.Rect.Empty;
                var focusBottom = focusRect.Bottom;
                var keyboardTop = args.OccludedRect.Top;
                // Shifts the content up by how far the focused element's bottom extends past the
                // keyboard's top. For example, a focus bottom of 700 and a keyboard top of 500
                // gives Y = -200, while a keyboard top of 750 leaves Y at 0.
                this.SnapWindow.Content.RenderTransform = (new TranslateTransform() { X = 0, Y = keyboardTop > focusBottom ? 0 : -(focusBottom - keyboardTop) });
            }
        }

        /// <summary>
        /// Undoes both paths of OnInputPaneShowing unconditionally: the translation is reset and
        /// the recorded keyboard height returns to zero.
        /// </summary>
        void OnInputPaneHiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            this.SnapWindow.Content.RenderTransform = ( new TranslateTransform() { X = 0, Y = 0 });

            if (ViewModel?.SnapLayout != null)
            {
                ViewModel.SnapLayout.BottomAttachedKeyboardHeight = 0;
                InvalidateLayout();
            }
        }

        private void InitializeNotificationCanvas()
        {
            // Hit testing is off for the canvas, so neither it nor the notifications on it ever
            // take pointer input from the views below.
            _notificationCanvas = new() { IsHitTestVisible = false };
            Canvas.SetZIndex(_notificationCanvas, NotificationCanvasZIndex);
            Children.Add(_notificationCanvas);
        }

        /// <summary>
        /// The canvas starts collapsed and above the editor panels; it only becomes visible through
        /// ShowSearchHighlightAnimation.
        /// </summary>
        private void InitializeSearchHighlightCanvas()
        {
            _searchHighlightCanvas = new();
            _searchHighlightCanvas.IsHitTestVisible = false;
            _searchHighlightCanvas.Draw += OnSearchHighlightCanvasDraw;
            _searchHighlightCanvas.Visibility = Visibility.Collapsed;
            Canvas.SetZIndex(_searchHighlightCanvas, SearchHighlightCanvasZIndex);
            Children.Add(_searchHighlightCanvas);

            _searchHighlightFadeOutStoryboard = new Storyboard();
            Storyboard.SetTarget(_searchHighlightFadeOutStoryboard, _searchHighlightCanvas);
            Storyboard.SetTargetProperty(_searchHighlightFadeOutStoryboard, "Opacity");
            // The fade keeps opacity at 1 for the first second, then falls linearly to 0 by the
            // third second.
            DoubleAnimationUsingKeyFrames fadeOutAnimation = new()
            {
                Duration = System.TimeSpan.FromSeconds(3)
            };
            fadeOutAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame() { Value = 1, KeyTime = KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(0)) });
            fadeOutAnimation.KeyFrames.Add(new DiscreteDoubleKeyFrame() { Value = 1, KeyTime = KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(1)) });
            fadeOutAnimation.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(System.TimeSpan.FromSeconds(3)) });
            _searchHighlightFadeOutStoryboard.Children.Add(fadeOutAnimation);
        }

        /// <summary>
        /// With no callback, a redraw collapses the canvas instead of painting. Otherwise it fills
        /// the whole view except the cut-out shape, using the Exclude combine, and then starts the
        /// fade.
        /// </summary>
        private void OnSearchHighlightCanvasDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            if (_searchHighlightCutoutCallback is null)
            {
                ClearSearchHighlight();
                return;
            }

            using var backgroundGeometry = CanvasGeometry.CreateRectangle(sender.Device, 0, 0, (float)ActualWidth, (float)ActualHeight);
            // The callback is called once to test for null and again to build the cut-out, so it
            // must be able to return a geometry more than once for the same device.
            if (_searchHighlightCutoutCallback(sender.Device) is null) return;
            using var searchGeometry = backgroundGeometry.CombineWith(_searchHighlightCutoutCallback(sender.Device), System.Numerics.Matrix3x2.Identity, CanvasGeometryCombine.Exclude);

            args.DrawingSession.FillGeometry(searchGeometry, OverlayColor);
            _searchHighlightFadeOutStoryboard.Begin();
        }

        private bool _filterInput = false;

        /// <summary>
        /// Adds or removes a transparent Grid that sits above content and dialogs but below
        /// notifications, so it receives every pointer event while switch or reactive input is
        /// active. The null checks make a repeated call with the same value a no-op.
        /// </summary>
        private void FilterInput(bool filterInput)
        {
            _filterInput = filterInput;
            if (!_filterInput && _inputFilterWindow is not null)
            {
                Children.Remove(_inputFilterWindow);
                _inputFilterWindow.PointerPressed -= _inputFilterWindow_PointerPressed;
                _inputFilterWindow.PointerReleased -= _inputFilterWindow_PointerReleased;
                _inputFilterWindow.PointerMoved -= _inputFilterWindow_PointerMoved;
                _inputFilterWindow.PointerExited -= _inputFilterWindow_PointerExited;
                _inputFilterWindow.PointerCanceled -= _inputFilterWindow_PointerCancelled;
                _inputFilterWindow = null;
            }
            else if (filterInput && _inputFilterWindow is null)
            {
                _inputFilterWindow = new();
                Canvas.SetZIndex(_inputFilterWindow, InputFilterWindowZIndex);
                _inputFilterWindow.IsHitTestVisible = true;
                _inputFilterWindow.PointerPressed += _inputFilterWindow_PointerPressed;
                _inputFilterWindow.PointerReleased += _inputFilterWindow_PointerReleased;
                _inputFilterWindow.PointerMoved += _inputFilterWindow_PointerMoved;
                _inputFilterWindow.PointerExited += _inputFilterWindow_PointerExited;
                _inputFilterWindow.PointerCanceled += _inputFilterWindow_PointerCancelled;
                // A transparent brush, unlike no brush, makes the whole grid area hit-testable in
                // XAML.
                _inputFilterWindow.Background = new SolidColorBrush(Colors.Transparent);
                Children.Add(_inputFilterWindow);
            }
        }

        /// <summary>
        /// A cancelled pointer ends any caregiver-button press, passing the point in the button's
        /// own coordinates and ignoring whether it was handled, then cancels the reactive access
        /// method.
        /// </summary>
        private void _inputFilterWindow_PointerCancelled(object sender, PointerRoutedEventArgs e)
        {
            if (!IsPrimaryPointer(e)) return;
            _pressedCaregiverAccessibleButton?.OnCaregiverAccessiblePointerReleased(TranslatePointerPoint(e.GetCurrentPoint(this).Position, _pressedCaregiverAccessibleButton.AccessibilitySelectable), out _);
            _pressedCaregiverAccessibleButton = null;
            ReactiveAccessMethod?.Cancel();
            e.Handled = true;
        }

        /// <summary>
        /// A caregiver-button press always ends on exit, but the access method is cancelled only
        /// when the pointer is in contact or is a mouse. A hovering pen or touch that leaves
        /// without contact does not cancel.
        /// </summary>
        private void _inputFilterWindow_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            if (!IsPrimaryPointer(e)) return;

            _pressedCaregiverAccessibleButton?.OnCaregiverAccessiblePointerReleased(
                TranslatePointerPoint(e.GetCurrentPoint(this).Position,
                    _pressedCaregiverAccessibleButton.AccessibilitySelectable), out _);
            _pressedCaregiverAccessibleButton = null;

            if (e.Pointer.IsInContact || (!e.Pointer.IsInContact && e.Pointer.PointerDeviceType == PointerDeviceType.Mouse))
            {
                ReactiveAccessMethod?.Cancel();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Only the primary pointer drives selection; extra touch points are ignored and left
        /// unhandled.
        /// </summary>
        private void _inputFilterWindow_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            if (!IsPrimaryPointer(e))
                return;
            Intercept(e, InputEvent.PointerPressed);
            e.Handled = true;
        }

        private void _inputFilterWindow_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (!IsPrimaryPointer(e)) return;

            var newPt = e.GetCurrentPoint(this).Position;

            // Moves are forwarded only when the position changed, so repeated events at the same
            // point do not reach the access method.
            if (newPt != _prevPointerMovePoint)
            {
                Intercept(e, InputEvent.PointerMoved);
                _prevPointerMovePoint = newPt;
            }
            e.Handled = true;
        }

        private void _inputFilterWindow_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            if (!IsPrimaryPointer(e)) return;

            Intercept(e, InputEvent.PointerReleased);
            e.Handled = true;
        }

        /// <summary>
        /// Routes filtered pointer input in a fixed order: a pressed caregiver button gets its move
        /// or release, then caregiver-accessible targets are handled directly, then the pointer may
        /// act as a switch, and finally the reactive access method gets the target. The target may
        /// be null.
        /// </summary>
        private void Intercept(PointerRoutedEventArgs args, InputEvent inputEvent)
        {
            if (ReactiveAccessMethod is null && !_pointerIsSwitch)
                return;

            var pointerPoint = args.GetCurrentPoint(this).Position;
            var handled = false;

            // The button keeps getting moves and the release even when the pointer has left it; on
            // release, handled reports whether the button dealt with it, which decides below
            // whether the item is also selected.
            if (_pressedCaregiverAccessibleButton is not null)
            {
                if (inputEvent == InputEvent.PointerMoved)
                {
                    _pressedCaregiverAccessibleButton?.OnCaregiverAccessiblePointerMoved(
                        TranslatePointerPoint(pointerPoint, _pressedCaregiverAccessibleButton.AccessibilitySelectable));
                }
                else if (inputEvent == InputEvent.PointerReleased)
                {
                    _pressedCaregiverAccessibleButton?.OnCaregiverAccessiblePointerReleased(
                        TranslatePointerPoint(pointerPoint, _pressedCaregiverAccessibleButton.AccessibilitySelectable), out handled);
                }
            }

            var reactiveAccessible = HitTest(this, pointerPoint);
            var filtered = reactiveAccessible?.AccessibilitySelectable;

            // Caregiver-accessible items act like ordinary buttons. They are pressed and released
            // directly, bypassing switch and access-method handling.
            if (filtered is not null && filtered.CaregiverAccessible)
            {

                // Selection needs the press and release on the same caregiver-accessible item. For
                // example, pressing item A and releasing on A selects A, but releasing on another
                // caregiver item B falls through to the general handling with B.
                if (inputEvent == InputEvent.PointerReleased && filtered == _pressedSelectableItem)
                {
                    _pressedSelectableItem = null;
                    _pressedCaregiverAccessibleButton = null;
                    if (!handled) filtered.AccessibilitySelect(false);
                    return;
                }

                if (inputEvent == InputEvent.PointerPressed)
                {
                    _pressedSelectableItem = filtered;
                    // The hit result is kept as a button only when it is an AccessibleButton;
                    // other caregiver-accessible items are selected on release without pointer
                    // callbacks.
                    _pressedCaregiverAccessibleButton = reactiveAccessible as AccessibleButton;
                    _pressedCaregiverAccessibleButton?.OnCaregiverAccessiblePointerPressed(
                        TranslatePointerPoint(pointerPoint, _pressedCaregiverAccessibleButton?.AccessibilitySelectable));
                    return;
                }
            }

            // A release on anything other than the matching caregiver item ends the caregiver
            // press here.
            if (inputEvent == InputEvent.PointerReleased)
            {
                _pressedCaregiverAccessibleButton = null;
            }
            
            // When a mouse button maps to a configured switch, the switch event replaces the
            // access-method call for this event.
            if(MaybeHandlePointerAsSwitch(args))
                return;
            
            if (inputEvent == InputEvent.PointerPressed)
                ReactiveAccessMethod?.Press(filtered);
            else if (inputEvent == InputEvent.PointerMoved)
                ReactiveAccessMethod?.Move(filtered);
            else if (inputEvent == InputEvent.PointerReleased)
                ReactiveAccessMethod?.Release(filtered);
        }

        /// <summary>
        /// Walks children from the last in Children to the first and returns the first
        /// IReactiveAccessible under the point. It asks IReactiveAccessibleHost children, then
        /// recurses into descendants. Collapsed and non-hit-testable elements are skipped, and the
        /// point is always transformed from this view's coordinates.
        /// </summary>
        private IReactiveAccessible HitTest(DependencyObject parent, global::Windows.Foundation.Point pt)
        {
            for (int i = VisualTreeHelper.GetChildrenCount(parent) - 1; i >= 0; i--)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (child is null) continue;
                if (!child.IsHitTestVisible || child.Visibility == Visibility.Collapsed) continue;

                var ptTr = TransformToVisual(child).TransformPoint(pt);

                // The bounds test includes the edges, so a point exactly on a child's right or
                // bottom edge still counts as inside it.
                if (ptTr.X < 0) continue;
                if (ptTr.Y < 0) continue;
                if (ptTr.X > child.ActualWidth) continue;
                if (ptTr.Y > child.ActualHeight) continue;

                if (child is IReactiveAccessible accessible)
                {
                    return accessible;
                }

                if (child is IReactiveAccessibleHost host)
                {
                    var hit = host.HitTest(ptTr.ToBritezaPoint());
                    if (hit is not null)
                        return hit;
                }

                var hitTest = HitTest(child, pt);
                if (hitTest is not null)
                    return hitTest;

                // When the point lands inside the top dialog but nothing in it is accessible, the
                // search stops there, so elements beneath an open modal can never be hit.
                if (child == CurrentDialog)
                    return null;
            }
            return null;
        }

        private bool IsPrimaryPointer(PointerRoutedEventArgs e)
        {
            return e.GetCurrentPoint(this).Properties.IsPrimary;
        }

        /// <summary>
        /// Only the horizontal centring of the current notification depends on size; its vertical
        /// position is driven by the show and hide animations.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateNotificationPosition();
        }

        private bool HasFocusedElement()
        {
            return TryGetFocusedElement(out _);
        }

        /// <summary>
        /// Focus on the window's root content counts as no focus, so key and character events then
        /// go to the keyboard service.
        /// </summary>
        private bool TryGetFocusedElement(out UIElement focus)
        {
            focus = FocusManager.GetFocusedElement(XamlRoot) as UIElement;

            if (focus is null || focus == this.SnapWindow.Content)
            {
                return false;
            }

            return true;
        }

        private void SnapView_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // A press outside both the side panel and its labels clears the labels' view model,
            // and through the binding that starts the labels' dismiss animation. Otherwise the
            // press goes to the vocab planner view if one is shown.
            if (EditorSidePanelLabelsViewModel is not null &&
                !_editorSidePanelView.HitTest(e) && !_editorSidePanelLabelsView.HitTest(e))
            {
                ViewModel.EditorSidePanelLabelsViewModel = null;
            }
            else if (_vocabPlannerModeView is not null)
            {
                _vocabPlannerModeView.OnOwnerViewPointerPressed(sender, e);
            }
        }

        /// <summary>
        /// Only a press of GibbonGazeAudioJackVirtualKey does anything, and only when an
        /// IAudioJackStateHandler is registered; releases are ignored.
        /// </summary>
        private static void MaybeHandleHardwareKey(VirtualKey key, bool press)
        {
            if (key == GibbonGazeAudioJackVirtualKey && press &&
                CoreIoc.Provider.TryResolve<IAudioJackStateHandler>(out var handler))
            {
                handler.HandleAudioJackEvent();
            }
        }

        /// <summary>
        /// Installs switch key bindings while the access method is in LogOn or Calibrating state
        /// and removes them otherwise, then adds or removes the input filter to match. Because
        /// existing bindings are kept while the primary switch is registered, switch-setting
        /// changes only apply after the state leaves and re-enters those states.
        /// </summary>
        private void ConfigureForAccessibility()
        {
            // Return if the core data is not fully initialized
            if (ViewModel?.User is null)
                return;

            var pointerIsSwitch = false;
            // This reads the access method's own State, not the AccessMethodState property stored
            // above.
            if (AccessMethod is { State: AccessMethodState.LogOn or AccessMethodState.Calibrating })
            {
                if (!_hotKeys.TryGetValue(PrimarySwitchId, out _))
                {
                    var accessMethodType = AccessMethod.Type;
                    switch (accessMethodType)
                    {
                        // Scanning always binds the primary switch, and binds the secondary only
                        // for two-switch scanning; gaze selection and mouse dwell bind the primary
                        // only when their activation uses a switch.
                        case AccessMethodType.Scanning:
                            // Set primary switch alone
                            AddSwitch(PrimarySwitchId, GetVirtualKeysForId(PrimarySwitchId, VirtualKeysFromHotKey(ViewModel.User.Settings.ScanningSwitch1Input), accessMethodType));

                            // Set secondary switch also if scanning mode is set as Two switch
                            if (ViewModel.User.Settings.ScanningScanType == BasicAccess.ScanType.TwoSwitch)
                            {
                                AddSwitch(SecondarySwitchId, GetVirtualKeysForId(SecondarySwitchId, VirtualKeysFromHotKey(ViewModel.User.Settings.ScanningSwitch2Input), accessMethodType));
                            }

                            break;
                        case AccessMethodType.GazeSelection:
                            if (ViewModel.User.Settings.GazeSelectionActivationMethod == BasicAccess.GazeSelectionActivationMethod.Switch)
                            {
                                AddSwitch(PrimarySwitchId, GetVirtualKeysForId(PrimarySwitchId, VirtualKeysFromHotKey(ViewModel.User.Settings.GazeSelectionSwitchInput), accessMethodType));
                            }

                            break;
                        case AccessMethodType.MouseDwell:
                            if (ViewModel.User.Settings.MouseDwellSelectType == BasicAccess.MouseDwellSelectType.Switch)
                            {
                                AddSwitch(PrimarySwitchId, GetVirtualKeysForId(PrimarySwitchId, VirtualKeysFromHotKey(ViewModel.User.Settings.MouseDwellSwitchInput), accessMethodType));
                            }

                            break;
                    }
                }

                // The filter is needed when a mouse or screen switch is bound, or when the access
                // method reacts to pointer input itself.
                pointerIsSwitch = _pointerIsSwitch || AccessMethod is IReactiveAccessMethod;
            }
            else
            {
                RemoveSwitch(PrimarySwitchId);
                RemoveSwitch(SecondarySwitchId);

            }
            FilterInput(pointerIsSwitch);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate id; this is avoided because adds happen only after
        /// the primary id was found absent, and both ids are always removed together.
        /// </summary>
        private void AddSwitch(int id, IEnumerable<VirtualKey> virtualKeys)
        {
            _hotKeys.Add(id, virtualKeys);
            _pointerIsSwitch = HasPointerSwitch();
        }

        private void RemoveSwitch(int id)
        {
            _hotKeys.Remove(id);
            _pointerIsSwitch = HasPointerSwitch();
        }

        /// <summary>
        /// Switch ids are the values sent to SwitchHandler.OnSwitchEvent.
        /// </summary>
        private const int PrimarySwitchId = 1;
        private const int SecondarySwitchId = 2;

        /// <summary>
        /// The three mouse and screen key values are fed to ExecuteSwitchCommand by
        /// MaybeHandlePointerAsSwitch when pointer buttons change. The others are added to every
        /// primary or secondary switch by GetVirtualKeysForId.
        /// </summary>
        private const VirtualKey RightMouseSwitchVirtualKey = (VirtualKey)0x85;
        private const VirtualKey LeftMouseSwitchVirtualKey = (VirtualKey)0x86;
        private const VirtualKey ScreenSwitchVirtualKey = (VirtualKey)0x87;
        private const VirtualKey ISeriesSwitch1VirtualKey = (VirtualKey)0x7c;
        private const VirtualKey ISeriesSwitch2VirtualKey = (VirtualKey)0x7d;
        private const VirtualKey GibbonSwitch1VirtualKey = (VirtualKey)0x81;
        private const VirtualKey GibbonSwitch2VirtualKey = (VirtualKey)0x82;
        private const VirtualKey GibbonGazeAudioJackVirtualKey = (VirtualKey)0x7e;
        /// <summary>
        /// Lazy iterator: the user's keys first, then two fixed keys for the switch id. For
        /// example, primary with Space yields Space, GibbonSwitch1VirtualKey and
        /// ISeriesSwitch1VirtualKey. The sequence is stored unevaluated in _hotKeys and rebuilt on
        /// each enumeration.
        /// </summary>
        private IEnumerable<VirtualKey> GetVirtualKeysForId(int id, IEnumerable<VirtualKey> accessMethodList, AccessMethodType accessMethodType)
        {
            foreach (var key in accessMethodList)
            {
                yield return key;
            }

            if (id == PrimarySwitchId)
            {
                yield return GibbonSwitch1VirtualKey;
                yield return ISeriesSwitch1VirtualKey;
            }
            else if (id == SecondarySwitchId)
            {
                yield return GibbonSwitch2VirtualKey;
                yield return ISeriesSwitch2VirtualKey;
            }
        }

        /// <summary>
        /// Every switch whose key list contains the key fires, so a key bound to both switches
        /// sends two events. The return value tells callers whether the key was consumed as a
        /// switch; with no access method nothing fires.
        /// </summary>
        private bool ExecuteSwitchCommand(VirtualKey vk, bool pressed)
        {
            if (_accessMethod is null)
                return false;

            var switches = new List<SwitchInfo>();

            foreach (var keyValuePair in _hotKeys)
            {
                foreach (VirtualKey virtualKey in keyValuePair.Value)
                {
                    if (virtualKey == vk)
                    {
                        switches.Add(new SwitchInfo(keyValuePair.Key, pressed));
                    }
                }
            }

            foreach (var sw in switches)
            {
                SwitchHandler.OnSwitchEvent(sw.Id, sw.Pressed);
            }

            return switches.Count > 0;
        }

        /// <summary>
        /// Used to cache _pointerIsSwitch whenever switches change, so pointer handling knows
        /// whether a filter grid is needed.
        /// </summary>
        private bool HasPointerSwitch()
        {
            foreach (var keyValuePair in _hotKeys)
            {
                foreach (VirtualKey virtualKey in keyValuePair.Value)
                {
                    if (virtualKey is ScreenSwitchVirtualKey or LeftMouseSwitchVirtualKey or RightMouseSwitchVirtualKey)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool HasScreenSwitch()
        {
           foreach (var keyValuePair in _hotKeys)
            {
                foreach (VirtualKey virtualKey in keyValuePair.Value)
                {
                    if (virtualKey is ScreenSwitchVirtualKey)
                    {
                        return true;
                    }
                }
            }

            return false;

        }
        
        /// <summary>
        /// Left-button changes map to the screen switch key if any switch has it, otherwise to the
        /// left-mouse key, so with a screen switch configured a left-mouse binding is never
        /// reached. Right-button changes map to the right-mouse key, and all other pointer updates
        /// return false.
        /// </summary>
        private bool MaybeHandlePointerAsSwitch(PointerRoutedEventArgs e)
        {
            var properties = e.GetCurrentPoint(this).Properties;

            if (properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed ||
                properties.PointerUpdateKind == PointerUpdateKind.LeftButtonReleased)
            {
                return ExecuteSwitchCommand(HasScreenSwitch() ? ScreenSwitchVirtualKey : LeftMouseSwitchVirtualKey, properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed);
            }

            if (properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed ||
                properties.PointerUpdateKind == PointerUpdateKind.RightButtonReleased)
            {
                return ExecuteSwitchCommand(RightMouseSwitchVirtualKey, properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed);
            }

            return false;
        }

        /// <summary>
        /// Digit hot keys bind both the top-row and numeric-keypad keys. Any unlisted value maps to
        /// VirtualKey.Cancel, the same value WindowKeyDown uses to mean no key is pressed.
        /// </summary>
        private static IEnumerable<VirtualKey> VirtualKeysFromHotKey(SwitchHotKey hotkey)
        {
            var keys = new List<VirtualKey>();

            switch (hotkey)
            {
                case SwitchHotKey.UpArrow:
                    keys.Add(VirtualKey.Up);
                    break;
                case SwitchHotKey.DownArrow:
                    keys.Add(VirtualKey.Down);
                    break;
                case SwitchHotKey.LeftArrow:
                    keys.Add(VirtualKey.Left);
                    break;
                case SwitchHotKey.RightArrow:
                    keys.Add(VirtualKey.Right);
                    break;
                case SwitchHotKey.Tab:
                    keys.Add(VirtualKey.Tab);
                    break;
                case SwitchHotKey.Space:
                    keys.Add(VirtualKey.Space);
                    break;
                case SwitchHotKey.Enter:
                    keys.Add(VirtualKey.Enter);
                    break;
                case SwitchHotKey.Zero:
                    keys.Add(VirtualKey.Number0);
                    keys.Add(VirtualKey.NumberPad0);
                    break;
                case SwitchHotKey.One:
                    keys.Add(VirtualKey.Number1);
                    keys.Add(VirtualKey.NumberPad1);
                    break;
                case SwitchHotKey.Two:
                    keys.Add(VirtualKey.Number2);
                    keys.Add(VirtualKey.NumberPad2);
                    break;
                case SwitchHotKey.Three:
                    keys.Add(VirtualKey.Number3);
                    keys.Add(VirtualKey.NumberPad3);
                    break;
                case SwitchHotKey.Four:
                    keys.Add(VirtualKey.Number4);
                    keys.Add(VirtualKey.NumberPad4);
                    break;
                case SwitchHotKey.Five:
                    keys.Add(VirtualKey.Number5);
                    keys.Add(VirtualKey.NumberPad5);
                    break;
                case SwitchHotKey.Six:
                    keys.Add(VirtualKey.Number6);
                    keys.Add(VirtualKey.NumberPad6);
                    break;
                case SwitchHotKey.Seven:
                    keys.Add(VirtualKey.Number7);
                    keys.Add(VirtualKey.NumberPad7);
                    break;
                case SwitchHotKey.Eight:
                    keys.Add(VirtualKey.Number8);
                    keys.Add(VirtualKey.NumberPad8);
                    break;
                case SwitchHotKey.Nine:
                    keys.Add(VirtualKey.Number9);
                    keys.Add(VirtualKey.NumberPad9);
                    break;
                case SwitchHotKey.Screen:
                    keys.Add(ScreenSwitchVirtualKey);
                    break;
                case SwitchHotKey.LeftMouseButton:
                    keys.Add(LeftMouseSwitchVirtualKey);
                    break;
                case SwitchHotKey.RightMouseButton:
                    keys.Add(RightMouseSwitchVirtualKey);
                    break;
                default:
                    keys.Add(VirtualKey.Cancel);
                    break;
            }
            return keys;
        }

        /// <summary>
        /// Shrinks the rectangle to fit, then shifts it inside the larger one. For example, (900,
        /// 700, 200, 150) in (0, 0, 1000, 800) moves to X 800 and Y 650. The else branches catch a
        /// rectangle starting left of or above the larger one and snap it to that edge.
        /// </summary>
        private static global::Windows.Foundation.Rect ValidateAccessibilityMenuRect(global::Windows.Foundation.Rect smaller, global::Windows.Foundation.Rect larger)
        {
            if (smaller.Width > larger.Width)
            {
                smaller.Width = larger.Width;
            }

            if (smaller.Height > larger.Height)
            {
                smaller.Height = larger.Height;
            }

            if (smaller.Right > larger.Right)
            {
                smaller.X = larger.Right - smaller.Width;
            }
            else if (smaller.Right < (larger.Left + smaller.Width))
            {
                smaller.X = larger.Left;
            }

            if (smaller.Bottom > larger.Bottom)
            {
                smaller.Y = larger.Bottom - smaller.Height;
            }
            else if (smaller.Bottom < (larger.Top + smaller.Height))
            {
                smaller.Y = larger.Top;
            }

            return smaller;
        }

        #region IDisposable
        /// <summary>
        /// Undoes the subscriptions from the constructor and OnLoaded, disposes both binding
        /// contexts so setters stop firing, and detaches the input filter and the child views it
        /// still holds.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Loaded -= OnLoaded;
                Unloaded -= OnUnLoaded;

                if (_subscribedInputPane is not null)
                {
                    _subscribedInputPane.Showing -= OnInputPaneShowing;
                    _subscribedInputPane.Hiding -= OnInputPaneHiding;
                    _subscribedInputPane = null;
                }

                _appEventService.UnRegisterApplicationEventHandler(this);
                
                _viewModelBinding?.Dispose();
                _viewModelBinding = null;

                _layoutBinding?.Dispose();
                _layoutBinding = null;

                if (_inputFilterWindow is not null)
                {
                    Children.Remove(_inputFilterWindow);
                    _inputFilterWindow.PointerPressed -= _inputFilterWindow_PointerPressed;
                    _inputFilterWindow.PointerReleased -= _inputFilterWindow_PointerReleased;
                    _inputFilterWindow.PointerMoved -= _inputFilterWindow_PointerMoved;
                    _inputFilterWindow.PointerExited -= _inputFilterWindow_PointerExited;
                    _inputFilterWindow = null;
                }


                if (_topBarView is not null)
                {
                    Children.Remove(_topBarView);
                    _topBarView.Dispose();
                    _topBarView = null;
                }

                if (_pageSetView is not null)
                {
                    Children.Remove(_pageSetView);
                    _pageSetView.Dispose();
                    _pageSetView = null;
                }

                if (_editorPanelView is not null)
                {
                    Children.Remove(_editorPanelView);
                    _editorPanelView.Dispose();
                    _editorPanelView = null;
                }

                if (_searchHighlightCanvas is not null)
                {
                    Children.Remove(_searchHighlightCanvas);
                    _searchHighlightCanvas.Draw -= OnSearchHighlightCanvasDraw;
                    _searchHighlightCanvas = null;
                }

                if (_editorSidePanelView is not null)
                {
                    Children.Remove(_editorSidePanelView);
                    _editorSidePanelView = null;
                }

                if (_editorSidePanelLabelsView is not null)
                {
                    Children.Remove(_editorSidePanelLabelsView);
                    _editorSidePanelLabelsView.Dispose();
                    _editorSidePanelLabelsView = null;
                }

                if (_copyToView is not null)
                {
                    _copyToView.Dispose();
                    _copyToView = null;
                }

                if (_scanGroupEditorView is not null)
                {
                    _scanGroupEditorView?.Dispose();
                    _scanGroupEditorView = null;
                }

                _currentNotificationView?.Dispose();
                _currentNotificationView = null;

                _dialogPresenter.OnShowDialog -= OnShowDialog;
                _dialogPresenter.OnCloseTopDialog -= OnCloseTopDialog;

                SizeChanged -= OnSizeChanged;

                this.DataContextHandler?.Dispose();
            }
        }

        /// <summary>
        /// The finalizer is suppressed even though the class declares none; the call has no effect
        /// then.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDataContextHandlerOwner

        /// <summary>
        /// Assigned the view model in OnLoaded; HandleNewDataContext is called through this owner
        /// interface.
        /// </summary>
        public DataContextHandler DataContextHandler { get; }

        /// <summary>
        /// Old bindings are disposed first so the setters stop hearing from the previous view
        /// model. ViewModel must not be null here, because its SnapLayout is read directly.
        /// </summary>
        public void HandleNewDataContext()
        {
            _viewModelBinding?.Dispose();
            _viewModelBinding = new(this, ViewModel, SnapViewModelBindingDescription, true);

            _layoutBinding?.Dispose();
            _layoutBinding = new(this, ViewModel.SnapLayout, SnapLayoutBindingDescription, true);
        }

        #endregion

        #region ISnapWindowRoot

        public SnapWindow SnapWindow { get; }

        /// <summary>
        /// Exposes the same SnapWindow through the general window-root interface.
        /// </summary>
        public Microsoft.UI.Xaml.Window Window => SnapWindow;

        #endregion

        #region IUINotificationDisplayManager

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool CanDisplayNotifications
        {
            get => _canDisplayNotifications;

            private set
            {
                _canDisplayNotifications = value;
                OnPropertyChanged(nameof(CanDisplayNotifications));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Storyboard _searchHighlightFadeOutStoryboard;
        private Func<ICanvasResourceCreator, CanvasGeometry> _searchHighlightCutoutCallback;

        /// <summary>
        /// Higher values draw above lower ones: content and CopyTo views (default 0), editor 500,
        /// search highlight 1000, side panels 1001 and 1002, wizard 1003, walkthrough 1004, dialogs
        /// 1500, up-level 1501, input filter 2000, notifications 3001.
        /// </summary>
        private const int NotificationCanvasZIndex = 3001;
        private const int InputFilterWindowZIndex = 2000;
        private const int ScanningUpLevelViewZIndex = 1501;
        private const int DialogRootZIndex = 1500;
        private const int GuidedWalkthroughZIndex = 1004;
        private const int NewUserWizardZIndex = 1003;
        private const int SidePanelViewZIndex = 1002;
        private const int SidePanelLabelsViewZIndex = 1001;
        private const int SearchHighlightCanvasZIndex = 1000;
        private const int EditorZIndex = 500;
        private const int ContentZIndex = 0;

        private static IScopedDispatcher _scopedDispatcher;
        private static IKeyboardService _keyboardService;
        private static ILogger _logger;
        private static ISwitchHandler _switchHandler;
        private static PowerUserSettings _powerUserSettings;

        /// <summary>
        /// Open dialogs, with the active one on top; the stack order matches the order in which
        /// they were added to Children.
        /// </summary>
        private readonly Stack<DialogContainer> _openDialogs = new();
        private static readonly Color OverlayColor = Color.FromArgb(0xB4, 0, 0, 0);
        /// <summary>
        /// The slide time used by both the show and hide notification animations.
        /// </summary>
        private static readonly Duration NotificationAnimationTime = new(TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// Every notification is 300 wide and at least 100 tall; the height also sets how far above
        /// the top edge it hides.
        /// </summary>
        private static readonly global::Windows.Foundation.Size NotificationSize =
            new global::Windows.Foundation.Size(300, 100);
        private NotificationView _currentNotificationView;
        private bool _canDisplayNotifications = true;

        private readonly IApplicationEventService _appEventService;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly ICompositionOwner _compositionOwner;
        private readonly Dictionary<int, IEnumerable<VirtualKey>> _hotKeys;
        private IAccessMethod _accessMethod;
        private AccessMethodState _accessMethodState;
        private CopyToView _copyToView;
        private float? _editorHeight;
        private EditorPanelView _editorPanelView;
        private EditorSidePanelLabelsView _editorSidePanelLabelsView;
        private EditorSidePanelView _editorSidePanelView;
        private EditorVisibilityState _editorVisibilityState;
        private IEyeControlWrapper _eyeControlWrapper;
        private GuidedWalkthroughView _guidedWalkthroughView;
        /// <summary>
        /// Holds a high surrogate between two CharacterReceived calls until its low surrogate
        /// arrives.
        /// </summary>
        private char? _highSurrogate;
        private Grid _inputFilterWindow;
        /// <summary>
        /// Shared across KeyDown, CharacterReceived and KeyUp: while set, the key's events are kept
        /// from the keyboard service. KeyUp clears it at the end.
        /// </summary>
        private bool _keyHandledAsSwitch;
        private SimpleOneWayBindingContext<SnapView, ISnapLayout> _layoutBinding;
        private NewUserWizardView _newUserWizardView;
        private Canvas _notificationCanvas;
        private NotificationViewModel _notificationViewModel;
        private PageSetView _pageSetView;
        /// <summary>
        /// Cached result of HasPointerSwitch, refreshed by AddSwitch and RemoveSwitch.
        /// </summary>
        private bool _pointerIsSwitch;
        /// <summary>
        /// The caregiver button that received the last filtered press, and the selectable item it
        /// belongs to; both are cleared on release, exit or cancel.
        /// </summary>
        private AccessibleButton _pressedCaregiverAccessibleButton;
        private IAccessibilitySelectable _pressedSelectableItem;
        private global::Windows.Foundation.Point _prevPointerMovePoint;
        private ContainerVisual _rootVisual;
        private ScanGroupEditorView _scanGroupEditorView;
        private AccessibleButton _scanningUpLevelView;
        private CanvasControl _searchHighlightCanvas;
        private InputPane _subscribedInputPane;
        /// <summary>
        /// Current nesting depth of DisableTabStops calls; keys of _modifiedTabStopChildren are
        /// levels from 1 up to this.
        /// </summary>
        private int _tabLevel;
        private TopBarView _topBarView;
        private SimpleOneWayBindingContext<SnapView, SnapViewModel> _viewModelBinding;
        private VocabPlannerModeView _vocabPlannerModeView;
        private WhiteboardEditorView _whiteboardEditorView;
        private ContainerVisual _zoomContainerVisual;
        private Visual _zoomVisual;
        private Dictionary<int, IEnumerable<Control>> _modifiedTabStopChildren = new();
        /// <summary>
        /// Tracks only the most recent key down; Cancel means no key is pressed.
        /// </summary>
        private VirtualKey _pressedKey = VirtualKey.Cancel;
        #endregion

        /// <summary>
        /// Adapts a WinUI key event to the keyboard service. Repeat is true only for a key already
        /// down that is not being released, and Menu is added to the modifiers when Alt is down.
        /// </summary>
        private struct WindowKeyEvent : IKeyEvent
        {
            public WindowKeyEvent(KeyRoutedEventArgs args)
            {
                Key = Utils.MapKey(args.Key);
                Modifiers = Utils.GetKeyState() | (args.KeyStatus.IsMenuKeyDown ? KeyModifier.Menu : 0);
                Repeat = args.KeyStatus.WasKeyDown && !args.KeyStatus.IsKeyReleased;
            }

            public KeyCode Key { get; }

            public KeyModifier Modifiers { get; }

            public bool Repeat { get; }
        }

        /// <summary>
        /// Adapts a character event; Character is built from the full code point, so characters
        /// outside the BMP arrive as one two-char string.
        /// </summary>
        private struct WindowCharacterEvent : ICharacterEvent
        {
            public WindowCharacterEvent(CharacterReceivedRoutedEventArgs args, int utf32Char)
            {
                Character = char.ConvertFromUtf32(utf32Char);
                Modifiers = Utils.GetKeyState() | (args.KeyStatus.IsMenuKeyDown ? KeyModifier.Menu : 0);
                Repeat = args.KeyStatus.WasKeyDown;
                Printable = IsPrintableCharacter(utf32Char);
            }

            public string Character { get; }

            public KeyModifier Modifiers { get; }

            public bool Repeat { get; }

            public bool Printable { get; }


            /// <summary>
            /// Only the C0 control range 0 to 0x1F and 0x7F count as non-printable; every other
            /// value, including all non-ASCII code points, is treated as printable.
            /// </summary>
            private static bool IsPrintableCharacter(int utf32Char)
            {
                const int Max7BitAsciiValue = 0x7F;
                const int MaxControlCharacterValue = 0x1F;

                var isPrintable = true;

                if ((utf32Char >= 0 && utf32Char <= MaxControlCharacterValue) ||
                    utf32Char == Max7BitAsciiValue)
                {
                    isPrintable = false;
                }

                return isPrintable;
            }
        }

        /// <summary>
        /// A switch fires once per press: while the same key stays down, repeated KeyDowns skip
        /// this block. _keyHandledAsSwitch keeps its value, so repeats of a switch key still stay
        /// away from the keyboard service.
        /// </summary>
        public void WindowKeyDown(KeyRoutedEventArgs args)
        {
            if (_pressedKey != args.Key)
            {
                _pressedKey = args.Key;
                _keyHandledAsSwitch = ExecuteSwitchCommand(args.Key, true);

                if (!_keyHandledAsSwitch)
                {
                    MaybeHandleHardwareKey(args.Key, true);
                }

                // Handled is set only on the first KeyDown of a press, so later repeats are left
                // as they arrive.
                args.Handled = _keyHandledAsSwitch;
            }

            // The keyboard service only sees keys when nothing in the XAML tree has focus, so a
            // focused text box keeps its own input.
            if (!HasFocusedElement() && !_keyHandledAsSwitch)
            {
                KeyboardService.KeyDown(new WindowKeyEvent(args));
            }
        }

        /// <summary>
        /// Any key up while a key is tracked sends the release for the key that came up and resets
        /// the tracker. If two keys overlap, the first release ends the tracking.
        /// </summary>
        public void WindowKeyUp(KeyRoutedEventArgs args)
        {
            if (_pressedKey != VirtualKey.Cancel)
            {
                _pressedKey = VirtualKey.Cancel;
                _keyHandledAsSwitch = ExecuteSwitchCommand(args.Key, false);
                if (!_keyHandledAsSwitch)
                {
                    MaybeHandleHardwareKey(args.Key, false);
                }

                args.Handled = _keyHandledAsSwitch;
            }


            if (!HasFocusedElement() && !_keyHandledAsSwitch)
            {
                KeyboardService.KeyUp(new WindowKeyEvent(args));
            }

            // Cleared after the key up so the next key starts fresh; characters for a key arrive
            // between its down and up, while this flag still holds.
            _keyHandledAsSwitch = false;
        }

        /// <summary>
        /// Joins UTF-16 surrogate halves into one code point before building the event. For
        /// example, 0xD83D then 0xDE00 gives 0x1F600. A lone low surrogate, or a low that does not
        /// pair with the stored high, is dropped.
        /// </summary>
        public void WindowCharacterReceived(CharacterReceivedRoutedEventArgs args)
        {
            var c = args.Character;
            
            // if this is the high-surrogate part of a surrogate pair, keep it
            // for next time, and don't process anything yet
            if (Char.IsHighSurrogate(c))
            {
                _highSurrogate = c;
                return;
            }

            int utf32Char;
            if (Char.IsLowSurrogate(c))
            {
                // if we don't have a high surrogate in memory, this is a malformed
                // sequence so ignore it
                if (_highSurrogate == null)
                {
                    return;
                }

                // otherwise, get the unicode character from these two surrogates
                var lowSurrogate = c;
                if (!Char.IsSurrogatePair((char)_highSurrogate, lowSurrogate))
                {
                    // if this isn't a valid surrogate pair, forget our memory of the high
                    //   char and drop this one
                    _highSurrogate = null;
                    return;
                }
                
                utf32Char = Char.ConvertToUtf32((char)_highSurrogate, lowSurrogate);
                _highSurrogate = null;
            }
            else
            {
                // if we believe this is the BMP (only 16 bits) then this
                //   code will be sufficient
                utf32Char = args.Character;
            }

            var e = new WindowCharacterEvent(args, utf32Char);

            // Characters follow the same focus and switch rules as key events, but the power-user
            // hot key check below runs regardless of both.
            if (!HasFocusedElement() && !_keyHandledAsSwitch)
            {
                KeyboardService.CharacterReceived(e);
            }

            TryHandlePowerUserHotKey(e, utf32Char);
        }

        public Task OnAppDidBecomeActive()
        {
            // when app activated from sleep, backgrounded state, the BottomAttachedKeyboardHeight remains and the app
            // doesn't act normal with the keyboard, when the keyboard is not visible, BottomAttachedKeyboardHeight should be 0
            if (ViewModel?.SnapLayout?.BottomAttachedKeyboardHeight > 0)
            {
                // Asks the input pane for this window directly; the reset happens only when the
                // pane reports that it is no longer visible.
                InputPane inputPane = InputPaneInterop.GetForWindow(WindowNative.GetWindowHandle(this.SnapWindow));
                if (inputPane != null)
                {
                    if (!inputPane.Visible)
                    {
                        ViewModel.SnapLayout.BottomAttachedKeyboardHeight = 0f;
                        InvalidateLayout();
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing needs to be done when the app is about to go inactive.
        /// </summary>
        public Task OnAppWillResignActive()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Power-user shortcuts work only with Ctrl and Shift held, power user enabled and a page
        /// set loaded. Code 14 toggles button navigation, and 6 or 7 steps the grid dimension down
        /// or up; any exception is swallowed.
        /// </summary>
        private void TryHandlePowerUserHotKey(ICharacterEvent args, int utf32Char)
        {
            try
            {
                var user = PageSetViewModel?.PageSet?.User;
                var powerUserEnabled = PowerUserSettings.IsEnabled;
                if (user is null
                    || !powerUserEnabled)
                {
                    return;
                }

                var pageSet = user.PageSet;
                if (pageSet is null)
                {
                    return;
                }

                var withCtrlShift = args.Modifiers.HasFlag(KeyModifier.Control) && args.Modifiers.HasFlag(KeyModifier.Shift);
                if (!withCtrlShift)
                {
                    //only check if user has ctrl & shift
                    return;
                }

                bool match = false;
                if (utf32Char == 14)
                {
                    var settings = user.Settings;
                    if (settings is not null)
                    {
                        settings.UseButtonNavigation = !settings.UseButtonNavigation;
                    }
                    match = true;
                }

                if (utf32Char is 6 or 7)
                {
                    var ascending = utf32Char == 7;

                    var currentPage = pageSet.Navigator?.CurrentPage;
                    if (currentPage is not null)
                    {
                        // Only layouts whose button-navigation setting matches the user's are
                        // eligible, sorted by grid dimension in the requested direction.
                        var sortedLayouts = currentPage.PageLayouts.Select(pl => pl.PageLayoutSetting).Where(pls => pls.UseButtonNavigation == user.Settings.UseButtonNavigation).ToList();
                        var resortedLayouts = ascending
                            ? sortedLayouts.OrderBy(pls => pls.GridDimension).ToList() 
                            : sortedLayouts.OrderByDescending(pls => pls.GridDimension).ToList();
                        // Picks the first dimension strictly past the current one and wraps to the
                        // start of the sorted list when none exists. For example, with 3, 4 and 6
                        // and current 6, ascending finds nothing and falls back to 3.
                        var gridDimensionToUse = resortedLayouts.FirstOrDefault(pls => pls.GridDimension.CompareTo(currentPage.CurrentLayout.PageLayoutSetting.GridDimension) == (ascending ? 1 : -1));
                        if (gridDimensionToUse.Equals(default(PageLayoutSetting)))
                        {
                            gridDimensionToUse = resortedLayouts.First();
                        }
                        pageSet.GridDimension = gridDimensionToUse.GridDimension;
                    }
                    match = true;
                }

                // After a matching shortcut in edit mode, the editor panel is collapsed if it was
                // expanded.
                if (match && pageSet.Mode == PageSetMode.Edit)
                {
                    var editorPanelViewModel = CoreIoc.Provider.Resolve<SnapViewModel>()?.EditorPanelViewModel;
                    if (editorPanelViewModel is not null && !editorPanelViewModel.Collapsed)
                    {
                        editorPanelViewModel.ToggleCollapsedCommand.Execute();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }


        /// <summary>
        /// The view starts centred and just above the top edge. For example, a 1000 wide view gives
        /// left (1000 - 300) / 2 = 350 and top -100, and ShowNotificationView then slides it down.
        /// </summary>
        private NotificationView InitializeNotificationView()
        {
            var notificationView = new NotificationView(NotificationViewModel)
            {
                Width = NotificationSize.Width,
                MinHeight = NotificationSize.Height
            };

            var notificationOffScreenPosition = GetNotificationOffScreenPosition();
            Canvas.SetLeft(notificationView, notificationOffScreenPosition.X);
            Canvas.SetTop(notificationView, notificationOffScreenPosition.Y);

            _notificationCanvas.Children.Add(notificationView);
            return notificationView;
        }

        /// <summary>
        /// Animates Canvas.Top from -100 to 0 over the notification animation time; a new
        /// storyboard is created for every show.
        /// </summary>
        private void ShowNotificationView(NotificationView notificationView)
        {
            var showNotificationFrame = new Storyboard();
            var showNotificationDoubleAnimation = new DoubleAnimation
            {
                From = -NotificationSize.Height,
                To = 0,
                Duration = NotificationAnimationTime
            };

            Storyboard.SetTarget(showNotificationDoubleAnimation, notificationView);
            Storyboard.SetTargetProperty(showNotificationFrame, "(Canvas.Top)");

            showNotificationFrame.Children.Add(showNotificationDoubleAnimation);
            showNotificationFrame.Begin();
        }

        /// <summary>
        /// Slides the view back above the top edge; only the Completed handler removes it from the
        /// canvas and disposes it.
        /// </summary>
        private void HideNotificationView(NotificationView notificationView)
        {
            var hideNotificationFrame = new Storyboard();

            var hideNotificationDoubleAnimation = new DoubleAnimation
            {
                From = 0,
                To = -NotificationSize.Height,
                Duration = NotificationAnimationTime
            };

            hideNotificationFrame.Completed += (sender, e) => DestroyNotificationView(notificationView);

            Storyboard.SetTarget(hideNotificationDoubleAnimation, notificationView);
            Storyboard.SetTargetProperty(hideNotificationFrame, "(Canvas.Top)");

            hideNotificationFrame.Children.Add(hideNotificationDoubleAnimation);
            hideNotificationFrame.Begin();
        }

        private void DestroyNotificationView(NotificationView notificationView)
        {
            _notificationCanvas.Children.Remove(notificationView);
            notificationView.Dispose();
        }

        private global::Windows.Foundation.Point GetNotificationOffScreenPosition()
        {
            var notificationCanvasLeft = (ActualWidth - NotificationSize.Width) / 2;

            return new(notificationCanvasLeft, -NotificationSize.Height);
        }

        /// <summary>
        /// Re-centres horizontally after a resize; the vertical position is left to the running
        /// animations.
        /// </summary>
        private void UpdateNotificationPosition()
        {
            if (_currentNotificationView is not null)
            {
                var notificationCanvasLeft = (ActualWidth - NotificationSize.Width) / 2;
                Canvas.SetLeft(_currentNotificationView, notificationCanvasLeft);
            }
        }
        
        /// <summary>
        /// Assigning DataContext builds the bindings, and dialog, size and input-pane subscriptions
        /// are made on each load. Hit testing and AppLoaded wait for a low-priority callback so the
        /// first layout can run first.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.DataContextHandler.DataContext = ViewModel;
            
            _dialogPresenter.OnShowDialog += OnShowDialog;
            _dialogPresenter.OnCloseTopDialog += OnCloseTopDialog;
            SizeChanged += OnSizeChanged;

            _subscribedInputPane = InputPaneInterop.GetForWindow(WindowNative.GetWindowHandle(this.SnapWindow));
            if (_subscribedInputPane != null)
            {
                _subscribedInputPane.Showing += OnInputPaneShowing;
                _subscribedInputPane.Hiding += OnInputPaneHiding;
            }

            UpdateNotificationPosition();
            
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                IsHitTestVisible = true;
                
                // This ViewModel attribute is used to initiate updating UI for app UI elements when enough data is available
                if (ViewModel is not null)
                {
                    // If the window has not been activated yet, AppLoaded is deferred to the first
                    // activation that is not a deactivation, and the handler removes itself then.
                    if(SnapWindow.IsActivated is false)
                    {
                        void onActivated(object sender, WindowActivatedEventArgs args)
                        {
                            if (args.WindowActivationState != WindowActivationState.Deactivated)
                            {
                                if (sender is SnapWindow snapWindow)
                                {
                                    snapWindow.Activated -= onActivated;
                                }

                                ViewModel.AppLoaded = true;
                            }
                        }

                        SnapWindow.Activated += onActivated;
                        
                        Logger.LogTrace("Waiting for core window activated event before informing SnapViewModel of AppLoaded");
                        return;
                    }

                    ViewModel.AppLoaded = true;
                }
                

            });

        }

        /// <summary>
        /// Only the input pane subscription and AppLoaded are undone here; the dialog and size
        /// handlers stay until Dispose.
        /// </summary>
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            if (_subscribedInputPane != null)
            {
                _subscribedInputPane.Showing -= OnInputPaneShowing;
                _subscribedInputPane.Hiding -= OnInputPaneHiding;
                _subscribedInputPane = null;
            }

            ViewModel.AppLoaded = false;
        }
        
        /// <summary>
        /// Child views may exist while detached, as the editor panels do when hidden, so layout
        /// code checks membership instead of just testing for null.
        /// </summary>
        private bool IsChild(UIElement child)
        {
            return child is not null && Children.Contains(child);
        }
        
        #region DialogBackground

        /// <summary>
        /// Full-window panel holding one dialog. It dims the background only while it is the top
        /// dialog, places the dialog from a position callback or stretches it over the window, and
        /// closes it when the user taps outside the dialog and soft dismiss is allowed.
        /// </summary>
        private class DialogContainer : Panel, IDisposable
        {
            private readonly Func<bool> _canSoftDismissCallback;
            private readonly Func<Briteza.DataStructures.BritezaPoint> _dialogPositionCallback;
            private readonly FrameworkElement _dialogView;
            private readonly ModalViewModel _dialogViewModel;
            private readonly bool _dimBackground;
            private readonly UIElement _rootElement;

            private DialogContainer()
            {
            }

            /// <summary>
            /// Plain DialogInfo yields no positioned info, so the dialog fills the container, dims
            /// and cannot be soft-dismissed; positioned and popover infos supply a position
            /// callback, a dim flag and a soft-dismiss callback.
            /// </summary>
            public DialogContainer(DialogInfo dialogInfo, UIElement rootElement)
            {
                _dialogViewModel = dialogInfo.Dialog;
                _dialogView = FactoryDialog(dialogInfo); 
                var positionedDialogInfo = GetPositionedDialogInfo(dialogInfo, _dialogView, this);
                _dimBackground = (positionedDialogInfo as DimmableDialogInfo)?.DimBackground ?? true;
                _dialogPositionCallback = positionedDialogInfo?.GetDialogPositionCallback;
                _canSoftDismissCallback = (positionedDialogInfo as DialogInfo)?.CanSoftDismissCallback;
                _rootElement = rootElement;

                Children.Add(_dialogView);

                Tapped += OnTapped; 
            }

            #region IDisposable

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            /// <summary>
            /// Clearing the background when another dialog opens on top keeps stacked dialogs from
            /// darkening the screen more with each level.
            /// </summary>
            public void WillResignTop()
            {
                Background = new SolidColorBrush(Colors.Transparent);
            }

            public void WillBecomeTop()
            {
                Background = _dimBackground
                    ? new SolidColorBrush(Color.FromArgb(0x99, 0x00, 0x00, 0x00))
                    : new SolidColorBrush(Colors.Transparent);
            }

            public void DidBecomeTop()
            {
            }

            public void DidResignTop()
            {
            }

            /// <summary>
            /// The dialog view may use the full container size; positioned dialogs are then placed
            /// at their own desired size in ArrangeOverride.
            /// </summary>
            protected override global::Windows.Foundation.Size MeasureOverride(global::Windows.Foundation.Size availableSize)
            {
                _dialogView.Measure(availableSize);
                return availableSize;
            }

            protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
            {
                // A position callback is evaluated on every arrange, so popovers follow their
                // source as it moves or resizes.
                var fullRect = _dialogPositionCallback is null
                    ? new global::Windows.Foundation.Rect(new global::Windows.Foundation.Point(0.0f, 0.0f), finalSize)
                    : new global::Windows.Foundation.Rect(_dialogPositionCallback().ToWPoint(), _dialogView.DesiredSize);

                _dialogView.Arrange(fullRect);
                return finalSize;
            }

            /// <summary>
            /// Closes with ModalResult.Ok only when soft dismiss is allowed and the tap hits
            /// nothing inside the dialog view. The tap point is taken relative to the root element
            /// because element hit testing works in root coordinates.
            /// </summary>
            private void OnTapped(object sender, TappedRoutedEventArgs tappedRoutedEventArgs)
            {
                if (_dialogViewModel is not null && _canSoftDismissCallback is not null)
                {
                    var canSoftDismiss = _canSoftDismissCallback();
                    if (!canSoftDismiss)
                    {
                        return;
                    }

                    var allElements = VisualTreeHelper.FindElementsInHostCoordinates(tappedRoutedEventArgs.GetPosition(_rootElement), _dialogView, true).ToList();
                    if (!allElements.Any())
                    {
                        _dialogViewModel.Close(ModalResult.Ok);
                    }
                }
            }

            private void Dispose(bool disposing)
            {
                if (!disposing)
                {
                    return;
                }

                _dialogView?.DisposeIfDisposable();
            }

            /// <summary>
            /// The random-access wizard check comes first, so a view model matching both wizard
            /// bases gets RandomAccessWizardDialogView. Other views are found from the view-model
            /// type, or from the actual type for command-parameter editors, and built through a
            /// constructor that takes the view model.
            /// </summary>
            private static FrameworkElement FactoryDialog(DialogInfo dialogInfo)
            {
                FrameworkElement result = null;
                var viewModel = dialogInfo.Dialog;
                if (viewModel is RandomAccessWizardViewModelBase randomAccessWizardVm)
                {
                    result = (FrameworkElement)Activator.CreateInstance(typeof(RandomAccessWizardDialogView), randomAccessWizardVm);
                }
                else if (dialogInfo.Dialog is WizardViewModelBase wizardVm)
                {
                    result = (FrameworkElement)Activator.CreateInstance(typeof(WizardDialogView), wizardVm);
                }
                else
                {
                    Type dialogType;
                    if (viewModel is ICommandParametersEditorViewModel commandViewModel)
                    {
                        dialogType = PanelLoadingViewHelper.GetViewTypeFromViewModelType(commandViewModel.ActualViewModelType);
                    }
                    else
                    {
                        dialogType = PanelLoadingViewHelper.GetViewTypeFromViewModel(viewModel);
                    }

                    result = (FrameworkElement)Activator.CreateInstance(dialogType, viewModel);
                }

                if (result is not null)
                {
                    result.FlowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection.ToFlowDirection();
                }
                
                return result;
            }
            
            private static PositionedDialogInfo GetPositionedDialogInfo(DialogInfo dialogInfo, FrameworkElement dialogView,
                DialogContainer container)
            {
                if (dialogInfo is PositionedDialogInfo positioned)
                {
                    return positioned;
                }

                if (dialogInfo is PopoverDialogInfo popoverDialogInfo)
                {
                    return ConvertPopoverToPositioned(popoverDialogInfo, dialogView, container);
                }

                return null;
            }

            /// <summary>
            /// The returned position callback captures the dialog view and container, so the
            /// popover is positioned from their current desired sizes each time arrange runs.
            /// </summary>
            private static PositionedDialogInfo ConvertPopoverToPositioned(PopoverDialogInfo popoverDialogInfo,
                FrameworkElement dialogView, DialogContainer container)
            {
                if (popoverDialogInfo is null || popoverDialogInfo.GetDialogSourceCallback is null)
                {
                    return null;
                }

                var positionedDialogInfo = new PositionedDialogInfo(
                    popoverDialogInfo.Dialog,
                    () => GetPopoverPosition(popoverDialogInfo, dialogView, container),
                    popoverDialogInfo.CanSoftDismissCallback,
                    popoverDialogInfo.DimBackground
                );
                return positionedDialogInfo;
            }

            private static Briteza.DataStructures.BritezaPoint GetPopoverPosition(PopoverDialogInfo popoverDialogInfo,
                FrameworkElement dialogView,
                DialogContainer container)
            {
                var source = popoverDialogInfo.GetDialogSourceCallback();
                var sourceView = source.SourceView is FrameworkElement element ? element : container;

                // An empty source rect with a non-zero origin becomes a 1 by 1 rect at that point,
                // and one at the origin means the whole source view; without a usable source view
                // the container itself is the source.
                var britezaSourceRect =
                    source.SourceRect.Width == 0 || source.SourceRect.Height == 0
                        ? source.SourceRect.Left != 0 || source.SourceRect.Top != 0
                            ? new BritezaRect(source.SourceRect.Left, source.SourceRect.Top, 1, 1)
                            : new BritezaRect(0, 0, (float)sourceView.ActualWidth, (float)sourceView.ActualHeight)
                        : source.SourceRect;


                var sourceRect = sourceView.ToElementRect(britezaSourceRect, container);
                var containerRect = new BritezaRect(new BritezaPoint(0, 0), container.DesiredSize.ToBritezaSize());

                var dialogSize = dialogView.DesiredSize.ToBritezaSize();

                var position = CalculatePosition(containerRect, sourceRect, dialogSize);
                return position;
            }

            /// <summary>
            /// Tries below, then left, then right, then above, taking the first side with enough
            /// room, and falls back to below. For example, in 1000 by 800 with a source from x 600
            /// to its bottom at 700 and a 300 by 200 dialog, below fails and left places it at x
            /// 300.
            /// </summary>
            private static Briteza.DataStructures.BritezaPoint CalculatePosition(BritezaRect containerRect, BritezaRect sourceRect,
                BritezaSize dialogSize)
            {
                if (containerRect.Bottom - sourceRect.Bottom >= dialogSize.Height)
                {
                    // first we try below
                    return CalculatePositionBelow(containerRect, sourceRect, dialogSize);
                }

                if (sourceRect.Left - containerRect.Left >= dialogSize.Width)
                {
                    // second we try left
                    return CalculatePositionLeft(containerRect, sourceRect, dialogSize);
                }

                if (containerRect.Right - sourceRect.Right >= dialogSize.Width)
                {
                    // third we try right
                    return CalculatePositionRight(containerRect, sourceRect, dialogSize);
                }

                if (sourceRect.Top - containerRect.Top >= dialogSize.Height)
                {
                    // forth we try above
                    return CalculatePositionAbove(containerRect, sourceRect, dialogSize);
                }

                // lastly we will try below
                return CalculatePositionBelow(containerRect, sourceRect, dialogSize);
            }

            private static Briteza.DataStructures.BritezaPoint CalculatePositionBelow(BritezaRect containerRect,
                BritezaRect sourceRect,
                BritezaSize dialogSize)
            {
                var top = sourceRect.Bottom;
                var left = CalculateXPosition(containerRect, sourceRect, dialogSize);
                return new BritezaPoint(left, top);
            }

            private static Briteza.DataStructures.BritezaPoint CalculatePositionLeft(BritezaRect containerRect, BritezaRect sourceRect,
                BritezaSize dialogSize)
            {
                var left = sourceRect.Left - dialogSize.Width;
                var top = CalculateYPosition(containerRect, sourceRect, dialogSize);
                return new BritezaPoint(left, top);
            }

            private static Briteza.DataStructures.BritezaPoint CalculatePositionRight(BritezaRect containerRect, BritezaRect sourceRect,
                BritezaSize dialogSize)
            {
                var left = sourceRect.Right;
                var top = CalculateYPosition(containerRect, sourceRect, dialogSize);
                return new BritezaPoint(left, top);
            }

            private static Briteza.DataStructures.BritezaPoint CalculatePositionAbove(BritezaRect containerRect, BritezaRect sourceRect,
                BritezaSize dialogSize)
            {
                var top = sourceRect.Top - dialogSize.Height;
                var left = CalculateXPosition(containerRect, sourceRect, dialogSize);
                return new BritezaPoint(left, top);
            }


            /// <summary>
            /// Centres the dialog on the source, then clamps it into the container. For example, a
            /// source from 900 to 1000 and a 300 wide dialog gives 800, which overflows 1000 and is
            /// clamped to 700.
            /// </summary>
            private static float CalculateXPosition(BritezaRect containerRect, BritezaRect sourceRect, BritezaSize dialogSize)
            {
                // align below center
                var left = sourceRect.Left + sourceRect.Width / 2 - dialogSize.Width / 2;

                if (left + dialogSize.Width > containerRect.Right)
                {
                    left = containerRect.Right - dialogSize.Width;
                }
                else if (left < containerRect.Left)
                {
                    left = containerRect.Left;
                }

                return left;
            }

            /// <summary>
            /// Same rule vertically: centred on the source, then pulled back inside the container's
            /// top or bottom edge.
            /// </summary>
            private static float CalculateYPosition(BritezaRect containerRect, BritezaRect sourceRect, BritezaSize dialogSize)
            {
                // align to the vertical center
                var top = sourceRect.Top + sourceRect.Height / 2 - dialogSize.Height / 2;

                if (top + dialogSize.Height > containerRect.Bottom)
                {
                    top = containerRect.Bottom - dialogSize.Height;
                }
                else if (top < containerRect.Top)
                {
                    top = containerRect.Top;
                }

                return top;
            }
        }

        #endregion

        #region Input events

        private enum InputEvent
        {
            PointerPressed,
            PointerMoved,
            PointerReleased
        }

        #endregion

        /// <summary>
        /// Each dialog disables tab stops at a new level and is added at DialogRootZIndex; equal
        /// z-index lets the newest child draw on top. The Opened notice is queued at low priority
        /// so the access method sees the dialog after layout.
        /// </summary>
        private void OnShowDialog(DialogInfo dialogInfo)
        {
            var topDialog = CurrentDialog;
            DisableTabStops();
            AccessMethod?.OnScreenModelNotification(ScreenModelNotification.AccessibleModalOpening, null);

            var newDialog = new DialogContainer(dialogInfo, XamlRoot.Content);

            topDialog?.WillResignTop();
            newDialog.WillBecomeTop();

            _openDialogs.Push(newDialog);

            Canvas.SetZIndex(newDialog, DialogRootZIndex);

            Children.Add(newDialog);

            topDialog?.DidResignTop();
            newDialog.DidBecomeTop();
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                AccessMethod?.OnScreenModelNotification(ScreenModelNotification.AccessibleModalOpened, null);
            });
        }

        /// <summary>
        /// Closing with no open dialog does nothing. Otherwise the dialog below becomes top and
        /// dims again, the closed one is removed and disposed, and its tab-stop level is restored.
        /// </summary>
        private void OnCloseTopDialog()
        {
            var closedDialog = CurrentDialog;
            if (closedDialog is null)
            {
                return;
            }
            AccessMethod?.OnScreenModelNotification(ScreenModelNotification.AccessibleModalClosing, null);

            _openDialogs.Pop();
            var shownDialog = CurrentDialog;

            closedDialog.WillResignTop();
            shownDialog?.WillBecomeTop();
            Children.Remove(closedDialog);

            closedDialog.DidResignTop();
            shownDialog?.DidBecomeTop();
            closedDialog.Dispose();

            ReEnableTabStops();
            AccessMethod?.OnScreenModelNotification(ScreenModelNotification.AccessibleModalClosed, null);
        }

        /// <summary>
        /// Shifts the point by the selectable's AccessibilityBounds origin. For example, (250, 120)
        /// on a button whose bounds start at (200, 100) becomes (50, 20); a null source leaves the
        /// point unchanged.
        /// </summary>
        private global::Windows.Foundation.Point TranslatePointerPoint(global::Windows.Foundation.Point position,
            IAccessibilitySelectable source)
        {
            if(source is null) return position;
            var x = position.X - source.AccessibilityBounds.Left;
            var y = position.Y - source.AccessibilityBounds.Top;
            return new global::Windows.Foundation.Point(x, y);
        }
    }

}
