/*
 * Draws and lays out a top bar panel whose state comes one-way from a TopBarViewModel, with each
 * bound property setter applying its value straight to the UI. The setters draw composition
 * visuals (a background and a shrinking timer bar), swap the secondary display child, fill the
 * search-target preview and start or stop storyboards. Custom measure and arrange pin the left and
 * right panels to the edges and fit the title between them. Layout and size events keep button
 * accessibility rectangles and search highlights current. Mode-change delegates hold a scoped
 * dispatcher batch open between will-change and did-change. Dispose detaches delegates and
 * handlers and releases the visuals.
 */
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using System;
using System.Collections.Generic;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media.Animation;
using System.Linq.Expressions;
using System.Numerics;
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Windows.UI;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class TopBarView : Panel, IDisposable, IDataContextHandlerOwner
    {
        /// <summary>
        /// Each pair ties a view property to a view-model property. The binding context built in
        /// HandleNewDataContext uses this table, so the setters below are where a view-model change
        /// becomes visible.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<TopBarView, TopBarViewModel> ViewModelBindingDescription = new()
        {
            { v => v.SearchTargetData, vm => vm.SearchTargetData },
            { v => v.TimerState, vm => vm.VisualTimerState },
            { v => v.BackgroundColor, vm => vm.BackgroundColor },
            { v => v.VisualTimerBackgroundColor, vm => vm.VisualTimerBackgroundColor },
            { v => v.AnimateSpeechDisabledButton, vm => vm.AnimateSpeechDisabledButton },
            { v => v.AnimateNetworkInfoButton, vm => vm.AnimateNetworkInfoButton },
            { v => v.SyncAlertStatus, vm => vm.SyncAlertStatus },
            { v => v.SecondaryDisplayViewModel, vm => vm.SecondaryDisplayViewModel },
            { v => v.SearchHighlightButtonId, vm => vm.SearchHighlightButtonId },
        };

        /// <summary>
        /// Taken from the root visual in the constructor. Every sprite, brush and animation in this
        /// class is created from it, so they all share _rootVisual's compositor.
        /// </summary>
        private readonly Compositor _compositor;
        /// <summary>
        /// Resolved during field initialization, before the constructor body runs.
        /// </summary>
        private readonly IScopedDispatcher _scopedDispatcher = CoreIoc.Provider.Resolve<IScopedDispatcher>();

        private BritezaColor _backgroundColor;
        private SpriteVisual _backgroundVisual;
        /// <summary>
        /// Non-null only between ModeWillChange and ModeDidChange, or until Dispose commits it.
        /// Repeated will-change calls reuse the same batch.
        /// </summary>
        private IScopedDispatcherBatch _modeBatch;
        private ContainerVisual _rootVisual;
        /// <summary>
        /// Only the top bar's dashboard and home search ids produce a highlight; any other value is
        /// stored but draws nothing.
        /// </summary>
        private int _searchHighlightButtonId;
        private ButtonSearchData _searchTargetData;
        private SecondaryDisplayView _secondaryDisplayView;
        private SnapView _snapView;
        private VisualTimerState _timerState;
        private SimpleOneWayBindingContext<TopBarView, TopBarViewModel> _viewModelBinding;
        private BritezaColor _visualTimerBackgroundColor;
        /// <summary>
        /// Created when the timer expires; its ticks toggle the timer label's opacity.
        /// </summary>
        private DispatcherTimer _visualTimerBlinkTimer;
        /// <summary>
        /// Exists only while a running timer has time left. OnSizeChanged checks whether it is
        /// present to decide if the bar needs rebuilding.
        /// </summary>
        private SpriteVisual _visualTimerView;

        public TopBarView(TopBarViewModel viewModel, SnapView parentView)
        {
            // Must run first, because the named elements used below (RootVisualTree, storyboards,
            // buttons) are created here.
            InitializeComponent();
            _snapView = parentView;
            SizeChanged += OnSizeChanged;
            LayoutUpdated += OnLayoutUpdated;

            // Children of this container are ordered: the background is inserted at the bottom and
            // the timer bar at the top.
            _rootVisual = RootVisualTree.AttachVisual();
            _compositor = _rootVisual.Compositor;

            // Set on the field rather than through the setter, because no timer bar exists yet to
            // animate. A null view model leaves the field null.
            _visualTimerBackgroundColor = viewModel?.VisualTimerBackgroundColor;

            Storyboard.SetTarget(SpeakingUpgradeStoryboard, SpeakingUpgradeButton);
            Storyboard.SetTarget(NetworkInfoStoryboard, NetworkInfoButton);

            // Created after the visual root and storyboard targets exist, since the bound setters
            // reached through HandleNewDataContext use them.
            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// The cast throws if DataContext holds another type and yields null when DataContext is
        /// null.
        /// </summary>
        public TopBarViewModel ViewModel => (TopBarViewModel) DataContext;

        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                // An unchanged ARGB value returns early, so re-sending the same colour does not
                // restart the fade.
                if (SnapUtils.SafeEqualityCheck(_backgroundColor, value, (a, b) => a.ARGB == b.ARGB))
                {
                    return;
                }
                
                _backgroundColor = value;
                
                // The first colour creates the visual with no animation. Later colours animate the
                // brush that already exists.
                if (_backgroundVisual is null)
                {
                    _backgroundVisual = _compositor.CreateSpriteVisual();
                    _backgroundVisual.Brush = _compositor.CreateColorBrush(_backgroundColor.ToWColor());

                    // These expression animations tie the background's Size and Offset to this
                    // panel's own visual, so it follows resizes and moves with no code in
                    // OnSizeChanged.
                    Visual panel = ElementCompositionPreview.GetElementVisual(this);
                    ExpressionAnimation sizeAnimation = _compositor.CreateExpressionAnimation("panel.Size");
                    ExpressionAnimation offsetAnimation = _compositor.CreateExpressionAnimation("panel.Offset");
                    sizeAnimation.SetReferenceParameter("panel", panel);
                    offsetAnimation.SetReferenceParameter("panel", panel);
                    _backgroundVisual.StartAnimation("Size", sizeAnimation);
                    _backgroundVisual.StartAnimation("Offset", offsetAnimation);

                    // Placed at the bottom so the timer bar, inserted at the top, draws over it.
                    _rootVisual.Children.InsertAtBottom(_backgroundVisual);
                }
                else
                {
                    // There is only a final keyframe, so the fade starts from the brush's current
                    // colour and runs linearly to the new one over 333 ms.
                    ColorKeyFrameAnimation animation = _compositor.CreateColorKeyFrameAnimation();
                    animation.InterpolationColorSpace = CompositionColorSpace.Rgb;
                    animation.InsertKeyFrame(1.0f, _backgroundColor.ToWColor(), _compositor.CreateLinearEasingFunction());
                    animation.Duration = TimeSpan.FromMilliseconds(333);
                    _backgroundVisual.Brush.StartAnimation("Color", animation);
                }
            }
        }

        public BritezaColor VisualTimerBackgroundColor
        {
            get => _visualTimerBackgroundColor;
            set
            {
                // The null-conditional compare treats two nulls as equal and returns early; null
                // against a colour counts as a change.
                if (_visualTimerBackgroundColor?.ARGB == value?.ARGB)
                {
                    return;
                }

                _visualTimerBackgroundColor = value;

                // With no timer bar, only the field is stored. StartVisualTimer reads it when it
                // next builds the bar.
                if (_visualTimerView is null)
                {
                    return;
                }

                // Keyframe 0 needs a concrete colour. It takes the brush's current colour, then
                // the new value, then black.
                global::Windows.UI.Color startColor = ((_visualTimerView.Brush as CompositionColorBrush)?.Color ?? _visualTimerBackgroundColor?.ToWColor()) ?? Microsoft.UI.Colors.Black;

                if (_visualTimerView.Brush is null)
                {
                    _visualTimerView.Brush = _compositor.CreateColorBrush();
                }

                ColorKeyFrameAnimation backgroundColorAnimation = _compositor.CreateColorKeyFrameAnimation();
                backgroundColorAnimation.Duration = TimeSpan.FromMilliseconds(333);
                backgroundColorAnimation.InsertKeyFrame(0, startColor);
                backgroundColorAnimation.InsertKeyFrame(1, value.ToNativeColor());
                _visualTimerView.Brush.StartAnimation("Color", backgroundColorAnimation);
            }
        }

        public SecondaryDisplayViewModel SecondaryDisplayViewModel
        {
            get => this.ViewModel?.SecondaryDisplayViewModel;
            set
            {
                // The old child is removed from the container before it is disposed, so the
                // container never holds a disposed view.
                if (_secondaryDisplayView is not null)
                {
                    SecondaryDisplayContainer.Children.Remove(_secondaryDisplayView);
                    
                    _secondaryDisplayView.Dispose();
                    _secondaryDisplayView = null;
                }

                // A null value only clears the old child.
                if (value is null)
                {
                    return;
                }
                
                _secondaryDisplayView = new(value);
                SecondaryDisplayContainer.Children.Add(_secondaryDisplayView);
            }
        }

        public ButtonSearchData SearchTargetData
        {
            get => _searchTargetData;
            set
            {
                _searchTargetData = value;
                
                // Null clears the image, the text and both brushes. The border thickness keeps its
                // last value.
                if (_searchTargetData is null)
                {
                    SearchTargetSmartSym.Image = null;
                    SearchTargetSmartSym.Text = null;
                    SearchTargetBorder.Background = null;
                    SearchTargetBorder.BorderBrush = null;
                    return;
                }

                SearchTargetSmartSym.Image = ViewModel.PageSetViewModel.PageSet.GetImage(_searchTargetData.PageSetImageId, _searchTargetData.LibrarySymbolId, new SqlDataImageColorProvider(ViewModel.PageSetViewModel.PageSet, _searchTargetData.SymbolColorDataId, _searchTargetData.PageSerializedSymbolPersonColors));
                SearchTargetSmartSym.Text = _searchTargetData.Label;
                // The layout is text-only when the button's own layout is TextOnly (or, if the
                // button has none, the page set's layout is), or when no image was found.
                // Otherwise the default layout is used. Example: ButtonLayout null and page set
                // TextOnly gives TextOnly even though an image exists.
                SearchTargetSmartSym.SmartSymLayout = (_searchTargetData.ButtonLayout ?? ViewModel.PageSetViewModel.PageSet.SmartSymLayout) == SmartSymLayout.TextOnly || SearchTargetSmartSym.Image is null ? SmartSymLayout.TextOnly : SmartSymDefaults.DefaultSmartSymLayout;
                SearchTargetSmartSym.TextColor = _searchTargetData.LabelColor;
                SearchTargetBorder.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(_searchTargetData.BackgroundColor.ToWColor());
                SearchTargetBorder.BorderThickness = new Thickness(_searchTargetData.BorderWidth);
                // A missing or fully transparent border colour (A == 0) reuses the background
                // brush, so the border blends into the fill while keeping its width.
                SearchTargetBorder.BorderBrush = _searchTargetData.BorderColor is null || _searchTargetData.BorderColor.A == 0 ? SearchTargetBorder.Background : new Microsoft.UI.Xaml.Media.SolidColorBrush(_searchTargetData.BorderColor.ToWColor());
            }
        }

        public BadgeAlertStatus SyncAlertStatus
        {
            get => this.ViewModel.SyncAlertStatus;
            set
            {
                // Red whenever the SyncErrorPresent flag is set, whatever other flags are set;
                // otherwise teal. Each assignment creates a new brush.
                SyncBadgeAlertIndicator.IndicatorColorBrush = value.HasFlag(BadgeAlertStatus.SyncErrorPresent) ? new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Red) : new Microsoft.UI.Xaml.Media.SolidColorBrush(BritezaColors.Teal.ToNativeColor());
            }
        }

        public bool AnimateSpeechDisabledButton
        {
            get => this.ViewModel.AnimateSpeechDisabledButton;
            set
            {
                // Stopping first means true restarts the storyboard from the beginning and false
                // leaves it stopped.
                SpeakingUpgradeStoryboard.Stop();
                
                if (value)
                {
                    SpeakingUpgradeStoryboard.Begin();
                }
            }
        }

        public bool AnimateNetworkInfoButton
        {
            get => this.ViewModel.AnimateNetworkInfoButton;
            set
            {
                // Same pattern as the speech button: true restarts the storyboard from the start,
                // false only stops it.
                NetworkInfoStoryboard.Stop();
                
                if (value)
                {
                    NetworkInfoStoryboard.Begin();
                }
            }
        }

        public int SearchHighlightButtonId
        {
            get => _searchHighlightButtonId;
            set
            {
                _searchHighlightButtonId = value;
                
                // Re-assigning the same id still re-requests the highlight.
                UpdateSearchHighlight();
            }
        }

        public PageSetView PageSetView { get; set; }

        public VisualTimerState TimerState
        {
            get => _timerState;
            set
            {
                // This guard means setting Running twice does not restart the bar. Size changes
                // rebuild it instead.
                if (_timerState == value)
                {
                    return;
                }
                
                _timerState = value;
                
                if (_timerState == VisualTimerState.Running)
                {
                    StartVisualTimer();
                }
                else if (_timerState == VisualTimerState.Expired)
                {
                    // On expiry the label starts blinking and the bar is removed. The label and
                    // cancel button keep the visibility StartVisualTimer gave them.
                    BlinkTimerLabel();
                    DestroyVisualTimerView();
                }
                else
                {
                    // Any other state hides the label and cancel button and stops the blinking.
                    StopVisualTimer();
                    DestroyVisualTimerView();
                }
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The old context is disposed first, so only one binding drives the setters at a time.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
            
            _viewModelBinding = new SimpleOneWayBindingContext<TopBarView, TopBarViewModel>(this, ViewModel, ViewModelBindingDescription, true);

            // Popover anchors are given as factories, so each anchor is built only when the view
            // model asks for it, around this view's button.
            this.ViewModel.GetSearchDialogSource = () => new PopoverDialogSource(this.SearchButton);
            this.ViewModel.GetDataTrackingDialogSource = () => new PopoverDialogSource(this.DataTrackingButton);
            this.ViewModel.GetSyncDialogSource = () => new PopoverDialogSource(this.SyncButton);
            this.ViewModel.GetBoardmakerActivityManagerDialogSource = () => new PopoverDialogSource(this.BoardmakerManageOfflineActivitiesButton);
            
            // These delegates connect the view model's mode changes to the scoped batch.
            this.ViewModel.ModeWillChangeDelegate = ModeWillChange;
            this.ViewModel.ModeDidChangeDelegate = ModeDidChange;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Commits a batch that a will-change opened but no did-change closed, so it is not
                // left pending.
                _modeBatch?.Commit();
                _modeBatch = null;
                this.ViewModel.GetSearchDialogSource = null;
                this.ViewModel.GetDataTrackingDialogSource = null;
                this.ViewModel.GetSyncDialogSource = null;
                this.ViewModel.GetBoardmakerActivityManagerDialogSource = null;
                
                this.ViewModel.ModeWillChangeDelegate = null;
                this.ViewModel.ModeDidChangeDelegate = null;
                
                SizeChanged -= OnSizeChanged;
                LayoutUpdated -= OnLayoutUpdated;
                
                SpeakingUpgradeStoryboard.Stop();
                NetworkInfoStoryboard.Stop();
                
                if (_visualTimerBlinkTimer is not null)
                {
                    _visualTimerBlinkTimer.Stop();
                    _visualTimerBlinkTimer.Tick -= OnVisualTimerBlinkTimerTick;
                    _visualTimerBlinkTimer = null;
                }
                
                _viewModelBinding?.Dispose();
                _viewModelBinding = null;
                
                // Dispose Of Composition Visuals:
                _rootVisual?.Children?.RemoveAll();
                _rootVisual?.Dispose();
                _rootVisual = null;
                // The background and timer visuals are disposed one by one after the root has let
                // go of them.
                _backgroundVisual?.Dispose();
                _backgroundVisual = null;
                _visualTimerView?.Dispose();
                _visualTimerView = null;

                this.DataContextHandler?.Dispose();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Each child is measured against the full available size. The panel claims all of that
            // space, so its size comes from its parent, not its content.
            LeftPanel.Measure(availableSize);
            RightPanel.Measure(availableSize);
            TitlePanel.Measure(availableSize);
            
            return availableSize;
        }
        
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The left panel sits at x=0 and the right panel is flush with the right edge, both at
            // their desired widths and the full height.
            LeftPanel.Arrange(new Rect(0, 0, LeftPanel.DesiredSize.Width, finalSize.Height));
            RightPanel.Arrange(new Rect(finalSize.Width - RightPanel.DesiredSize.Width, 0, RightPanel.DesiredSize.Width, finalSize.Height));
            
            const double spacing = 10; // Add some padding between Left/Title and Title/Right
            const double minWidth = 150; // Min width to prevent the center panel from collapsing too small

            // Example: width 1000, left 200, right 300. Then leftWidth is 210, rightWidth 310,
            // totalSideWidth 480, sideWidth 310 and availableTitleWidth 380. That is over 150, so
            // the title spans 310 to 690, centred and clear of the right panel at 700.
            double leftWidth = LeftPanel.DesiredSize.Width + spacing;
            double rightWidth = RightPanel.DesiredSize.Width + spacing;
            double totalSideWidth = finalSize.Width - leftWidth - rightWidth;
            // Reserving the wider side on both sides keeps the centred title symmetric.
            double sideWidth = Math.Max(leftWidth, rightWidth);
            double availableTitleWidth = finalSize.Width - sideWidth * 2;
            
            if (availableTitleWidth > minWidth)
            {
                // Center the title between the left and right panels
                double titleWidth = availableTitleWidth;
                double startX = finalSize.Width / 2 - titleWidth / 2;
                TitlePanel.Arrange(new Rect(startX, 0, titleWidth, finalSize.Height));
            }
            else if (totalSideWidth > minWidth)
            {
                // Position the title between left and right panels with spacing
                var titleWidth = totalSideWidth;
                // Example: width 1000, left 500, right 100. The centred width is 1000-1020=-20,
                // which fails the check, while totalSideWidth is 380. So the title starts at 510
                // and ends at 890, 10 short of the right panel at 900.
                double startX = LeftPanel.DesiredSize.Width + spacing; // Start after left panel with spacing
                TitlePanel.Arrange(new Rect(startX, 0, titleWidth, finalSize.Height));
            }
            else
            {
                // Not enough space — collapse title completely
                TitlePanel.Arrange(Rect.Empty);
            }
            
            // Uses the centred-layout width in every branch, including when the title was placed
            // off-centre or collapsed.
            VocabPlannerListNameTextBlock.MaxWidth = availableTitleWidth;
            
            return finalSize;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The bar's geometry comes from ActualWidth when it is created, so a resize rebuilds
            // it from the current remaining percentage.
            if (_visualTimerView is not null)
            {
                DestroyVisualTimerView();
                StartVisualTimer();
            }

            // Cutout rectangles depend on button positions, so the highlight is requested again
            // after a resize.
            UpdateSearchHighlight();
        }

        private void OnLayoutUpdated(object sender, object e)
        {
            // LayoutUpdated follows every layout pass, so accessibility bounds track any button
            // that moves.
            UpdateAccessibilityBounds();
        }
        
        private void UpdateAccessibilityBounds()
        {
            UpdateAccessibilityBounds(this);
        }
        
        /// <summary>
        /// A recursive depth-first walk. Buttons end the descent, and elements that are neither a
        /// Button nor a Panel are skipped along with everything inside them.
        /// </summary>
        private void UpdateAccessibilityBounds(Panel parentPanel)
        {
            foreach (UIElement childElement in parentPanel.Children)
            {
                if (childElement is Microsoft.UI.Xaml.Controls.Button childButton)
                {
                    if (childButton?.DataContext is AccessibilitySelectableViewModel viewModel)
                    {
                        // Only buttons whose DataContext is an AccessibilitySelectableViewModel
                        // get bounds; other buttons are skipped.
                        viewModel.AccessibilityBounds = childButton.ToApplicationRect().ToBritezaAccessRect();
                    }
                }
                else if (childElement is Panel childPanel)
                {
                    UpdateAccessibilityBounds(childPanel);
                }
            }
        }

        private void UpdateSearchHighlight()
        {
            if (_searchHighlightButtonId == PageSetSearchEngine.TopBarDashboardButtonId || _searchHighlightButtonId == PageSetSearchEngine.TopBarGoHomeButtonId)
            {
                // A callback is passed instead of a geometry, so the parent can build the cutout
                // with its own resource creator. The id is read again at that moment.
                _snapView?.ShowSearchHighlightAnimation(CreateSearchHighlightCutout);
            }
        }
        
        private CanvasGeometry CreateSearchHighlightCutout(ICanvasResourceCreator resourceCreator)
        {
            if (_searchHighlightButtonId == PageSetSearchEngine.TopBarDashboardButtonId)
            {
                // The top-left radius is used for both axes, giving uniform corners. The rectangle
                // is in _snapView's coordinate space.
                var cornerRadius = (float)DashboardButton.SnapCornerRadius.TopLeft;
                return CanvasGeometry.CreateRoundedRectangle(resourceCreator, DashboardButton.ToElementRect(_snapView).ToWRect(), cornerRadius, cornerRadius);
            }
            
            if (_searchHighlightButtonId == PageSetSearchEngine.TopBarGoHomeButtonId)
            {
                var cornerRadius = (float)HomeButton.SnapCornerRadius.TopLeft;
                return CanvasGeometry.CreateRoundedRectangle(resourceCreator, HomeButton.ToElementRect(_snapView).ToWRect(), cornerRadius, cornerRadius);
            }
            
            // Returned when the id has changed to a non-top-bar value by the time the callback
            // runs.
            return null;
        }
        
        private void ModeWillChange(PageSetMode mode)
        {
            // Only the first will-change creates a batch; later calls until did-change add to it.
            if (_modeBatch is null)
            {
                _modeBatch = _scopedDispatcher.CreateScopedBatch();
            }
        }

        private void ModeDidChange(PageSetMode mode)
        {
            _modeBatch?.Commit();
            _modeBatch = null;
        }

        private void StartVisualTimer()
        {
            ViewModel.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.TopBarActivityTimerStarted, null);
            
            // Any previous bar is removed first, so at most one timer bar is ever in the root.
            DestroyVisualTimerView();

            // Example: 0.25 remaining on an 800-wide bar gives a bar 200 wide at offset 600. Its
            // offset then moves to 800 over the remaining ticks, while its size stays 200.
            double percentageRemaining = ViewModel.VisualTimer.TimerPercentageRemaining;

            // When nothing remains, no bar is built, but the label and cancel button are still
            // shown.
            if (percentageRemaining > 0)
            {
                _visualTimerView = _compositor.CreateSpriteVisual();

                double width = percentageRemaining > 0 ? percentageRemaining * ActualWidth : 0;
                double offsetX = ActualWidth - width;
                _visualTimerView.Size = new Vector2((float)width, (float)ActualHeight);
                _visualTimerView.Offset = new Vector3((float)offsetX, 0, 0);
                _visualTimerView.Brush = _compositor.CreateColorBrush(this.VisualTimerBackgroundColor.ToNativeColor());
                _rootVisual.Children.InsertAtTop(_visualTimerView);

                Vector3KeyFrameAnimation offsetAnimation = _compositor.CreateVector3KeyFrameAnimation();
                Vector3 finalOffset = new((float)ActualWidth, 0, 0);
                offsetAnimation.InsertKeyFrame(1, finalOffset, _compositor.CreateLinearEasingFunction());
                // The duration equals the ticks remaining, so the slide ends when the timer does.
                offsetAnimation.Duration = TimeSpan.FromTicks(ViewModel.VisualTimer.TimerTicksRemaining);
                _visualTimerView.StartAnimation("Offset", offsetAnimation);
            }

            VisualTimerLabel.Opacity = 1;
            VisualTimerLabel.Visibility = Visibility.Visible;
            VisualTimerCancelButton.Visibility = Visibility.Visible;
            // Forces layout of the newly visible cancel button, so the accessibility pass that
            // follows reads its real rectangle.
            VisualTimerCancelButton.UpdateLayout();
            
            UpdateAccessibilityBounds();
            
            ViewModel.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.TopBarActivityTimerEnded, null);
        }

        private void StopVisualTimer()
        {
            ViewModel.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.TopBarActivityTimerStarted, null);
            DestroyVisualTimerView();

            VisualTimerLabel.Visibility = Visibility.Collapsed;
            VisualTimerCancelButton.Visibility = Visibility.Collapsed;
            
            // Stops and drops the blink timer, so an expired timer stops blinking once the state
            // moves on.
            _visualTimerBlinkTimer?.Stop();
            _visualTimerBlinkTimer = null;
            
            ViewModel.AccessMethod?.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.TopBarActivityTimerEnded, null);
        }

        private void DestroyVisualTimerView()
        {
            if (_visualTimerView is not null)
            {
                // The bar is detached from its parent and its animation stopped before disposal.
                _visualTimerView.Parent?.Children?.Remove(_visualTimerView);
                _visualTimerView.StopAnimation("Offset");
                _visualTimerView.Dispose();
                _visualTimerView = null;
            }
        }

        private void BlinkTimerLabel()
        {
            _visualTimerBlinkTimer?.Stop();
            // Each expiry gets a fresh timer; any earlier one is stopped first. It ticks every 750
            // ms.
            _visualTimerBlinkTimer = new DispatcherTimer();
            _visualTimerBlinkTimer.Interval = new TimeSpan(0, 0, 0, 0, 750);
            _visualTimerBlinkTimer.Tick += OnVisualTimerBlinkTimerTick;
            _visualTimerBlinkTimer.Start();
        }

        private void OnVisualTimerBlinkTimerTick(object sender, object e)
        {
            // Opacity is only ever set to exactly 0 or 1, so this toggle works, giving a 1.5 s
            // blink cycle.
            VisualTimerLabel.Opacity = VisualTimerLabel.Opacity == 0 ? 1 : 0;
        }
    }
}
