/*
 * Builds the erase tool panel around its view model and, when that view model offers brush size
 * settings, adds a brush size view to the panel's stack.
 */
using Snap.Core.ViewModels.SymbolEditor;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    public partial class EraseToolView : Grid
    {
        private BrushSizeView _brushSizeView;

        public EraseToolView(EraseToolViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            // Must come after DataContext is set: assigning this property runs the setter, which
            // builds the child view.
            BrushSizeViewModel = vm.BrushSizeViewModel;
        }

        public EraseToolViewModel ViewModel => DataContext as EraseToolViewModel;

        public BrushSizeViewModel BrushSizeViewModel
        {
            // Reads through ViewModel, so this throws if DataContext is not an EraseToolViewModel.
            get => ViewModel.BrushSizeViewModel;
            set
            {
                // Null takes the current child view out of the stack and forgets it.
                if (value == null && _brushSizeView != null)
                {
                    EraseToolStackPanel.Children.Remove(_brushSizeView);
                    _brushSizeView = null;
                }

                if (value == null)
                {
                    return;
                }

                _brushSizeView = new BrushSizeView(value);
                EraseToolStackPanel.Children.Add(_brushSizeView);
            }
        }
    }
}
