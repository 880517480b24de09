using System;
using System.Linq;
using MvvmCross;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Snap.Windows.WinUI.Common.Views.Common;
using Windows.Foundation;
using Snap.Core.ViewModels;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public sealed partial class GenericFontSizePickerView
    {
        #region  fields

        /// <summary>
        ///     The binding description.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<GenericFontSizePickerView, GenericFontSizePickerViewModel>
            BindingDescription;

        /// <summary>
        ///     The binding context.
        /// </summary>
        private SimpleOneWayBindingContext<GenericFontSizePickerView, GenericFontSizePickerViewModel> _bindingContext;

        /// <summary>
        /// The selected font size
        /// </summary>
        private float _selectedFontSize;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes static members of the <see cref="GenericFontSizePickerView" /> class.
        /// </summary>
        static GenericFontSizePickerView()
        {
            var description =
                new SimpleOneWayBindingDescription<GenericFontSizePickerView, GenericFontSizePickerViewModel>();
            // The view model's Value is pushed into SelectedFontSize, and its setter moves the
            // tick.
            description.Add(v => v.SelectedFontSize, vm => vm.Value);
            BindingDescription = description;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GenericFontSizePickerView" /> class.
        /// </summary>
        public GenericFontSizePickerView()
        {
            InitializeComponent();
            FontSizePickerList.SelectionChanged += ListViewSelectionChanged;
            FontSizePickerList.ContainerContentChanging += OnContainerContentChanging;
        }

        #endregion

        #region Public Properties

        public GenericFontSizePickerViewModel ViewModel =>
            (GenericFontSizePickerViewModel)DataContext;

        /// <summary>
        /// Gets or sets the font size to be selected.
        /// </summary>
        /// <value>
        /// The font size to automatically select.
        /// </value>
        public float SelectedFontSize
        {
            get => _selectedFontSize;
            set
            {
                // update the visibility of the tick
                SetCheckVisibility(FindItemByValue(_selectedFontSize), false);
                // Clear the tick on the old size before storing the new one. FindItemByValue reads
                // _selectedFontSize, so assigning first would leave the old tick showing.
                _selectedFontSize = value;
                SetCheckVisibility(FindItemByValue(_selectedFontSize), true);
            }
        }

        #endregion

        #region Methods

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // The setter may run before the list has created its containers, which leaves nothing
            // to tick. So the tick is applied again once the page has loaded.
            SetCheckVisibility(FindItemByValue(_selectedFontSize), true);
        }

        /// <summary>
        ///     Initializes the bindings.
        /// </summary>
        protected override void InitializeBindings()
        {
            // Dispose any earlier context so that bindings to a previous view model do not stay
            // active.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext =
                new SimpleOneWayBindingContext<GenericFontSizePickerView, GenericFontSizePickerViewModel>(
                    this,
                    ViewModel,
                    BindingDescription,
                    true);
        }

        /// <summary>
        ///     Disposes this instance of the view.
        /// </summary>
        /// <param name="disposing">Whether the class should dispose instance resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FontSizePickerList.SelectionChanged -= ListViewSelectionChanged;
                FontSizePickerList.ContainerContentChanging -= OnContainerContentChanging;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Method invoked when the selected font size has changed in the list.
        /// </summary>
        /// <param name="sender">The <see cref="ListView" />.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs" />.</param>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontSizePickerList.SelectedItem is not FontSizeInfo fontSize)
            {
                return;
            }

            ViewModel.Value = fontSize.Size;
            if (FontSizePickerList.ContainerFromItem(fontSize) is ListViewItem item)
            {
                // Deselecting leaves the tick as the only marker and lets the same size be picked
                // again. The resulting SelectionChanged has no selected item and returns at the
                // guard above.
                item.IsSelected = false;
            }
        }

        private void OnContainerContentChanging(
            ListViewBase sender,
            ContainerContentChangingEventArgs args)
        {
            var lvi = args.ItemContainer as ListViewItem;
            var fontSize = args.Item as FontSizeInfo;
            // Containers are recycled as the list scrolls, so the tick is reset for every item
            // shown. Otherwise a reused container could keep a tick from another size. Comparing
            // against float.Epsilon means only an exact size match gets the tick.
            var visible = fontSize is not null && Math.Abs(fontSize.Size - _selectedFontSize) < float.Epsilon;

            // update the visibility of the tick
            SetCheckVisibility(lvi, visible);
        }

        /// <summary>
        /// Sets the visibility of the check icon on a list item.
        /// </summary>
        /// <param name="listViewItem">The list view item.</param>
        /// <param name="visible">if set to <c>true</c> [visible].</param>
        private static void SetCheckVisibility(ListViewItem listViewItem, bool visible)
        {
            // The name must match the x:Name of the SymbolIcon in the item template.
            if (listViewItem?.FindChild("CheckIcon") is SymbolIcon icon)
            {
                icon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Find the appropriate list view item to match the given font size.
        /// </summary>
        /// <param name="fontSize">The font size.</param>
        /// <returns>The list view item.</returns>
        private ListViewItem FindItemByValue(float fontSize)
        {
            if (FontSizePickerList.Items == null)
            {
                return null;
            }

            // Every item must be a FontSizeInfo, or this cast throws.
            var specificSize = (FontSizeInfo)FontSizePickerList.Items.FirstOrDefault(
                fs => Math.Abs(((FontSizeInfo)fs).Size - fontSize) < float.Epsilon);
            // This returns null for items whose container is not realized. Those get their tick
            // from OnContainerContentChanging when they come into view.
            return FontSizePickerList.ContainerFromItem(specificSize) as ListViewItem;
        }

        #endregion
    }
}
