namespace Snap.Windows.WinUI.Common.Views.Common;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Commands;
using System;
using System.Windows.Input;

/// <summary>
/// Base of the editor pages a frame shows: the view model comes in as the navigation parameter,
/// and the page stays cached so that going back returns to the same instance until it is
/// disposed.
/// </summary>
public class EditorPage : Page, IDisposable
{
    public EditorPage()
    {
        NavigationCacheMode = NavigationCacheMode.Required;
        NavigateBackCommand = new MvxCommand(NavigateBack);
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Bound to the back button of the page's navigation bar.
    /// </summary>
    public ICommand NavigateBackCommand { get; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the Loaded and Unloaded subscriptions and lets the frame drop the cached page. The
    /// view model is left to whoever made it.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        Loaded -= OnLoaded;
        Unloaded -= OnUnloaded;
        NavigationCacheMode = NavigationCacheMode.Disabled;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Only a new navigation brings a view model; going back keeps the cached page's bindings.
        if (e.NavigationMode == NavigationMode.New)
        {
            DataContext = e.Parameter;
            HandleNewDataContext();
        }

        base.OnNavigatedTo(e);
    }

    /// <summary>
    /// Called once a new view model is in place; sets up the page's bindings.
    /// </summary>
    public virtual void HandleNewDataContext()
    {
        InitializeBindings();
    }

    protected virtual void InitializeBindings()
    {
    }

    protected virtual void OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
    {
    }

    private void NavigateBack()
    {
        if (Frame?.CanGoBack == true)
            Frame.GoBack();
    }
}
