using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

/// <summary>
/// The wizard's choice between a new user and a restore.
/// </summary>
public sealed partial class NewUserWizardSplashView : WizardPageBase
{
    public NewUserWizardSplashView() => InitializeComponent();

    public NewUserWizardSplashViewModel ViewModel => (NewUserWizardSplashViewModel)DataContext;
}
