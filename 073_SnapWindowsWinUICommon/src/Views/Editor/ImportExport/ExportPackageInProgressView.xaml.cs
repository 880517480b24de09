/*
 * Wizard page that loads its XAML layout and exposes its data context as the export-in-progress
 * view model.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.ImportExport;

public sealed partial class ExportPackageInProgressView : WizardPageBase
{
    public ExportPackageInProgressView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Gives null when DataContext is null, and throws when it holds another type.
    /// </summary>
    public ExportPackageInProgressViewModel ViewModel => (ExportPackageInProgressViewModel) DataContext;
}
