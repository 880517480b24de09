/*
 * Dialog that shows a page-set product from its view model and releases the embedded store product
 * view when it is disposed.
 */
#nullable enable
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class PageSetProductDialogView : SnapDialog
    {
        public PageSetProductDialogView(PageSetProductDialogViewModel viewModel) : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        public new PageSetProductDialogViewModel ViewModel => (PageSetProductDialogViewModel)DataContext;
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs only on explicit disposal; the null-conditional call and the cleared field
                // below make a repeated Dispose skip the view.
                StoreProductView?.UnconventionalDispose();
                StoreProductView = null!;
            }

            // Base cleanup runs whether or not disposing is true.
            base.Dispose(disposing);
        }
    }
}
#nullable restore
