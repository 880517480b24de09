using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

/// <summary>
/// The wizard's page for how the new user communicates; each option selects itself.
/// </summary>
public sealed partial class NewUserWizardCommunicationTypeView : WizardPageBase
{
    public NewUserWizardCommunicationTypeView() => InitializeComponent();

    public NewUserWizardCommunicationTypeViewModel ViewModel => (NewUserWizardCommunicationTypeViewModel)DataContext;
}
