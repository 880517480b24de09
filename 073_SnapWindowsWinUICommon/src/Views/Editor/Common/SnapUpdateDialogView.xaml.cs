/*
 * Shows an update dialog for a SnapUpdateDialogViewModel: the constructor stores the view model as
 * the data context of DataContextHandler, and ViewModel reads it back with its concrete type.
 */
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common;

public sealed partial class SnapUpdateDialogView : SnapDialog
{
    /// <summary>
    /// The string passed to the base constructor names the style the dialog uses.
    /// </summary>
    public SnapUpdateDialogView(SnapUpdateDialogViewModel viewModel) : base("SnapContentDialogStyle")
    {
        InitializeComponent();

        DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// This gives null if the data context is null, and throws InvalidCastException if it has been
    /// replaced with an object of another type.
    /// </summary>
    public SnapUpdateDialogViewModel ViewModel => (SnapUpdateDialogViewModel)DataContextHandler.DataContext;
}
