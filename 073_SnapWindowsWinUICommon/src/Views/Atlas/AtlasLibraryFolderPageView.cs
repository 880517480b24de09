/*
 * Shows a library folder page: the base page content, a fetch-status view, and a grid that gives
 * library button view models an AtlasLibraryButtonView. FetchStatusViewModel and FetchComplete
 * come from the view model through a one-way binding made in HandleNewDataContext. The page-loaded
 * callback is kept here rather than passed to the base class or the grid, and it runs when
 * FetchComplete is set true. The status view is measured with the page's available size and
 * arranged over the full final rectangle, before the base layout runs.
 */
using System;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Content;
using Windows.Foundation;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;

namespace Snap.Windows.WinUI.Common.Views.Atlas;

public class AtlasLibraryFolderPageView : PageView
{
    private static readonly SimpleOneWayBindingDescription<AtlasLibraryFolderPageView, AtlasLibraryFolderPageViewModel> BindingDescription =
        new SimpleOneWayBindingDescription<AtlasLibraryFolderPageView, AtlasLibraryFolderPageViewModel>
            {
                { v => v.FetchStatusViewModel, vm => vm.FetchStatusViewModel },
                { v => v.FetchComplete, vm => vm.FetchComplete }
            };

    private SimpleOneWayBindingContext<AtlasLibraryFolderPageView, AtlasLibraryFolderPageViewModel> _bindingContext;
    private bool _fetchComplete;

    private AtlasFetchStatusView _fetchStatusView;
    /// <summary>
    /// Runs each time FetchComplete is set to true, so a repeated true runs it again.
    /// </summary>
    private Action _pageLoadedAction;

    public AtlasLibraryFolderPageView(AtlasLibraryFolderPageViewModel viewModel, ICompositionFactory composition, Action pageLoadedAction) :
        base(viewModel, composition, null, null)
    {
        _pageLoadedAction = pageLoadedAction;
    }

    public AtlasLibraryFolderPageViewModel AtlasLibraryFolderPageViewModel => (AtlasLibraryFolderPageViewModel) DataContext;

    public AtlasFetchStatusViewModel FetchStatusViewModel
    {
        get => AtlasLibraryFolderPageViewModel?.FetchStatusViewModel;
        set
        {
            // A new status view model replaces the old view; null leaves no status view.
            if (_fetchStatusView != null)
            {
                Children.Remove(_fetchStatusView);
                _fetchStatusView.Dispose();
                _fetchStatusView = null;
            }

            if (value == null)
                return;

            _fetchStatusView = new AtlasFetchStatusView(value);
            Children.Add(_fetchStatusView);
        }
    }

    public bool FetchComplete
    {
        get => _fetchComplete;
        set
        {
            _fetchComplete = value;
            if (_fetchComplete)
                _pageLoadedAction?.Invoke();
        }
    }

    protected override GridView FactoryGridView(GridViewModel viewModel, ICompositionFactory composition, Func<long> pageLoadTimeFunc, Action pageLoadedAction)
        => new AtlasLibraryFolderGridView(viewModel, composition);

    protected override Size MeasureOverride(Size availableSize)
    {
        // The Contains check skips a status view that is not a child of this page.
        if (_fetchStatusView != null && Children.Contains(_fetchStatusView))
            _fetchStatusView.Measure(availableSize);

        return base.MeasureOverride(availableSize);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        if (_fetchStatusView != null && Children.Contains(_fetchStatusView))
            _fetchStatusView.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

        return base.ArrangeOverride(finalSize);
    }

    public override void HandleNewDataContext()
    {
        // Base bindings come first; then this page's own context replaces the previous one.
        base.HandleNewDataContext();
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<AtlasLibraryFolderPageView, AtlasLibraryFolderPageViewModel>(this, (AtlasLibraryFolderPageViewModel) ViewModel, BindingDescription);
    }

    protected override void Dispose(bool disposing, bool unconventionalDispose)
    {
        if (disposing)
        {
            if (_fetchStatusView != null)
            {
                Children.Remove(_fetchStatusView);
                _fetchStatusView.Dispose();
                _fetchStatusView = null;
            }

            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing, unconventionalDispose);
    }

    private class AtlasLibraryFolderGridView : GridView
    {
        public AtlasLibraryFolderGridView(GridViewModel viewModel, ICompositionFactory composition) : base(viewModel, composition, null, null)
        {
        }

        protected override IElementView FactoryElementView(GridElementView parent, IElementViewModel viewModel)
        {
            // Library buttons get the offline-badge view, and every other element falls back to
            // the base factory.
            if (viewModel is AtlasLibraryButtonViewModel atlasLibraryButtonViewModel)
                return new AtlasLibraryButtonView(Composition, parent, atlasLibraryButtonViewModel);
            return base.FactoryElementView(parent, viewModel);
        }
    }
}
