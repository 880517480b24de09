/*
 * Shows a voice engine product dialog, binding its view model through a named element and
 * releasing the store product view on disposal.
 */
namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class VoiceEngineProductDialogView : global::Snap.Windows.WinUI.Common.Views.Common.SnapDialog
    {
        public VoiceEngineProductDialogView(global::Snap.Core.ViewModels.Content.VoiceEngineProductDialogViewModel viewModel) : base("SnapContentDialogStyle")
        {
            // Must run first so that DataContextHandler exists before the view model is assigned
            // to it.
            InitializeComponent();

            DataContextHandler.DataContext = viewModel;
        }

        public global::Snap.Core.ViewModels.Content.VoiceEngineProductDialogViewModel ViewModel => (global::Snap.Core.ViewModels.Content.VoiceEngineProductDialogViewModel)DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StoreProductView?.Dispose();
                // Clearing the field makes a repeated Dispose call skip it through the
                // null-conditional.
                StoreProductView = null;
            }

            // Runs whether or not disposing is true.
            base.Dispose(disposing);
        }
    }
}
