/*
 * Hosts a brush size panel: the constructor loads the XAML layout, then binds it to the given view
 * model by making it the data context.
 */
using Snap.Core.ViewModels.SymbolEditor;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor
{
    public partial class BrushSizeView : Grid
    {
        public BrushSizeView(BrushSizeViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }

        public BrushSizeViewModel ViewModel => DataContext as BrushSizeViewModel;
    }
}
