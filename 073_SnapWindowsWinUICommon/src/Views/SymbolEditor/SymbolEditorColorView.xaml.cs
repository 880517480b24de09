/*
 * Shows a color-picking dialog bound to a SymbolEditorColorViewModel. Choosing a palette entry
 * writes it to the view model's CurrentColor. As each palette item container is prepared, its
 * "SelectionBorder" is drawn black when the item's ARGB matches CurrentColor and transparent
 * otherwise.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.ViewModels.SymbolEditor;
using Snap.Windows.WinUI.Common.Views.Common;
using static Snap.Windows.WinUI.Common.Views.Common.DependencyObjectExtensions;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    public partial class SymbolEditorColorView : SnapDialog
    {
        public SymbolEditorColorView(SymbolEditorColorViewModel vm) : base(null)
        {
            InitializeComponent();
            // ViewModel casts DataContext back, so DataContext must keep holding this view model.
            DataContext = vm;

            ColorPalettePicker.SelectionChanged += OnColorPaletteItemClicked;
            ColorPalettePicker.ContainerContentChanging += OnColorPaletteContainerContentChanged;
        }

        public SymbolEditorColorViewModel ViewModel => (SymbolEditorColorViewModel)DataContext;

        private void OnColorPaletteItemClicked(object sender, SelectionChangedEventArgs e)
        {
            var color = ColorPalettePicker.SelectedValue as BritezaColor;
         // The value is null when nothing is selected or it is not a BritezaColor, and
         // CurrentColor then keeps its last value.
         if (color != null)
          {
             ViewModel.CurrentColor = color;
          }
        }

        private void OnColorPaletteContainerContentChanged(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            var container = args.ItemContainer as GridViewItem;
            // Palette items must be BritezaColor, or this cast throws.
            var color = (BritezaColor)args.Item;
            // Matching on ARGB lets a different instance with the same value count as selected.
            var isSelected = color.ARGB == ViewModel.CurrentColor.ARGB;

            // Nothing changes when the container is not a GridViewItem or has no Border of that
            // name.
            if (container?.FindChild("SelectionBorder") is Border borderElement)
            {
                borderElement.BorderBrush = isSelected ? new SolidColorBrush(Microsoft.UI.Colors.Black) : new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            }
        }
    }
}
