/*
 * Shows a view model's script buttons as a vertically paged list on a canvas inside a scroll
 * viewer, where each page holds as many fixed-height rows as fit in the viewer's height. A static
 * binding description pushes ScriptButtons and NavigationType from the view model into this view.
 * Loading, a new button list or a size change rebuilds the ScriptRow list with CreateScriptRows
 * and then positions every row with LayoutPages, always in that order. Pages are turned by per-row
 * scroll buttons or, unless navigation is button-only, by vertical swipes that the pointer
 * overrides feed to a GestureRecognizer. After each completed scroll, accessibility bounds are
 * refreshed, the close button and the current page's buttons are published to the view model, and
 * the page set is notified.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;
using Windows.Foundation;

namespace Snap.Windows.WinUI.Common.Views.Content;

/// <summary>
/// The WindowsUI-specific implementation of a <see cref="BaseBehaviorSupportDialogView" />.
/// </summary>
public sealed partial class ScriptDialogView : BaseBehaviorSupportDialogView
{
    #region Fields

    /// <summary>
    /// Velocity is in view units per second and distance in view units, both measured along Y from
    /// where the drag started; a swipe must exceed both to turn a page.
    /// </summary>
    private const float SwipeVelocityThreshold = 150;
    private const float SwipeDistanceThreshold = 50;

    /// <summary>
    /// Every row is ButtonHeight tall with ButtonSpacing below it, so consecutive rows start 110
    /// units apart.
    /// </summary>
    private const float ButtonSpacing = 20;
    private const float ButtonHeight = 90;

    private static readonly SimpleOneWayBindingDescription<ScriptDialogView, ScriptDialogViewModel>
        BindingDescription;

    // Cached styles used to generate the script buttons, these styles are from the editor specified OverlayContent resource
    private readonly Style _scriptButtonStyle;
    private readonly Style _scrollButtonStyle;
    private readonly Style _smartSymStyle;
    /// <summary>
    /// Copy of the last list assigned to ScriptButtons; a null assignment is stored as an empty
    /// list, so it is null only before the first assignment.
    /// </summary>
    private List<AccessibilitySelectableViewModel> _scriptButtonData;

    private SimpleOneWayBindingContext<ScriptDialogView, ScriptDialogViewModel> _bindingContext;

    /// <summary>
    /// Holds one entry per script button in data order, so row index i belongs to page i /
    /// _maxRowsPerPage.
    /// </summary>
    private readonly List<ScriptRow> _buttonRows = [];
    /// <summary>
    /// Zero-based page on screen; every LayoutPages call resets it to 0, and ScrollToScreen sets it
    /// only once a scroll has actually been started.
    /// </summary>
    private int _currentPage;
    private GestureRecognizer _gestureRecognizer;
    /// <summary>
    /// Set at the end of OnLoaded; until then size changes only record the row capacity and skip
    /// re-layout.
    /// </summary>
    private bool _isLoaded;
    private int _maxRowsPerPage;
    private NavigationType _navigationType;
    private int _numberOfPages;
    /// <summary>
    /// Start point and timer of the drag in progress; the stopwatch is null outside a drag.
    /// </summary>
    private Point _swipeStartPoint;
    private Stopwatch _swipeStopwatch;

    #endregion

    #region .ctor

    /// <summary>
    /// Both bindings are one-way from the view model, so the ScriptButtons and NavigationType
    /// setters below are how view model changes reach this view.
    /// </summary>
    static ScriptDialogView()
    {
        var bindingDescription = new SimpleOneWayBindingDescription<ScriptDialogView, ScriptDialogViewModel>();
        bindingDescription.Add(v => v.ScriptButtons, vm => vm.ScriptButtons);
        bindingDescription.Add(v => v.NavigationType, vm => vm.NavigationType);
        BindingDescription = bindingDescription;
    }

    /// <summary>
    /// Constructs an instance of <see cref="ScriptDialogView" /> with the provided ViewModel.
    /// </summary>
    /// <param name="viewModel">The <see cref="BehaviorSupportDialogViewModelBase" /> instance.</param>
    public ScriptDialogView(BehaviorSupportDialogViewModelBase viewModel)
        : base(viewModel)
    {
        InitializeComponent();

        ScrollView.ViewChanged += OnScrollViewChanged;
        ScrollView.SizeChanged += OnScrollViewSizeChanged;

        // The three styles are read once here and reused for every button created later.
        _scriptButtonStyle = RootElement.Resources[@"ScriptButtonStyle"] as Style;
        _scrollButtonStyle = RootElement.Resources[@"ScrollButtonStyle"] as Style;
        _smartSymStyle = RootElement.Resources[@"ScriptSmartSymStyle"] as Style;
    }

    #endregion

    /// <summary>
    /// Gets the view model of this view, taken from the <see cref="FrameworkElement.DataContext" />.
    /// </summary>
    /// <value>
    /// The <see cref="ScriptDialogViewModel" /> which is the current view model for this class.
    /// </value>
    public ScriptDialogViewModel ViewModel => (ScriptDialogViewModel)DataContext;

    /// <summary>
    /// Gets and sets the view models used to populate the script buttons.
    /// </summary>
    /// <value>
    /// The view models of the script buttons that will be displayed.
    /// </value>
    public IEnumerable<AccessibilitySelectableViewModel> ScriptButtons
    {
        get => _scriptButtonData;
        set
        {
            // The list is copied, so later changes to the source enumerable do not reach existing
            // rows until the property is set again.
            _scriptButtonData = value == null
                ? []
                : value.ToList();

            // Before the view is loaded the rows are not built here; OnLoaded builds them instead.
            if (IsLoaded)
            {
                CreateScriptRows();
                LayoutPages();
            }
        }
    }

    /// <summary>
    /// Gets or sets the current <see cref="Core.NavigationType" /> we are in.
    /// </summary>
    public NavigationType NavigationType
    {
        get => _navigationType;
        set
        {
            // A value assigned before a DataContext exists is dropped entirely, including the
            // stored navigation type.
            if (ViewModel == null)
            {
                return;
            }

            _navigationType = value;
            // Button-only navigation drops the recognizer, so pointer events fall through to the base
            // handlers. Other navigation types create a recognizer only if none exists yet.
            if (_navigationType == NavigationType.NavigationButtons)
            {
                _gestureRecognizer = null;
            }
            else if (_gestureRecognizer == null)
            {
                CreateGestureRecognizer();
            }
        }
    }

    #region BaseBehaviorSupportDialogView overrides

    /// <inheritdoc />
    protected override void InitializeBindings()
    {
        // The previous context is disposed first so that a second initialisation does not leave
        // two contexts pushing values into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext =
            new SimpleOneWayBindingContext<ScriptDialogView, ScriptDialogViewModel>(this, ViewModel,
                BindingDescription, true);

        base.InitializeBindings();
    }

    /// <inheritdoc />
    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // Rows are built and laid out before the base handler runs, and _isLoaded is set only
        // afterwards.
        CreateScriptRows();
        LayoutPages();

        base.OnLoaded(sender, routedEventArgs);

        _isLoaded = true;
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Handlers attached in the constructor are detached here, together with the binding
            // context.
            ScrollView.ViewChanged -= OnScrollViewChanged;
            ScrollView.SizeChanged -= OnScrollViewSizeChanged;

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }

    #endregion

    #region Events

    private AccessibilitySelectableViewModel FactoryScrollUpButtonContext()
    {
        // The up and down contexts differ only in audio cue, image and command; each command moves
        // one page with animation, and WillChangeScreen is set on both.
        return new AccessibilitySelectableViewModel
        {
            PageSet = ViewModel.PageSet,
            AudioCue = ViewModel.ScrollUpAudioCue,
            Image = ViewModel.ScrollUpImage,
            SingleTappedCommand = new BritezaCommand(ScrollToPreviousScreen),
            AudioCueLanguage = ViewModel.LanguageModel.Name,
            WillChangeScreen = true
        };
    }

    private AccessibilitySelectableViewModel FactoryScrollDownButtonContext()
    {
        return new AccessibilitySelectableViewModel
        {
            PageSet = ViewModel.PageSet,
            AudioCue = ViewModel.ScrollDownAudioCue,
            Image = ViewModel.ScrollDownImage,
            SingleTappedCommand = new BritezaCommand(ScrollToNextScreen),
            AudioCueLanguage = ViewModel.LanguageModel.Name,
            WillChangeScreen = true
        };
    }

    private void OnScrollViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The new capacity is stored even before load; after load, rows are rebuilt only when the
        // capacity changed, because scroll-button placement depends on it.
        var lastMaxRowsPerPage = _maxRowsPerPage;
        _maxRowsPerPage = GetMaxRowsPerPage();

        if (!_isLoaded)
        {
            return;
        }

        if (_maxRowsPerPage != lastMaxRowsPerPage)
        {
            CreateScriptRows();
        }

        // LayoutPages resets _currentPage to 0, so the ScrollToScreen call below targets the first
        // page.
        var pageSetViewModel = ViewModel.PageSetViewModel;
        // The re-layout is bracketed by Loading and Visible notifications to the page set.
        pageSetViewModel.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
        LayoutPages();

        // Our scroll view will get its content size reset to zero, forcing the scroll position to top-left.
        ScrollToScreen(_currentPage);
        pageSetViewModel.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
    }

    private void OnScrollViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        // Intermediate view changes during an animated ChangeView are ignored; only the final one
        // counts as a completed scroll.
        if (!e.IsIntermediate)
        {
            OnScrollCompleted();
        }
    }

    private void OnScrollCompleted()
    {
        // Bounds are refreshed before the visible list is published, and EndScroll is sent
        // last.
        UpdateAccessibilityBounds();
        UpdateVisibleButtons();

        ViewModel.PageSetViewModel.NotifyPageUiStateChanged(PageUiState.EndScroll, PageType.None);
    }

    #endregion

    #region Layout

    private void CreateScriptRows()
    {
        // Old buttons are taken off the canvas before new ones are created, so repeated rebuilds
        // do not stack controls.
        ClearRows();

        if (_scriptButtonData == null)
        {
            return;
        }

        _maxRowsPerPage = GetMaxRowsPerPage();
        // A viewer shorter than 90 units gives (height + 20) / 110 below 1, so no rows are created
        // and the row list stays empty.
        if (_maxRowsPerPage == 0)
        {
            return;
        }

        for (var i = 0; i < _scriptButtonData.Count; i++)
        {
            // Create new script button
            var scriptButton = CreateScriptButton(_scriptButtonData[i]);

            // The first row of a following page and the last row of a page followed by more buttons get a scroll button
            AccessibleButton scrollButton = null;
            // Example with 3 rows per page and 7 buttons: indices 2 and 5 get a scroll-down
            // button, and 3 and 6 get a scroll-up button. A row holds at most one scroll button,
            // and scroll-up wins when both tests match, as happens with one row per page.
            var page = i / _maxRowsPerPage;
            var row = i % _maxRowsPerPage;

            // Determine what type of scroll button should be shown
            if (page > 0 && row == 0)
            {
                // Not the first page and the first row = scroll up
                scrollButton = CreateScrollUpButton();
            }
            else if (row == _maxRowsPerPage - 1 && i < _scriptButtonData.Count - 1)
            {
                // The last row of the page and not the last button = scroll down
                scrollButton = CreateScrollDownButton();
            }

            // Cache the button
            _buttonRows.Add(new ScriptRow(scriptButton, scrollButton));
        }
    }

    private AccessibleButton CreateScriptButton(AccessibilitySelectableViewModel buttonData)
    {
        // Right-to-left cultures place the text on the left and the image on the right, and align
        // the content to the right.
        var smartSym = new SmartSymControl
        {
            Style = _smartSymStyle,
            GrammarIsRightToLeft = ViewModel.LanguageModel.CultureInfo.TextInfo.IsRightToLeft,
            SmartSymLayout = ViewModel.LanguageModel.CultureInfo.TextInfo.IsRightToLeft
                ? SmartSymLayout.TextLeftImageRight
                : SmartSymLayout.TextRightImageLeft,
            SmartSymHorizontalAlignment = ViewModel.LanguageModel.CultureInfo.TextInfo.IsRightToLeft
                ? BritezaHorizontalAlignment.Right
                : BritezaHorizontalAlignment.Left
        };

        // One-way bindings to the button's own view model keep image and label in step with later
        // changes to it.
        var imageBinding = new Binding
        {
            Source = buttonData,
            Path = new PropertyPath(@"Image"),
            Mode = BindingMode.OneWay
        };
        smartSym.SetBinding(SmartSymControl.ImageProperty, imageBinding);

        var textBinding = new Binding
        {
            Source = buttonData,
            Path = new PropertyPath(@"Label"),
            Mode = BindingMode.OneWay
        };
        smartSym.SetBinding(SmartSymControl.TextProperty, textBinding);

        // The button is added to the canvas with no position; LayoutPages sets its frame
        // afterwards.
        var button = new AccessibleButton
        {
            ViewModel = buttonData,
            Style = _scriptButtonStyle,
            ForwardPointerEventsToParent = true,
            Content = smartSym
        };

        ScriptCanvas.Children.Add(button);

        return button;
    }

    private AccessibleButton CreateScrollUpButton()
    {
        return CreateScrollButton(FactoryScrollUpButtonContext());
    }

    private AccessibleButton CreateScrollDownButton()
    {
        return CreateScrollButton(FactoryScrollDownButtonContext());
    }

    private AccessibleButton CreateScrollButton(AccessibilitySelectableViewModel viewModel)
    {
        // A single brush is shared by background and border, so both show the same view model
        // colour.
        var scrollButtonBackgroundColor = ViewModel.ScrollButtonBackgroundColor.ToNativeColor();
        var brush = new SolidColorBrush(scrollButtonBackgroundColor);

        var button = new AccessibleButton
        {
            ViewModel = viewModel,
            Style = _scrollButtonStyle,
            Background = brush,
            BorderBrush = brush
        };

        var imageBinding = new Binding
        {
            Source = viewModel,
            Path = new PropertyPath(@"Image"),
            Mode = BindingMode.OneWay
        };
        button.SetBinding(ContentProperty, imageBinding);

        ScriptCanvas.Children.Add(button);

        return button;
    }

    private void LayoutPages()
    {
        _currentPage = 0;

        if (_scriptButtonData == null)
        {
            return;
        }

        if (_maxRowsPerPage == 0)
        {
            return;
        }

        var rowCount = _buttonRows.Count;
        // Example: 7 rows with 3 per page gives 7 / 3 = 2.33, rounded up to 3 pages.
        _numberOfPages = (int)Math.Ceiling(rowCount / (float)_maxRowsPerPage);
        var scrollViewActualHeight = ScrollView.ActualHeight;
        double scrollOffset = 0;

        for (var i = 0; i < _numberOfPages; i++)
        {
            var rowIndexMin = i * _maxRowsPerPage;
            var rowIndexMax = Math.Min((i + 1) * _maxRowsPerPage, _buttonRows.Count);

            LayoutRows(rowIndexMin, rowIndexMax, scrollOffset);

            // Each page starts one viewer height below the previous one, rounded up; a height of
            // 500.4 gives offsets 0, 501 and 1002.
            scrollOffset = Math.Ceiling(scrollOffset + scrollViewActualHeight);
        }

        // The canvas is as tall as all pages together, so the viewer can scroll to the last page's
        // offset.
        ScriptCanvas.Height = ScrollView.ActualHeight * _numberOfPages;

        UpdateAccessibilityBounds();
        UpdateVisibleButtons();
    }

    private void LayoutRows(int rowIndexMin, int rowIndexMax, double scrollOffset)
    {
        // Row k of a page is placed at offset + k × 110.
        double yCoordinate = scrollOffset;
        for (var i = rowIndexMin; i < rowIndexMax; i++)
        {
            _buttonRows[i].Layout(yCoordinate, ScrollView.ActualWidth);
            yCoordinate += ButtonHeight + ButtonSpacing;
        }
    }

    private void ClearRows()
    {
        foreach (var buttonRow in _buttonRows)
        {
            buttonRow.RemoveFromParent(ScriptCanvas);
        }

        _buttonRows.Clear();
    }

    /// <summary>
    /// Integer division of (height + spacing) by (height + spacing per row); a 530-unit viewer
    /// gives 550 / 110 = 5 rows.
    /// </summary>
    private int GetMaxRowsPerPage() => (int)((ScrollView.ActualHeight + ButtonSpacing) / (ButtonHeight + ButtonSpacing));

    #endregion

    #region Gesture Support

    // Used to provide pointer events to the GestureRecognizer
    protected override void OnPointerPressed(PointerRoutedEventArgs args)
    {
        // Every pointer event is marked handled, including non-primary pointers, which are then
        // dropped without reaching the base handler.
        args.Handled = true;

        var point = args.GetCurrentPoint(this);
        if (point.Properties.IsPrimary == false)
        {
            return;
        }

        if (_gestureRecognizer != null)
        {
            // Capturing the pointer keeps move and release events coming here if the pointer
            // leaves the view during a swipe.
            CapturePointer(args.Pointer);
            _gestureRecognizer.SafeProcessDownEvent(point);
        }
        else
        {
            base.OnPointerPressed(args);
        }
    }

    // Used to provide pointer events to the GestureRecognizer
    protected override void OnPointerMoved(PointerRoutedEventArgs args)
    {
        args.Handled = true;

        var point = args.GetCurrentPoint(this);
        if (point.Properties.IsPrimary == false)
        {
            return;
        }

        if (_gestureRecognizer != null)
        {
            _gestureRecognizer?.SafeProcessMoveEvents(args.GetIntermediatePoints(this));
        }
        else
        {
            base.OnPointerMoved(args);
        }
    }

    // Used to provide pointer events to the GestureRecognizer
    protected override void OnPointerReleased(PointerRoutedEventArgs args)
    {
        args.Handled = true;

        var point = args.GetCurrentPoint(this);
        if (point.Properties.IsPrimary == false)
        {
            return;
        }

        if (_gestureRecognizer != null)
        {
            ReleasePointerCaptures();
            _gestureRecognizer.SafeCompleteGesture();
        }
        else
        {
            base.OnPointerReleased(args);
        }
    }

    /// <summary>
    /// This method creates our local gesture recognizer for vertical cross sliding
    /// and dragging.
    /// </summary>
    private void CreateGestureRecognizer()
    {
        // A gesture still in progress on the previous recognizer is completed before that
        // recognizer is replaced.
        _gestureRecognizer?.SafeCompleteGesture();

        // Only vertical cross slides and drags are recognised, and both events feed the same
        // BeginDrag, ContinueDrag and EndDrag sequence.
        _gestureRecognizer = new GestureRecognizer
        {
            GestureSettings =
                GestureSettings.CrossSlide |
                GestureSettings.Drag,
            CrossSlideHorizontally = false
        };

        _gestureRecognizer.CrossSliding += GestureRecognizerOnCrossSliding;

        _gestureRecognizer.Dragging += GestureRecognizerOnDragging;
    }

    private void GestureRecognizerOnCrossSliding(GestureRecognizer sender, CrossSlidingEventArgs args)
    {
        switch (args.CrossSlidingState)
        {
            case CrossSlidingState.Started:
                BeginDrag(args.Position);
                break;

            case CrossSlidingState.Dragging:
                ContinueDrag(args.Position);
                break;

            case CrossSlidingState.Completed:
                EndDrag();
                break;
        }
    }

    private void GestureRecognizerOnDragging(GestureRecognizer sender, DraggingEventArgs args)
    {
        switch (args.DraggingState)
        {
            case DraggingState.Started:
                BeginDrag(args.Position);
                break;

            case DraggingState.Continuing:
                ContinueDrag(args.Position);
                break;

            case DraggingState.Completed:
                EndDrag();
                break;
        }
    }

    private void BeginDrag(Point position)
    {
        _swipeStopwatch = Stopwatch.StartNew();
        _swipeStartPoint = position;
    }

    private void ContinueDrag(Point position)
    {
        // Example: start Y 400, current Y 320 gives deltaY 80, above 50; after 0.2 s the velocity
        // is 400, above 150, so the next screen is shown.
        var deltaTime = _swipeStopwatch.ElapsedMilliseconds / 1000.0;
        var deltaY = _swipeStartPoint.Y - position.Y;

        // Y is flipped so downward swipes are positive
        if (Math.Abs(deltaY) > SwipeDistanceThreshold && deltaTime > 0)
        {
            var velocity = deltaY / deltaTime;
            if (Math.Abs(velocity) > SwipeVelocityThreshold)
            {
                _gestureRecognizer.SafeCompleteGesture();

                if (velocity > 0)
                {
                    // Swipe Down
                    ScrollToNextScreen();
                }
                else
                {
                    // Swipe Up
                    ScrollToPreviousScreen();
                }
            }
        }
    }

    private void EndDrag()
    {
        // Clearing the stopwatch marks that no drag is in progress.
        _swipeStopwatch?.Stop();
        _swipeStopwatch = null;
    }

    #endregion

    #region ScrollView

    private void ScrollToPreviousScreen()
    {
        // ScrollToScreen clamps the target, so on the first page this resolves to the current
        // offset and returns early.
        ScrollToScreen(_currentPage - 1, true);
    }

    private void ScrollToNextScreen()
    {
        ScrollToScreen(_currentPage + 1, true);
    }

    private void ScrollToScreen(int page, bool animated = true)
    {
        // The target is clamped into 0 to _numberOfPages - 1; with 3 pages, a request for page 3
        // becomes page 2.
        if (page < 0)
        {
            page = 0;
        }
        else if (page > _numberOfPages - 1)
        {
            page = _numberOfPages - 1;
        }

        // The target offset is a whole number of viewer heights; page 2 of a 500-unit viewer is at
        // 1000.
        var verticalOffset = Math.Round(ScrollView.ActualHeight * page);
        // Targets within a pixel of the current offset are skipped. In that case the current page,
        // the BeginScroll notification and the completion handling are all left unchanged.
        if (Math.Abs(ScrollView.VerticalOffset - verticalOffset) < 1)
        {
            return;
        }

        // The last argument disables animation when animated is false; such jumps call
        // OnScrollCompleted directly, while animated ones reach it through ViewChanged.
        ScrollView.ChangeView(null, verticalOffset, null, !animated);
        _currentPage = page;

        ViewModel.PageSetViewModel.NotifyPageUiStateChanged(PageUiState.BeginScroll, PageType.None);

        if (!animated)
        {
            OnScrollCompleted();
        }
    }

    private void UpdateVisibleButtons()
    {
        // During initial layout the view model may be null, we will be re-called in
        // LayoutPages with a specific page to focus on
        if (ViewModel == null)
        {
            return;
        }

        var visibleButtons = new List<AccessibilitySelectableViewModel>();
        // The close button always comes first; each row on the current page then adds its script
        // button and, if it has one, its scroll button.
        visibleButtons.Add(CloseButton.ViewModel);

        // Example: page 2 with 3 rows per page and 7 rows covers only row 6.
        var rowIndexMin = _currentPage * _maxRowsPerPage;
        var rowIndexMax = Math.Min((_currentPage + 1) * _maxRowsPerPage, _buttonRows.Count);
        for (var i = rowIndexMin; i < rowIndexMax; i++)
        {
            _buttonRows[i].AddToAccessibilityModel(visibleButtons);
        }

        ViewModel.SetVisibleButtons(visibleButtons);
    }

    #endregion

    protected override void OnUpdateAccessibilityBounds()
    {
        base.OnUpdateAccessibilityBounds();

        // Bounds are refreshed for every row, not only those on the current page.
        foreach (var buttonRow in _buttonRows)
        {
            buttonRow.UpdateAccessibilityBounds();
        }

        ViewModel.ExitButtonData.AccessibilityBounds = CloseButton.ToApplicationRect().ToBritezaAccessRect();
    }

    /// <summary>
    /// Pairs a script button with an optional scroll button at its right edge; the primary
    /// constructor parameters are the row's only state.
    /// </summary>
    private class ScriptRow(AccessibleButton scriptButton, AccessibleButton scrollButton = null)
    {
        public void Layout(double yCoordinate, double maxWidth)
        {
            if (scrollButton == null)
            {
                SetFrame(scriptButton, new Rect(0, yCoordinate, maxWidth, ButtonHeight));
            }
            else
            {
                // Example: a 600-wide row with a 90-wide scroll button gives a 490-wide script
                // button, with the scroll button at x = 510.
                var buttonWidth = maxWidth - scrollButton.Width - ButtonSpacing;
                SetFrame(scriptButton, new Rect(0, yCoordinate, buttonWidth, ButtonHeight));

                SetFrame(scrollButton,
                    new Rect(buttonWidth + ButtonSpacing, yCoordinate, scrollButton.Width, ButtonHeight));
            }
        }

        public void AddToAccessibilityModel(List<AccessibilitySelectableViewModel> visibleButtons)
        {
            visibleButtons.Add(scriptButton.ViewModel);

            if (scrollButton != null)
            {
                visibleButtons.Add(scrollButton.ViewModel);
            }
        }

        public void UpdateAccessibilityBounds()
        {
            scriptButton.ViewModel.AccessibilityBounds = scriptButton.ToApplicationRect().ToBritezaAccessRect();

            if (scrollButton?.ViewModel != null)
            {
                scrollButton.ViewModel.AccessibilityBounds = scrollButton.ToApplicationRect().ToBritezaAccessRect();
            }
        }

        public void RemoveFromParent(Canvas parent)
        {
            if (scriptButton != null)
            {
                parent.Children.Remove(scriptButton);
            }

            if (scrollButton != null)
            {
                parent.Children.Remove(scrollButton);
            }
        }

        private static void SetFrame(AccessibleButton button, Rect frame)
        {
            Canvas.SetLeft(button, frame.Left);
            Canvas.SetTop(button, frame.Top);
            button.Width = frame.Width;
            button.Height = frame.Height;

            // The SmartSym font size is recalculated from the new frame on every layout, so it
            // follows size changes.
            if (button?.Content is SmartSymControl smartSym)
            {
                smartSym.FontPointSize =
                    GridLayoutHelper.GetSuggestedFontSize(new BritezaSize((float)frame.Width, (float)frame.Height));
            }
        }
    }
}
