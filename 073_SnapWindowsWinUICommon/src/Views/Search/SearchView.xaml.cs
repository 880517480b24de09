/*
 * Runs a search dialog with a search box and a grid of results, driven by a SearchViewModel. A
 * one-way binding copies the view model's ShowSearchResults and SearchFilterViewModel into this
 * view's properties. Their setters resize the dialog and open a filter flyout. Grid clicks call
 * the view model's commands, and query submission or a tap on the box changes focus or asks for
 * the input pane. Dispose detaches the handlers the constructor attached.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Search;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace Snap.Windows.WinUI.Common.Views.Search;

public sealed partial class SearchView : SnapDialog
{
    /// <summary>
    /// Share of the window content's height the dialog takes while results show; for content 900
    /// pixels tall, the dialog becomes about 600 pixels tall.
    /// </summary>
    private const float SearchResultsHeight = 0.66666f;

    private static readonly SimpleOneWayBindingDescription<SearchView, SearchViewModel> ViewModelBindingDescription =
            new SimpleOneWayBindingDescription<SearchView, SearchViewModel>
            {
                {v => v.ShowSearchResults, vm => vm.ShowSearchResults},
                {v => v.SearchFilterViewModel, vm => vm.SearchFilterViewModel}
            };

    /// <summary>
    /// Layout height from XAML, restored whenever ShowSearchResults is set to false.
    /// </summary>
    private readonly double _initialHeight;

    /// <summary>
    /// Held in a field so Dispose can pass the same delegate instance to RemoveHandler.
    /// </summary>
    private readonly PointerEventHandler _searchBoxPointerReleasedHandler;

    private SearchFilterView? _searchFilterView;
    private bool _showSearchResults;

    private SimpleOneWayBindingContext<SearchView, SearchViewModel>? _viewModelBinding;

    public SearchView(SearchViewModel viewModel) : base(null)
    {
        InitializeComponent();

        Loaded += OnSearchViewLoaded;
        GridView.ItemClick += OnGridViewItemClick;
        SearchBox.QuerySubmitted += OnQuerySubmitted;

        _searchBoxPointerReleasedHandler = OnSearchBoxPointerReleased;
        // Passing true makes the handler run even when the search box has already marked the
        // pointer event as handled.
        SearchBox.AddHandler(PointerReleasedEvent, _searchBoxPointerReleasedHandler, true);

        _initialHeight = RootElement.Height;
        DataContextHandler.DataContext = viewModel;
    }

    public new SearchViewModel ViewModel => (SearchViewModel)base.DataContext;

    public bool ShowSearchResults
    {
        get => _showSearchResults;
        set
        {
            _showSearchResults = value;

            var height = _initialHeight;

            // The height is worked out once per assignment from the current content height, so a
            // later window resize does not change it.
            if (_showSearchResults)
                height = ((FrameworkElement)XamlRoot.Content).ActualHeight * SearchResultsHeight;

            RootElement.Height = height;
        }
    }

    public SearchFilterViewModel SearchFilterViewModel
    {
        get => ViewModel?.SearchFilterViewModel;
        set
        {
            // Each assignment disposes any previous filter view first, and a null value only tears
            // down the old view without opening a flyout.
            if (_searchFilterView != null)
            {
                _searchFilterView.Dispose();
                _searchFilterView = null;
            }

            if (value != null)
            {
                _searchFilterView = new SearchFilterView(value);
                var flyout = new Flyout {Content = _searchFilterView, Placement = FlyoutPlacementMode.Top};
                // However the flyout closes, the filter view model is closed with
                // ModalResult.Cancel.
                flyout.Closed += (sender, args) => { ViewModel?.SearchFilterViewModel?.Close(ModalResult.Cancel); };

                flyout.ShowAt(SearchSettingsButton);
            }
        }
    }

    private void OnSearchViewLoaded(object sender, RoutedEventArgs e)
    {
        SearchBox.SafeFocus(FocusState.Programmatic);
    }

    protected override void InitializeBindings()
    {
        // Disposing the old context first keeps two binding contexts from both pushing values into
        // this view when bindings are set up again.
        _viewModelBinding?.Dispose();
        _viewModelBinding = null;
        _viewModelBinding = new SimpleOneWayBindingContext<SearchView, SearchViewModel>(this, ViewModel, ViewModelBindingDescription, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SearchBox.RemoveHandler(PointerReleasedEvent, _searchBoxPointerReleasedHandler);

            Loaded -= OnSearchViewLoaded;
            GridView.ItemClick -= OnGridViewItemClick;
            SearchBox.QuerySubmitted -= OnQuerySubmitted;

            _viewModelBinding?.Dispose();
            _viewModelBinding = null;

            DataContextHandler?.Dispose();
        }

        base.Dispose(disposing);
    }


    private void OnGridViewItemClick(object sender, ItemClickEventArgs e)
    {
        // Clicked items that are not ButtonItem are ignored.
        if (e.ClickedItem is not ButtonItem button)
            return;

        // An item with a Result starts navigation with that item, and an item without one acts as
        // cancel; each command runs only if CanExecute allows it.
        if (button.Result != null && ViewModel.StartNavigationCommand.CanExecute())
        {
            ViewModel.StartNavigationCommand.Execute(button);
        }
        else if (button.Result == null && ViewModel.CancelCommand.CanExecute())
        {
            ViewModel.CancelCommand.Execute();
        }
    }

    private void OnQuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
    {
        // Submitting a query takes focus away from the search box.
        if(sender is AutoSuggestBox searchBox)
            searchBox.LoseFocusFrom();
    }

    private void OnSearchBoxPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // A pointer release on the box asks for the on-screen input pane.
        SearchBox.TryShowInputPane();
    }
}
