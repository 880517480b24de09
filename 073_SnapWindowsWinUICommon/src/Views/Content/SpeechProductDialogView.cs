/*
 * Dialog that puts a speech-product view model on a handler element's data context and releases
 * its nested store-product view on disposal.
 */
#nullable enable


namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class SpeechProductDialogView : global::Snap.Windows.WinUI.Common.Views.Common.SnapDialog
    {
        public SpeechProductDialogView(global::Snap.Core.ViewModels.Content.SpeechProductDialogViewModel viewModel) : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// Reads the dialog's own DataContext; the direct cast throws if it holds another type.
        /// </summary>
        public global::Snap.Core.ViewModels.Content.SpeechProductDialogViewModel ViewModel => (global::Snap.Core.ViewModels.Content.SpeechProductDialogViewModel)DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StoreProductView?.UnconventionalDispose();
                // Clearing the field makes a repeated Dispose skip this release through the null
                // check.
                StoreProductView = null;
            }


            // Base cleanup runs whether or not disposing is true.
            base.Dispose(disposing);
        }
    }
}
