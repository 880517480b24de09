/*
 * Shows a list of font names and marks the current one with a check icon. The static binding
 * description copies the view model's EffectiveFont into SelectedFontName, which moves the check
 * icon. Picking a font writes it back to EffectiveFont and clears the list selection, so only the
 * icon shows the choice. The container handler sets the icon again whenever a recycled container
 * gets a new item.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button
{
    /// <summary>
    /// A list of installed fonts to pick from.
    /// </summary>
    public sealed partial class FontPickerView : EditorPage
    {
        static FontPickerView()
        {
            var d = new SimpleOneWayBindingDescription<FontPickerView, FontPickerViewModel>();
            // One-way only: the view model's EffectiveFont feeds SelectedFontName, and the view
            // writes back through the selection handler instead.
            d.Add(v => v.SelectedFontName, vm => vm.EffectiveFont);

            BindingDescription = d;
        }

        public FontPickerView()
        {
            this.InitializeComponent();
            FontPickerList.ContainerContentChanging += OnContainerContentChanging;
            FontPickerList.SelectionChanged += ListViewSelectionChanged;
        }

        private static readonly SimpleOneWayBindingDescription<FontPickerView, FontPickerViewModel> BindingDescription;
        private SimpleOneWayBindingContext<FontPickerView, FontPickerViewModel> _bindingContext;
        private string _selectedFontName;

        public FontPickerViewModel ViewModel => (FontPickerViewModel)DataContext;

        /// <summary>
        /// The typeface to highlight with a check icon
        /// </summary>
        public string SelectedFontName
        {
            get => this._selectedFontName;
            set
            {
                // Clear the old item's check before storing the new name. FindItemByValue returns
                // null when no container is realized, and SetCheckVisibility ignores null, so such
                // items get their icon in OnContainerContentChanging.
                SetCheckVisibility(this.FindItemByValue(this._selectedFontName), false);
                this._selectedFontName = value;
                SetCheckVisibility(this.FindItemByValue(this._selectedFontName), true);
            }
        }

        protected override void InitializeBindings()
        {
            // Dispose any earlier context first, so repeated calls keep only one live binding.
            this._bindingContext?.Dispose();
            this._bindingContext = null;
            this._bindingContext = new SimpleOneWayBindingContext<FontPickerView, FontPickerViewModel>(this, this.ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detach both handlers so the list no longer calls back into a disposed view.
                this.FontPickerList.ContainerContentChanging -= OnContainerContentChanging;
                this.FontPickerList.SelectionChanged -= ListViewSelectionChanged;
                this._bindingContext?.Dispose();
                this._bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this.FontPickerList.SelectedItem is string fontFamily))
            {
                return;
            }

            this.ViewModel.EffectiveFont = fontFamily;
            // Clearing the selection raises SelectionChanged again with a null SelectedItem, and
            // the type check above returns early on it.
            this.FontPickerList.SelectedIndex = -1; // Always deselect
        }

        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (!(args.ItemContainer is ListViewItem listViewItem))
            {
                return;
            }

            // Set the icon both ways, because a recycled container may still show the check from
            // its previous font.
            var shouldShow = args.Item is string fontName && fontName == this._selectedFontName;
            SetCheckVisibility(listViewItem, shouldShow);
        }

        private static void SetCheckVisibility(ListViewItem listViewItem, bool visible)
        {
            var checkIcon = listViewItem?.FindChild("CheckIcon") as SymbolIcon;
            if (checkIcon is null)
            {
                return;
            }

            checkIcon.Visibility = visible ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        private ListViewItem FindItemByValue(string fontName)
        {
            if (this.FontPickerList.Items is null)
            {
                return null;
            }

            // If no name matches, FirstOrDefault gives null.
            var item = this.FontPickerList.Items.FirstOrDefault(f => (string)f == fontName);
            
            return this.FontPickerList.ContainerFromItem(item) as ListViewItem;
        }
    }
}
