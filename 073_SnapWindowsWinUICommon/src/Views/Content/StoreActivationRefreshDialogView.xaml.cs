/*
 * Shows a dialog whose view model comes in through the constructor and is read back through a
 * typed property.
 */
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class StoreActivationRefreshDialogView : SnapDialog
{
    public StoreActivationRefreshDialogView(StoreActivationRefreshDialogViewModel viewModel)
        : base("SnapContentDialogStyle")
    {
        this.InitializeComponent();
        this.DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// The cast throws if DataContext holds another type, and returns null when it is null.
    /// </summary>
    public StoreActivationRefreshDialogViewModel ViewModel => (StoreActivationRefreshDialogViewModel)this.DataContext;
}
