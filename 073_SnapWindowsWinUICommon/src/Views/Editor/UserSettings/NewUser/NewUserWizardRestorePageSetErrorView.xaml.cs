/*
 * A wizard page whose code-behind loads its XAML and exposes its DataContext as a typed view
 * model.
 */
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardRestorePageSetErrorView : WizardPageBase
{
    public NewUserWizardRestorePageSetErrorView()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Throws InvalidCastException if DataContext holds another type, and returns null while it is
    /// unset.
    /// </summary>
    public NewUserWizardRestorePageSetErrorViewModel ViewModel => (NewUserWizardRestorePageSetErrorViewModel)DataContext;
}
