namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class WizardDialogView : global::Snap.Windows.WinUI.Common.Views.Common.SnapDialog
    {
        public WizardDialogView(global::Snap.Core.ViewModels.Common.WizardViewModelBase viewModel) : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContext = viewModel;
        }


        /// <summary>
        /// The wizard's view model.
        /// </summary>
        public global::Snap.Core.ViewModels.Common.WizardViewModelBase ViewModel => (global::Snap.Core.ViewModels.Common.WizardViewModelBase)this.DataContext;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                NavigationStack?.Dispose();
                NavigationStack = null;
            }
            base.Dispose(disposing);
        }
    }
}
