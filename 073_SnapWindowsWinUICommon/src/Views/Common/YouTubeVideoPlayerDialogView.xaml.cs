using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Windows.Adapter.Contracts;
using System;
using System.Threading.Tasks;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.Graphics.Display;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class YouTubeVideoPlayerDialogView : AccessibleSnapDialog
{
    private static readonly BritezaSize _videoAspectRatio = new BritezaSize(width: 16, height: 9); // All YouTube videos use a 16:9 aspect ratio
    /// <summary>
    /// Must equal the number of children in ButtonPanel. UpdateButtonSizes casts every child to
    /// AccessibleButton, so any other kind of child throws there.
    /// </summary>
    private static readonly int _maxButtons = 7;
    private static readonly float _maxButtonSize = 200.0f;
    /// <summary>
    /// Matches the root Grid margin in the XAML: 20 top plus 20 bottom.
    /// </summary>
    private static readonly float _verticalDialogMargin = 40.0f;
    /// <summary>
    /// Matches the root Grid margin in the XAML: 20 left plus 21 right.
    /// </summary>
    private static readonly float _horizontalDialogMargin = 41.0f;
    private static readonly float _buttonSizeIncrement = 1.0f;
    private static readonly SimpleOneWayBindingDescription<YouTubeVideoPlayerDialogView,
        YouTubeVideoPlayerDialogViewModel> _bindingDescription = new SimpleOneWayBindingDescription<YouTubeVideoPlayerDialogView,
            YouTubeVideoPlayerDialogViewModel>
        {
            {v => v.VideoUri, vm => vm.VideoUri}
        };

    private readonly Task _createWebViewTask;

    private WebView2 _webView;
    private string _videoUri;
    private SimpleOneWayBindingContext<YouTubeVideoPlayerDialogView, YouTubeVideoPlayerDialogViewModel> _bindingContext;

    public YouTubeVideoPlayerDialogViewModel ViewModel => (YouTubeVideoPlayerDialogViewModel)DataContext;
    public string VideoUri
    {
        get => _videoUri;
        set
        {
            _videoUri = value;
            LoadVideo(_videoUri).FireAndForget();
        }
    }

    public YouTubeVideoPlayerDialogView(YouTubeVideoPlayerDialogViewModel viewModel)
    {
        InitializeComponent();
        // Started here so LoadVideo can await it. The binding may set VideoUri before the WebView2
        // is ready.
        _createWebViewTask = CreateWebView();
        DataContextHandler.DataContext = viewModel;
    }

    protected override void Dispose(bool disposing)
    {
        if(disposing)
        {
            if(_webView is not null)
            {
                // Unhook the handlers before closing so no event reaches a disposed view.
                if(_webView.CoreWebView2 is not null)
                {
                    _webView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
                    _webView.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
                }
                WebViewContainer.Child = null;
                _webView.Close();
                _webView = null;
            }

            _bindingContext?.Dispose();
            _bindingContext = null;
        }
        base.Dispose(disposing);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        base.MeasureOverride(availableSize);
        // GetDialogSize reads ActualHeight values left by an earlier layout pass. It also resizes
        // the buttons as a side effect of measuring.
        var dialogSize = GetDialogSize(availableSize.Width, availableSize.Height);
        return new Size(dialogSize.Width, dialogSize.Height);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        base.OnLoaded(sender, routedEventArgs);
        // The base dialog's exit button and title are hidden. CloseButton in the button row takes
        // over closing.
        ExitButton.Visibility = Visibility.Collapsed;
        TitleTextBlock.Visibility = Visibility.Collapsed;
    }

    protected override void InitializeBindings()
    {
        base.InitializeBindings();
        // Lets the view model run script in the page. The evaluator never throws: it returns
        // either the result or the exception message, with the other value null.
        ViewModel.JavaScriptEvaluator = new JavaScriptEvaluator(EvaluateJavaScript);
        // InitializeBindings can run again, so the previous binding context is disposed before a
        // new one replaces it.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<YouTubeVideoPlayerDialogView, YouTubeVideoPlayerDialogViewModel>(this, ViewModel, _bindingDescription, true);
    }

    protected override void NotifyPageUiStateChangeBegin()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(Snap.Core.ViewModels.Content.PageUiState.Loading, Snap.Core.EntityModel.PageType.Meta);
    }

    protected override void NotifyPageUiStateChangeEnd()
    {
        ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(Snap.Core.ViewModels.Content.PageUiState.Visible, Snap.Core.EntityModel.PageType.Meta);
    }

    /// <summary>
    /// The bounds are in application coordinates so switch and gaze access can hit the buttons.
    /// They must be refreshed after the buttons are resized.
    /// </summary>
    protected override void OnUpdateAccessibilityBounds()
    {
        base.OnUpdateAccessibilityBounds();
        ViewModel.PreviousVideoButtonViewModel.AccessibilityBounds = PreviousVideoButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.AccessMethodButtonViewModel.AccessibilityBounds = AccessMethodButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.JumpBackButtonViewModel.AccessibilityBounds = JumpBackButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.PlayPauseButtonViewModel.AccessibilityBounds = PlayPauseButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.JumpForwardButtonViewModel.AccessibilityBounds = JumpForwardButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.NextVideoButtonViewModel.AccessibilityBounds = NextVideoButton.ToApplicationRect().ToBritezaAccessRect();
        ViewModel.ExitButtonData.AccessibilityBounds = CloseButton.ToApplicationRect().ToBritezaAccessRect();
    }

    private async Task LoadVideo(string videoUri)
    {
        await _createWebViewTask;
        // new Uri throws on a null or malformed string.
        _webView.Source = new Uri(videoUri);
    }

    private async Task CreateWebView()
    {
        // Allows autoplay for any video
        Environment.SetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS", "--autoplay-policy=no-user-gesture-required");
        // The browser arguments are read when the environment is created, so the variable has to
        // be set first. It is process-wide and also applies to any WebView2 environment created
        // later in this process.
        var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync();
        _webView = new WebView2();
        await _webView.EnsureCoreWebView2Async(env);
        // Keeps the web page from being mirrored when the app uses a right-to-left layout.
        _webView.FlowDirection = FlowDirection.LeftToRight;
        _webView.CoreWebView2.Settings.IsScriptEnabled = true;
        _webView.CoreWebView2.Settings.IsWebMessageEnabled = true;
        _webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
        _webView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
        WebViewContainer.Child = _webView;
    }

    /// <summary>
    /// When HandleNavigation returns true, the navigation is cancelled.
    /// </summary>
    private void CoreWebView2_NavigationStarting(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs args)
    {
        // Cancel the navigation event if necessary
        args.Cancel = ViewModel.HandleNavigation(args.Uri);
    }

    private void CoreWebView2_NewWindowRequested(Microsoft.Web.WebView2.Core.CoreWebView2 sender, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs args)
    {
        // Open a new view within the current WebView2 window when a new window is requested through a button on the website
        ViewModel.NewUriRequested(args.Uri);
        // By setting args.Handled to true, no new windows will be created on either device or desktop editor when attempting
        // to open external links or sites in general.
        args.Handled = true;
    }

    private async Task<(string result, string exceptionMessage)> EvaluateJavaScript(string jsToExecute)
    {
        try
        {
            var result = await _webView.ExecuteScriptAsync(jsToExecute);
            return (result, null);
        }
        catch (Exception e)
        {
            return (null, e.Message);
        }
    }

    private BritezaSize GetDialogSize(double width, double height)
    {
        // Start by calculating the inner margin widths and heights.  We'll try to use
        // as much of the window as possible, with the intent of maximizing the overall
        // size of the YouTube video.  We'll give ourselves a little bit of room by restricting
        // ourselves to 90% of the total size of the window/display.  We do, of course, need to
        // leave some room for the controls, margins, and labels
        float innerDialogWidth = (float)(width * 0.9f);
        // For example, a 1920 × 1080 available size gives a 1728 × 972 inner area.
        float innerDialogHeight = (float)(height * 0.9f);
        // The first thing to manage is the top and bottom margins.
        float innerDialogVerticalMargin = _verticalDialogMargin;
        // Add in the height of the control panel with the media control buttons.
        innerDialogVerticalMargin += _maxButtonSize;
        // Add in the height of the timeline container.
        innerDialogVerticalMargin += (float)(TimelineContainer.ActualHeight + TimelineContainer.Margin.Top + TimelineContainer.Margin.Bottom);
        // Add in the height of the timeline label.
        innerDialogVerticalMargin += (float)TimelineTextLabel.ActualHeight;
        // Add in the top and bottom margins of the timeline label.
        innerDialogVerticalMargin += (float)TimelineTextLabel.Margin.Top + (float)TimelineTextLabel.Margin.Bottom;
        // The remaining height after removing the margins is what's left for the video.
        // There's nothing to configure for the horizontal margins.
        float innerDialogHorizontalMargin = _horizontalDialogMargin;

        var bestVideoSize = YouTubeVideoPlayerDialogViewModel.GetBestVideoSize(_videoAspectRatio, innerDialogWidth, innerDialogHeight,
            innerDialogHorizontalMargin, innerDialogVerticalMargin);

        // At full size the seven buttons need 7 × 200 + 6 × 16 + 40 = 1536 units of width. The 16
        // matches the left margin between buttons in the XAML.
        float minSpace = (float)((_maxButtonSize * _maxButtons) + ((_maxButtons - 1) * 16) + 40);
        float buttonSize = _maxButtonSize;
        while(bestVideoSize.Width < minSpace)
        {
            // Since there's not enough room for all the buttons to fit in the space, we need to shrink
            // the buttons.  We do this by shrinking the button size and then adjusting the available space
            // for the YouTube video.
            buttonSize = buttonSize - _buttonSizeIncrement;
            // Each one-unit shrink of the buttons frees seven units of row width, one per button.
            minSpace = minSpace - (_buttonSizeIncrement * _maxButtons);
            // The button row is as tall as a button, so shrinking the buttons gives that height
            // back to the video. The loop stops once the video is at least as wide as the button
            // row.
            innerDialogVerticalMargin = innerDialogVerticalMargin - _buttonSizeIncrement;
            bestVideoSize = YouTubeVideoPlayerDialogViewModel.GetBestVideoSize(_videoAspectRatio, innerDialogWidth, innerDialogHeight,
            innerDialogHorizontalMargin, innerDialogVerticalMargin);
        }

        UpdateButtonSizes(buttonSize);

        // Now we have the size of the inner video portion of the container window.  To calculate the size of the
        // container window, we just need to add back on the margins we originally calculated.
        return new BritezaSize(bestVideoSize.Width + innerDialogHorizontalMargin, bestVideoSize.Height + innerDialogVerticalMargin);
    }

    private void UpdateButtonSizes(float buttonSize)
    {
        for (int childIndex = 0;  childIndex < ButtonPanel.Children.Count; childIndex++)
        {
            var button = (AccessibleButton)ButtonPanel.Children[childIndex];
            button.Width = buttonSize;
            button.Height = buttonSize;
        }
    }
}
