using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Base;
using Snap.Core.ViewModels.DataTracking;

namespace Snap.Windows.WinUI.Common.Views.DataTracking;

/// <summary>
///     View displaying the options for resetting tracked usage data.
/// </summary>
public sealed partial class DataTrackingFlyoutResetOptionsView : Page, IDisposable
{
    #region Constructors

    /// <summary>
    ///     Initializes a new instance of the <see cref="DataTrackingFlyoutResetOptionsView" /> class.
    /// </summary>
    public DataTrackingFlyoutResetOptionsView()
    {
        InitializeComponent();
        // Caching keeps this instance and its DataContext across back navigation.
        NavigationCacheMode = NavigationCacheMode.Required;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The cast throws if DataContext holds another type.
    /// </summary>
    public DataTrackingResetOptionsViewModel ViewModel => (DataTrackingResetOptionsViewModel)DataContext;

    #endregion

    #region Event Handlers

    /// <inheritdoc />
    public void Dispose()
    {
        DataContext?.DisposeIfDisposable();
        // Disabling caching lets the frame drop this disposed page.
        NavigationCacheMode = NavigationCacheMode.Disabled;
    }

    #endregion

    /// <inheritdoc />
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Only a new navigation takes the parameter as DataContext; back navigation reuses the
        // cached page and keeps its existing view model.
        if (e.NavigationMode is NavigationMode.New)
        {
            this.DataContext = e.Parameter;
        }

        base.OnNavigatedTo(e);
    }
}
