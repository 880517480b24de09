/*
 * Shows one web page from the view model's Uri in a dialog and sends every other navigation to the
 * platform app launcher instead. The constructor starts web view setup without awaiting it and
 * logs any failure. Setup creates the environment, subscribes to navigation events and only then
 * sets the source, so the first navigation also passes the filter.
 */
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.Web.WebView2.Core;
using Microsoft.Extensions.Logging;
using Snap.Core.Utilities;
using Snap.Core.Ioc;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class WebDialogView : SnapDialog
{
	private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WebDialogView>>();
	private readonly IPlatformAppLauncher _appLauncher = CoreIoc.Provider.Resolve<IPlatformAppLauncher>();

	public WebDialogView(WebDialogViewModel viewModel)
		: base("SnapContentDialogStyle")
	{
        InitializeComponent();

        DataContextHandler.DataContext = viewModel;
		
		CreateWebView().FireAndForget(_logger);
	}

	public new WebDialogViewModel ViewModel => (WebDialogViewModel)base.DataContext;

    private async Task CreateWebView()
    {
	    var env = await CoreWebView2Environment.CreateAsync();
	    await WebView.EnsureCoreWebView2Async(env);

	    WebView.FlowDirection = FlowDirection.LeftToRight;
	    WebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;

	    WebView.Source = ViewModel.Uri;
    }

    private void CoreWebView2_NavigationStarting(CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
	    // Only a case-insensitive exact match with the view model's absolute URI may load, so a
	    // link to another page of the same site is cancelled and opened externally.
	    args.Cancel = !string.Equals(args.Uri, ViewModel.Uri.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
	    if (args.Cancel)
	    {
		    _appLauncher.LaunchAsync(new Uri(args.Uri), false).FireAndForget(_logger);
	    }
    }
}
