using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

/// <summary>
/// Displays information about the backup user that is conflicting with the current user.  Contains a prompt and two radio
/// buttons, one for each user, whose content is the email address of that user.
/// </summary>
public sealed partial class BackupUserLoginConflictView : WizardPageBase
{
	public BackupUserLoginConflictView()
		: base()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// Nullable viewmodel because when designing this UsersViewModel is null and can cause an obscure and obfuscated exception.
	/// </summary>
	public BackupUserLoginConflictViewModel? ViewModel
		=> (BackupUserLoginConflictViewModel?)this.DataContext;

	protected override void InitializeBindings()
	{
		base.InitializeBindings();

		// DataContext must be a BackupUserLoginConflictViewModel by now, or reading ChosenAccount
		// throws.
		switch (this.ViewModel!.ChosenAccount)
		{
			// With no backup chosen, neither radio button is preselected.
			case BackupAccountOption.None:
				break;

			case BackupAccountOption.CurrentAccount:
				// Setting IsChecked here only shows the current choice; the Command runs only on a
				// click.
				this.CurrentAccountRadioButton.IsChecked = true;
				break;

			case BackupAccountOption.OtherUser:
				this.OtherAccountRadioButton.IsChecked = true;
				break;

			default:
				break;
		}
	}
}
