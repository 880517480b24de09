/*
 * WinUI editor page code-behind that loads its XAML markup and exposes its DataContext as a typed
 * view model.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public sealed partial class VisualTimerParametersView : EditorPage
{
    public VisualTimerParametersView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Casts on every read, so a DataContext of another type throws InvalidCastException, while a
    /// null DataContext returns null.
    /// </summary>
    public VisualTimerParametersViewModel ViewModel => (VisualTimerParametersViewModel)DataContext;
}
