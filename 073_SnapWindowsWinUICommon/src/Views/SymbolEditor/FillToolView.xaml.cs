/*
 * Code-behind for the fill tool panel, a Grid whose XAML binds to the FillToolViewModel handed to
 * its constructor.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.SymbolEditor;
using Snap.Core.ViewModels.SymbolEditor;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor;
public partial class FillToolView : Grid
{
    /// <summary>
    /// Yields null if DataContext is later replaced by another type.
    /// </summary>
    public FillToolViewModel ViewModel => DataContext as FillToolViewModel;

    public FillToolView(FillToolViewModel vm)
    {
        this.InitializeComponent();
        this.DataContext = vm;
    }
}
