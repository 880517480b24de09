/*
 * Shows an InvalidPageDialogViewModel in a dialog built with the "SnapContentDialogStyle" style.
 * The view model is set as data context after the XAML initializes, and ViewModel casts it back.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public sealed partial class InvalidPageDialogView : SnapDialog
{
    public InvalidPageDialogView(InvalidPageDialogViewModel viewModel) : base("SnapContentDialogStyle")
    {
        this.InitializeComponent();

        this.DataContextHandler.DataContext = viewModel;
    }

    public InvalidPageDialogViewModel ViewModel => (InvalidPageDialogViewModel)DataContext;
}
