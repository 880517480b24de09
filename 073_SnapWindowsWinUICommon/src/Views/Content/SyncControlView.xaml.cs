/*
 * Dialog built with the "SnapContentDialogStyle" style that shows a WhatsNewViewModel, keeping it
 * as DataContextHandler's DataContext and reading it back through ViewModel.
 */
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class WhatsNewView : SnapDialog
    {
        public WhatsNewView(WhatsNewViewModel viewModel)
            : base("SnapContentDialogStyle")
        {
            InitializeComponent();

            DataContextHandler.DataContext = viewModel;
        }

        /// <summary>
        /// The cast throws if another type is later set as DataContext; a null DataContext yields
        /// null.
        /// </summary>
        public WhatsNewViewModel ViewModel => (WhatsNewViewModel)DataContextHandler.DataContext;
    }
}
