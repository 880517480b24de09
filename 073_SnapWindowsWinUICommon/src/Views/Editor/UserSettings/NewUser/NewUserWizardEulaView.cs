/*
 * Shows a PDF from the app's Assets folder in a WebView2 on a wizard page and hands any other
 * navigation to the platform app launcher. The constructor starts the WebView setup without
 * waiting for it. That setup maps the virtual host used in _uri to the local folder, hides the PDF
 * toolbar items and subscribes to NavigationStarting. Dispose unsubscribes from
 * NavigationStarting.
 */
using System;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using static Snap.Core.Ioc.CoreIoc;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardEulaView : WizardPageBase
{
    public NewUserWizardEulaViewModel ViewModel =>
        (NewUserWizardEulaViewModel)DataContext;

    private readonly ILogger _logger =
        Provider.Resolve<ILogger<NewUserWizardEulaView>>();

    private readonly IPlatformAppLauncher _appLauncher =
        Provider.Resolve<IPlatformAppLauncher>();

    private static readonly Uri _uri = new("https://tdsnap.assets/Data/Eula/Eula.pdf");

    public NewUserWizardEulaView()
    {
        InitializeComponent();

        // Setup runs unawaited and its exceptions go to the logger, so construction finishes
        // before CoreWebView2 exists.
        CreateWebView().FireAndForget(_logger);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);
        OkButton.Focus(FocusState.Pointer);
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        // CoreWebView2 stays null until setup completes, so disposing an early-closed page skips
        // the unsubscribe.
        if (disposing && WebView.CoreWebView2 != null)
        {
            WebView.CoreWebView2.NavigationStarting -= CoreWebView2_NavigationStarting;
        }
        base.UnconventionalDispose(disposing);
    }

    private async Task CreateWebView()
    {
        var env = await CoreWebView2Environment.CreateAsync();
        // Must complete before any CoreWebView2 access below, since that property is null until
        // then.
        await WebView.EnsureCoreWebView2Async(env);

        WebView.FlowDirection = FlowDirection.LeftToRight;
        // The handler also runs for the initial load of _uri, which it lets through.
        WebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;

        HidePdfToolbar();

        // Assigned before Source so the virtual host in _uri resolves to the local Assets folder
        // when navigation begins.
        WebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
            "tdsnap.assets", "Assets", accessKind: CoreWebView2HostResourceAccessKind.Allow);

        WebView.Source = _uri;
    }

    private void HidePdfToolbar()
    {
        WebView.CoreWebView2.Settings.HiddenPdfToolbarItems =
            CoreWebView2PdfToolbarItems.Save
                | CoreWebView2PdfToolbarItems.Print
                | CoreWebView2PdfToolbarItems.SaveAs
                | CoreWebView2PdfToolbarItems.ZoomIn
                | CoreWebView2PdfToolbarItems.ZoomOut
                | CoreWebView2PdfToolbarItems.Rotate
                | CoreWebView2PdfToolbarItems.FitPage
                | CoreWebView2PdfToolbarItems.PageLayout
                | CoreWebView2PdfToolbarItems.Bookmarks
                | CoreWebView2PdfToolbarItems.PageSelector
                | CoreWebView2PdfToolbarItems.Search;
    }

    private void CoreWebView2_NavigationStarting(
        CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // Only navigation whose address matches _uri, ignoring case, proceeds, so a link clicked
        // inside the PDF is cancelled here.
        args.Cancel = !string.Equals(args.Uri, _uri.AbsoluteUri, StringComparison.OrdinalIgnoreCase);

        if (args.Cancel)
        {
            // The cancelled address is handed to the platform launcher instead, unawaited with
            // failures logged.
            _appLauncher.LaunchAsync(new Uri(args.Uri), false).FireAndForget(_logger);
        }
    }
}
