/*
 * Code-behind for an editor page that builds its XAML layout and exposes its DataContext typed as
 * its view model.
 */
namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

public partial class GazeSelectionOffscreenMenuView : Snap.Windows.WinUI.Common.Views.Common.EditorPage
{
    public GazeSelectionOffscreenMenuView()
    {
        InitializeComponent();
    }

    public Snap.Core.ViewModels.Editor.UserSettings.Access.GazeSelectionOffscreenMenuViewModel ViewModel
    {
        // Yields null while DataContext is unset; any other type fails the cast.
        get => (Snap.Core.ViewModels.Editor.UserSettings.Access.GazeSelectionOffscreenMenuViewModel)DataContext;
    }
}
