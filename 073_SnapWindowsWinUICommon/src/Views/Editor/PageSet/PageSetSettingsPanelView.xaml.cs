/*
 * Hosts a frame that shows the settings view for whichever editor view model the page-set panel
 * view model exposes. A one-way binding copies the view model's EditorViewModel into this view's
 * EditorViewModel property. The setter swaps the frame's content to match. Dispose tears down the
 * binding, the hosted view and the data context handler.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class PageSetSettingsPanelView : UserControl, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Maps the view model's EditorViewModel onto this view's EditorViewModel setter, which drives
    /// the frame navigation.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageSetSettingsPanelView, PageSetSettingsPanelViewModel>
        BindingDescription = new()
        {
            {
                static v => v.EditorViewModel,
                static vm => vm.EditorViewModel
            }
        };

    /// <summary>
    /// Frame content from the last navigation, kept only when it implements IDisposable.
    /// </summary>
    private IDisposable? _activeCategoryView;

    private SimpleOneWayBindingContext<PageSetSettingsPanelView, PageSetSettingsPanelViewModel>? _bindingContext;

    public PageSetSettingsPanelView(PageSetSettingsPanelViewModel viewModel)
    {
        InitializeComponent();

        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    public PageSetSettingsPanelViewModel ViewModel => (PageSetSettingsPanelViewModel)DataContext;

    public IMvxViewModel? EditorViewModel
    {
        get => ViewModel.EditorViewModel;
        set
        {
            // The frame is emptied before the old view is disposed, so it never displays a
            // disposed view.
            if (_activeCategoryView is not null)
            {
                PageSetSettingsContainerFrame.Content = null;
                _activeCategoryView.Dispose();
                _activeCategoryView = null;
            }

            // A null editor view model leaves the frame empty.
            if (value is null)
            {
                return;
            }

            var viewType = PanelLoadingViewHelper.GetViewTypeFromViewModel(value);
            // If the helper finds no view type for the view model, the frame stays empty.
            if (viewType is null)
            {
                return;
            }

            // The view model is passed as the navigation parameter, with transitions suppressed.
            _ = PageSetSettingsContainerFrame.Navigate(viewType, value, new SuppressNavigationTransitionInfo());
            _activeCategoryView = PageSetSettingsContainerFrame.Content as IDisposable;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // The previous binding is disposed first so two contexts never push values at once.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<PageSetSettingsPanelView, PageSetSettingsPanelViewModel>(
            this,
            ViewModel,
            BindingDescription,
            true);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        _bindingContext?.Dispose();
        _bindingContext = null;

        // Teardown follows the setter's order: the frame is cleared, then the hosted view is
        // disposed.
        PageSetSettingsContainerFrame.Content = null;
        _activeCategoryView?.Dispose();
        _activeCategoryView = null;
        DataContextHandler?.Dispose();
    }
}
