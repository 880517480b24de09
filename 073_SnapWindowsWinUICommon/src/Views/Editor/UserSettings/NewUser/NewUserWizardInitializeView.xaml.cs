/*
 * Code-behind for a wizard page that loads its XAML and reads its typed view model from
 * DataContext.
 */
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardInitializeView : WizardPageBase
{
    public NewUserWizardInitializeView() => InitializeComponent();

    /// <summary>
    /// The cast throws if DataContext holds another type, and yields null when DataContext is null.
    /// </summary>
    public NewUserWizardInitializeViewModel ViewModel => (NewUserWizardInitializeViewModel)DataContext;
}
