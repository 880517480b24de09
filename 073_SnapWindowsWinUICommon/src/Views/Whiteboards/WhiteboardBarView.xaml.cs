/*
 * Shows whiteboard items in a grid list and marks the selected one with a thick border, scrolling
 * it into view. A click writes the item into the view model, and a static one-way binding copies
 * the view model's SelectedWhiteboardItem back into this view's property, whose setter redraws the
 * highlight. When list containers are first realized, short timers apply the highlight, and a
 * change to the view model's whiteboard collection re-arms that step. HandleNewDataContext wires
 * the collection and the binding for the current view model, and Dispose detaches all of it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Collections.Specialized;
using System.Linq.Expressions;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards
{
    /// <summary>
    /// WhiteboardBarView UserControl. 
    /// </summary>
    public sealed partial class WhiteboardBarView : Grid, IDisposable, IDataContextHandlerOwner
    {
        /// <summary>
        /// Shared by all instances; it maps only the view model's SelectedWhiteboardItem onto this
        /// view's property of the same name.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<WhiteboardBarView, WhiteboardBarViewModel> BindingDescription = new SimpleOneWayBindingDescription<WhiteboardBarView, WhiteboardBarViewModel>()
            .Add(v => v.SelectedWhiteboardItem, vm => vm.SelectedWhiteboardItem);

        private SimpleOneWayBindingContext<WhiteboardBarView, WhiteboardBarViewModel> _bindingContext;
        /// <summary>
        /// False until a timed highlight has run; the collection-changed handler sets it back to
        /// false.
        /// </summary>
        private bool _initializedSelection;
        private WhiteboardItem _selectedWhiteboardItem;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WhiteboardBarView" /> class.
        /// </summary>
        /// <param name="viewModel"></param>
        public WhiteboardBarView(WhiteboardBarViewModel viewModel)
        {
            this.InitializeComponent();

            WhiteboardList.ItemClick += OnWhiteboardItemSelected;

            // Initialize selection
            WhiteboardList.ContainerContentChanging += OnContainerContentChanging;

            DataContextHandler = new DataContextHandler(this, viewModel);
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// ViewModel.
        /// </summary>
        public WhiteboardBarViewModel ViewModel
        {
            // Yields null while DataContext is null and throws if it holds another type.
            get => (WhiteboardBarViewModel)this.DataContext;
        }
        // SelectedWhiteboardItem
        public WhiteboardItem SelectedWhiteboardItem
        {
            get => _selectedWhiteboardItem;
            set
            {
                // UpdateItemHighlight decides thickness from the view model's current selection,
                // not from its argument, so the old item loses its border only if the view model
                // already holds the new value, as it does when the binding sets this.
                UpdateItemHighlight(FindItemByValue(_selectedWhiteboardItem), _selectedWhiteboardItem); // Clear old highlight
                _selectedWhiteboardItem = value;
                UpdateItemHighlight(FindItemByValue(_selectedWhiteboardItem), _selectedWhiteboardItem); // Highlight new item
            }
        }
        #endregion // Properties

        #region Methods
        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // Lets a change in the whiteboard list re-arm the timed highlight in
            // OnContainerContentChanging.
            ViewModel.Whiteboards.CollectionChanged += OnWhiteboardsCollectionChanged;

            // The old binding is disposed first so only one binding feeds SelectedWhiteboardItem
            // at a time.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<WhiteboardBarView, WhiteboardBarViewModel>(this, ViewModel, BindingDescription, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the disposing path does any work.
            if (!disposing) return;
            {
                WhiteboardList.ItemClick -= OnWhiteboardItemSelected;
                WhiteboardList.ContainerContentChanging -= OnContainerContentChanging;
                ViewModel.Whiteboards.CollectionChanged -= OnWhiteboardsCollectionChanged;
                _bindingContext?.Dispose();
                _bindingContext = null;
                DataContextHandler?.Dispose();
            }
        }

        private void OnWhiteboardItemSelected(object sender, ItemClickEventArgs e)
        {
            // Called on user selection
            if (e.ClickedItem is not WhiteboardItem whiteboardItem) return;
            // The view property is not set here; the binding carries the new value back and runs
            // its setter.
            ViewModel.SelectedWhiteboardItem = whiteboardItem;
        }

        /// <summary>
        /// While the flag is false, each realized container starts its own timer, so every
        /// container realized before the first tick gets its border set, thick only where it
        /// matches the selection.
        /// </summary>
        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            // called when items are brought into view (that why timer necessary)
            if (_initializedSelection) return;
            var itemContainer = args.ItemContainer as GridViewItem;
            var item = args.Item as WhiteboardItem;

            // Wait 100 ms for items to become available, then highlight selected item, while all items remain in view
            DispatcherTimer selectTimer = new DispatcherTimer();
            selectTimer.Interval = TimeSpan.FromMilliseconds(100);
            selectTimer.Tick += (s, o) =>
            {
                UpdateItemHighlight(itemContainer, item);
                selectTimer.Stop();
                _initializedSelection = true;
            };

            selectTimer.Start();
        }

        // Update item with highlight (thick border on border)
        private void UpdateItemHighlight(DependencyObject container, WhiteboardItem whiteboardItem)
        {
            // Any missing container, item, id or view model selection leaves the border unchanged.
            if (container == null || whiteboardItem == null) return;
            var containerId = whiteboardItem.Whiteboard?.UniqueId;
            var selectedId = ViewModel?.SelectedWhiteboardItem?.Whiteboard?.UniqueId;
            if (containerId == null || selectedId == null) return;
            var isSelected = containerId.Value.Equals(selectedId.Value);

            // update border (thick if selected)
            if (container.FindChild("WhiteboardItemGrid") is Grid whiteboardItemGrid)
            {
                // A matching item gets a 4-pixel border on all sides; any other item gets none.
                whiteboardItemGrid.BorderThickness = isSelected ? new Thickness(4) : new Thickness(0);
            }

            // bring into view if highlighted
            if (isSelected)
            {
                // Only the selected item is scrolled to, so the list follows the selection.
                WhiteboardList.ScrollIntoView(whiteboardItem);
            }
        }

        private GridViewItem FindItemByValue(WhiteboardItem whiteboardItem)
        {
            // find the GridViewItem container of the given item
            if (WhiteboardList.Items == null) return null;
            var i = 0;
            // Each element is cast to WhiteboardItem, and the counter tracks its index for
            // ContainerFromIndex.
            foreach (WhiteboardItem item in WhiteboardList.Items)
            {
                if (item.Equals(whiteboardItem))
                {
                    // Returns null when that index has no realized container, and the highlight
                    // step then does nothing.
                    return WhiteboardList.ContainerFromIndex(i) as GridViewItem;
                }
                i++;
            }

            return null;
        }

        /// <summary>
        /// Resetting the flag makes the next container realization run the timed highlight again.
        /// </summary>
        private void OnWhiteboardsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // When whiteboards change
            _initializedSelection = false;
        }
        #endregion // Methods
    }
}
