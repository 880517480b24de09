using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt;

/// <summary>
/// View for editing the parameters of the reset command
/// </summary>
public sealed partial class ResetAccessItParametersView : EditorPage
{
    public ResetAccessItParametersView()
    {
        // The x:Bind paths read ViewModel, a cast of DataContext, so DataContext must hold a
        // ResetAccessItParametersViewModel.
        InitializeComponent();
    }

    /// <summary> Gets the view model. </summary>
    public ResetAccessItParametersViewModel ViewModel => (ResetAccessItParametersViewModel)DataContext;
}
