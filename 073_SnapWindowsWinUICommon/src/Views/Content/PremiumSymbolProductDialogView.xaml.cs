/*
 * Dialog for a premium symbol product that takes its view model in the constructor and, when
 * disposed, releases its store product view before the base dialog's own disposal.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class PremiumSymbolProductDialogView : SnapDialog
{
    public PremiumSymbolProductDialogView(PremiumSymbolProductDialogViewModel viewModel) : base("SnapContentDialogStyle")
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;
    }

    public PremiumSymbolProductDialogViewModel ViewModel => (PremiumSymbolProductDialogViewModel)DataContext;

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            StoreProductView?.UnconventionalDispose();
            // Clearing the field makes a repeated Dispose call skip the release through the null
            // check above.
            StoreProductView = null;
        }
        base.Dispose(disposing);
    }
}
