using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Common;
using Snap.Core.EntityModel;
using Microsoft.UI.Xaml;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Dialog that hosts a SinglePageGridView.  The Canvas is sized to the dialog frame and the SinglePageGridView is
    /// positioned and sized on it from the grid frame relative to the dialog.
    /// </summary>
    public sealed partial class AccessibleAlertDialogView : AccessibleSnapDialog
    {
        public AccessibleAlertDialogView(AccessibleAlertDialogViewModel viewModel) : base()
        {
            InitializeComponent();

            DataContextHandler.DataContext = viewModel;
        }

        public AccessibleAlertDialogViewModel ViewModel => (AccessibleAlertDialogViewModel)DataContext;

        protected override void NotifyPageUiStateChangeBegin()
        {
            // Does nothing when there is no view model or page set yet. A DataContext of another
            // type makes the ViewModel cast throw.
            ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Loading, PageType.None);
        }

        protected override void NotifyPageUiStateChangeEnd()
        {
            ViewModel?.PageSetViewModel?.NotifyPageUiStateChanged(PageUiState.Visible, PageType.None);
        }

        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Assigned before base.OnLoaded, so the grid already has its view model when the base
            // load handling runs.
            GridView.ViewModel = ViewModel.GridViewModel;

            base.OnLoaded(sender, routedEventArgs);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only on explicit disposal; the finalizer path leaves managed objects alone.
                GridView.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
