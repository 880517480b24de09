/*
 * Wraps a grid-dimension picker view model in a dialog that uses the named content dialog style.
 */
using Microsoft.UI.Xaml.Markup;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class PageSetPreferredGridDimensionPickerView : SnapDialog
{
    public PageSetPreferredGridDimensionPickerView(PageSetPreferredGridDimensionPickerViewModel viewModel) : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        
        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// Casts the dialog's own DataContext rather than DataContextHandler's, and throws if that
    /// holds another non-null type.
    /// </summary>
    public PageSetPreferredGridDimensionPickerViewModel ViewModel => (PageSetPreferredGridDimensionPickerViewModel)DataContext;
}
