/*
 * A WinUI control for choosing a symbol from one of two grids: symbol-library results or web
 * images. View-model values reach it through a binding description, and the private property
 * setters react to them. They move a selection border between grid items, open a filter flyout, or
 * replace the image chooser popup. When the user picks in a grid, the choice is pushed back to the
 * view model and the grid's own selection is cleared. The highlight is then kept by the
 * SelectionState helpers and reapplied as containers are recycled. Dispose unhooks every handler
 * the constructor adds and disposes the binding and child views.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using MvvmCross.Presenters;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Symbols;
using Snap.Windows.WinUI.Common.Views.Editor.Symbols;
using Svg.Skia;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public partial class SymbolPickerView : UserControl, INotifyPropertyChanged, IDataContextHandlerOwner, IFocusHandler, IUnconventionalDisposable, IDisposable
    {
        /// <summary>
        /// Each entry pairs a view property with the view-model property that feeds it. The context
        /// built in HandleNewDataContext applies these pairs, so the setters below run whenever the
        /// view model changes. ProxySearchTerm is fed from the view model's SearchTerm.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SymbolPickerView, SymbolPickerViewModel> _viewModelBindingDescription =
            new()
            {
                { v => v.SelectedSymbolLibraryResult, vm => vm.SelectedSymbolLibraryResult },
                { v => v.SelectedWebResult, vm => vm.SelectedWebResult },
                { v => v.ImageChooserViewModel, vm => vm.ImageChooserViewModel },
                { v => v.SymbolFilterViewModel, vm => vm.SymbolFilterViewModel },
                { v => v.ProxySearchTerm, vm => vm.SearchTerm}
            };
        
        
        
        /// <summary>
        /// The delegate is kept in a field because RemoveHandler in Dispose must receive the same
        /// delegate instance that AddHandler received.
        /// </summary>
        private readonly Microsoft.UI.Xaml.Input.PointerEventHandler _searchBoxPointerReleasedHandler;
        private SymbolFilterView? _symbolFilterView;
        private ImageChooserView? _imageChooserView;


        private string? _proxySearchTerm;
        private SymbolLibrarySearchResult? _selectedSymbolLibraryResult;
        private QuadaDorWebImage? _selectedWebResult;
        private SimpleOneWayBindingContext<SymbolPickerView, SymbolPickerViewModel>? _viewModelBinding;

        public SymbolPickerView(SymbolPickerViewModel viewModel)
        {
            InitializeComponent();
            DataContextHandler = new DataContextHandler(this, viewModel);
            
            // Setup remaining initialization tasks.
            Loaded += OnLoaded;
            SymbolGridView.ContainerContentChanging += OnSymbolGridViewContainerContentChanging;
            SymbolGridView.SelectionChanged += OnSymbolGridViewSelectionChanged;
            WebImageGridView.ContainerContentChanging += OnWebGridViewContainerContentChanging;
            WebImageGridView.SelectionChanged += OnWebGridViewSelectionChanged;
            SearchBox.QuerySubmitted += OnQuerySubmitted;
            _searchBoxPointerReleasedHandler = OnSearchBoxPointerReleased;
            // Passing true for handledEventsToo makes the handler run even when the
            // AutoSuggestBox's inner parts have already marked the pointer release as handled.
            SearchBox.AddHandler(PointerReleasedEvent, _searchBoxPointerReleasedHandler, true);
        }

        /// <summary>
        /// Casts DataContext on every access, so this throws if the DataContext is some other type.
        /// </summary>
        public SymbolPickerViewModel ViewModel => (SymbolPickerViewModel)DataContext;

        public string? ProxySearchTerm
        {
            get => _proxySearchTerm;
            set
            {
                // The early return stops a term that comes in from the view model's SearchTerm
                // from being written back and announced a second time.
                if (string.Equals(_proxySearchTerm, value)) return;
                _proxySearchTerm = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ProxySearchTerm)));
                
                // In SymbolLibrary mode every change reaches the view model at once. In Proxy mode
                // the term is held here until OnQuerySubmitted copies it over.
                if(ViewModel.SearchMode == SymbolSearchMode.SymbolLibrary)
                     ViewModel.SearchTerm = _proxySearchTerm;
            }
        }

        private SymbolLibrarySearchResult? SelectedSymbolLibraryResult
        {
            get => _selectedSymbolLibraryResult;
            set
            {
                // The old container is cleared before the field is overwritten, because the lookup
                // searches by the stored value. Containers that are not realized come back null
                // and are skipped, and OnSymbolGridViewContainerContentChanging corrects them once
                // they appear.
                var oldSelected = FindSymbolItemByValue(_selectedSymbolLibraryResult);
                SetSelectionState(oldSelected, false);
                _selectedSymbolLibraryResult = value;
                var newSelected = FindSymbolItemByValue(_selectedSymbolLibraryResult);
                SetSelectionState(newSelected, true);
            }
        }

        private QuadaDorWebImage? SelectedWebResult
        {
            get => _selectedWebResult;
            set
            {
                var oldSelected = FindWebItemByValue(_selectedWebResult);
                SetSelectionState(oldSelected, false);
                _selectedWebResult = value;
                var newSelected = FindWebItemByValue(_selectedWebResult);
                SetSelectionState(newSelected, true);
            }
        }

        private SymbolFilterViewModel? SymbolFilterViewModel
        {
            get => ViewModel?.SymbolFilterViewModel;
            set
            {
                // A new filter view model always replaces the previous view. The old one is
                // disposed first, and a null value only closes it.
                if (_symbolFilterView is not null)
                {
                    _symbolFilterView.Dispose();
                    _symbolFilterView = null;
                }
                if (value is not null)
                {
                    _symbolFilterView = new SymbolFilterView(value);
                    var symboListFlyout = new Flyout { Content = _symbolFilterView, Placement = FlyoutPlacementMode.Top };

                    // Dismissing the flyout closes the filter view model with ModalResult.Close,
                    // so both sides finish together.
                    symboListFlyout.Closed += (sender, args) => {   ViewModel?.SymbolFilterViewModel?.Close(ModalResult.Close); };
                    symboListFlyout.ShowAt(SymbolFilterButton);
                }
            }
        }

        private ImageChooserViewModel? ImageChooserViewModel
        {
            get => _imageChooserView?.ViewModel;
            set
            {
                if (_imageChooserView is not null)
                {
                    // ActionAfterClose is read before disposal and invoked only after the old
                    // chooser is hidden and disposed, so the callback runs with no chooser
                    // attached.
                    var before = _imageChooserView?.ViewModel?.ActionAfterClose;
                    _imageChooserView.Hide();
                    _imageChooserView.Dispose();
                    _imageChooserView = null;
                    before?.Invoke();
                }
                
                //Null might have just been a shutdown
                if (value == null)
                    return;

                // The chooser is given this control's parent window and anchored to the camera
                // button.
                _imageChooserView = new ImageChooserView(value, FrameworkElementExtensions.GetParentWindow(this));
                _imageChooserView.ShowAt(CameraButton);
            }
        }



        public DataContextHandler DataContextHandler { get; }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void HandleNewDataContext()
        {
            // The previous binding context is disposed first, so two contexts never write into
            // this view at the same time.
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;
            _viewModelBinding = new SimpleOneWayBindingContext<SymbolPickerView, SymbolPickerViewModel>(this, ViewModel, _viewModelBindingDescription, true);
        }
        
        public void HandleFocus(Microsoft.UI.Xaml.FocusState focusState)
        {
            // In compact view the search box is never focused automatically.
            if (!ViewModel.UseCompactView)
                SearchBox.SafeFocus(focusState);
            return;
        }
        
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }
        public void UnconventionalDispose()
        {
            // The flag tells the child chooser and DataContextHandler to take their unconventional
            // disposal path.
            Dispose(true, true);
        }

        private void OnSymbolGridViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises SelectionChanged again with null, and this
            // check ignores that second call.
            if (SymbolGridView.SelectedItem is not SymbolLibrarySearchResult symbolLibrarySearchResult) return;
            ViewModel.SelectedSymbolLibraryResult = symbolLibrarySearchResult;
            // A manual pick stops the symbol from following the search term.
            ViewModel.SymbolFollowsSearchTerm = false;
            
            //Clear down the selection state of the grid, this will force selection change to trigger if someone selects the same item twice
            SymbolGridView.SelectedItem = null;
        }

        private void OnSymbolGridViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            GridViewItem? symbolGridViewItem = args.ItemContainer as GridViewItem;
            // Matching is by Image.Identifier, not by reference. A recreated result for the same
            // image still shows as selected.
            bool isCurrentlySelectedItem = args.Item is SymbolLibrarySearchResult symbolItem 
                                           && symbolItem.Image.Identifier.Equals(_selectedSymbolLibraryResult?.Image?.Identifier);
            SetSelectionState(symbolGridViewItem, isCurrentlySelectedItem);
            args.Handled = true;
        }

        private GridViewItem? FindSymbolItemByValue(SymbolLibrarySearchResult? value)
        {
            // An empty or missing item list means there is nothing to highlight.
            if (SymbolGridView.Items is null || SymbolGridView.Items.Count == 0)
                return null;

            var symbolLibrarySearchResult = SymbolGridView.Items.OfType<SymbolLibrarySearchResult>()
                .FirstOrDefault(symbolItem => symbolItem.Image.Identifier.Equals(value?.Image.Identifier));

            // ContainerFromItem gives no GridViewItem for items that are scrolled out of
            // realization, so the caller may get null.
            return SymbolGridView.ContainerFromItem(symbolLibrarySearchResult) as GridViewItem;
        }
    
        private void OnWebGridViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (WebImageGridView.SelectedItem is not QuadaDorWebImage quadaDorWebImage) return;

            ViewModel.SelectedWebResult = quadaDorWebImage;
            ViewModel.SymbolFollowsSearchTerm = false;

            WebImageGridView.SelectedItem =  null;
        }

        private void OnWebGridViewContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            GridViewItem? webGridViewItem = args.ItemContainer as GridViewItem;
            bool isCurrentlySelectedItem = args.Item is QuadaDorWebImage webItem 
                                           && webItem.ImageUrl.Equals(_selectedWebResult?.ImageUrl);
            SetSelectionState(webGridViewItem, isCurrentlySelectedItem);
            args.Handled = true;
        }

        private GridViewItem? FindWebItemByValue(QuadaDorWebImage? value)
        {
            // Unlike the symbol lookup, an empty list is not returned early. FirstOrDefault simply
            // finds no match.
            if(WebImageGridView.Items is null)
                return null;
            
            var tvwWebImage =
                WebImageGridView.Items.OfType<QuadaDorWebImage>().FirstOrDefault((webImageItem =>
                {
                    return webImageItem.ImageUrl.Equals(value?.ImageUrl);
                })); 
            
            return WebImageGridView.ContainerFromItem(tvwWebImage) as GridViewItem;
        }
        
        void Grid_DoubleTapped(object sender, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e)
        {
            // A double tap selects and confirms in one step.
            ViewModel?.SelectAndConfirm();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus handling is registered with the XamlRoot only once it exists, which is after
            // loading.
            this.OnFocusHandlerLoaded(XamlRoot);
        }

        private void OnSearchBoxPointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            // Releasing the pointer on the search box asks it to show the input pane.
            SearchBox.TryShowInputPane();
        }
        
        private void OnQuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (sender is AutoSuggestBox searchBox)
            {
                // Submitting takes focus off the box. In Proxy mode this is the only point where
                // the held term reaches the view model.
                searchBox.LoseFocusFrom();
                if(ViewModel.SearchMode == SymbolSearchMode.Proxy)
                    ViewModel.SearchTerm = _proxySearchTerm;
            }
        }
        private void Dispose(bool disposing, bool unconventionalDispose=false)
        {
            if (disposing)
            {
                _viewModelBinding?.Dispose();
                _viewModelBinding = null;
                
                // The removals mirror the constructor's subscriptions one for one, so the grids
                // and search box keep no references to this view.
                SearchBox.RemoveHandler(PointerReleasedEvent, _searchBoxPointerReleasedHandler);
                Loaded -= OnLoaded;
                SymbolGridView.ContainerContentChanging -= OnSymbolGridViewContainerContentChanging;
                SymbolGridView.SelectionChanged -= OnSymbolGridViewSelectionChanged;
                WebImageGridView.ContainerContentChanging -= OnWebGridViewContainerContentChanging;
                WebImageGridView.SelectionChanged -= OnWebGridViewSelectionChanged;
                SearchBox.QuerySubmitted -= OnQuerySubmitted;
                
                
                _imageChooserView?.MaybeUnconventionalDispose(unconventionalDispose);
                _imageChooserView = null;
                
                _symbolFilterView?.Dispose();
                _symbolFilterView = null;
                
                // DataContextHandler goes last, after everything that reads ViewModel has been
                // unhooked.
                DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
            }
        }
        
        /// <summary>
        /// The highlight is drawn by the opacity of a named border in the item template, not by
        /// GridView selection, because grid selection is cleared after every pick. A null container
        /// or a template without that border leaves nothing changed.
        /// </summary>
        private static void SetSelectionState(GridViewItem? gridViewItem, bool isSelected)
        {

            var symbolImage = gridViewItem?.FindChild("SymbolImageSelectionBorder");

            if (symbolImage != null)
            {
                symbolImage.Opacity = isSelected ? 1.0 : 0.0;
            }
            
        }
    }
}
