/*
 * Starts printing through the view model when the page is navigated to, and puts the app back into
 * full screen on disposal if it was in full screen on arrival but no longer is.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

public sealed partial class PagePrintingProgressView : WizardPageBase
{
    private IFullScreenService _fullScreenService;
    /// <summary>
    /// Set in OnNavigatedTo and stays false when no full-screen service resolves.
    /// </summary>
    private bool _shouldReturnAppToFullScreen;
    
    public PagePrintingProgressView()
    {
        InitializeComponent();
    }

    public PagePrintingProgressViewModel ViewModel => (PagePrintingProgressViewModel)DataContext;

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // Resolution can fail and leave the service null, which the dispose check allows for.
        if (CoreIoc.Provider.TryResolve(out _fullScreenService))
        {
            _shouldReturnAppToFullScreen = _fullScreenService.FullScreenEnabled;
        }

        ViewModel.BeginPrinting();
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        // For example, if full screen was on at arrival and is off now, it is turned back on; if
        // it was off at arrival, nothing changes.
        if (disposing && _fullScreenService != null &&
            _fullScreenService.FullScreenEnabled == false && _shouldReturnAppToFullScreen)
        {
            _fullScreenService.FullScreenEnabled = true;
        }
        
        base.UnconventionalDispose(disposing);
    }
}
