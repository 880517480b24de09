/*
 * A wizard page view that exposes its DataContext as a typed BackupUserToQuadaDorNameViewModel.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

public sealed partial class BackupUserToQuadaDorNameView : WizardPageBase
{
    public BackupUserToQuadaDorNameView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Casts on each read, so a DataContext of another type throws InvalidCastException and a null
    /// one returns null.
    /// </summary>
    public BackupUserToQuadaDorNameViewModel ViewModel => (BackupUserToQuadaDorNameViewModel)DataContext;
}
