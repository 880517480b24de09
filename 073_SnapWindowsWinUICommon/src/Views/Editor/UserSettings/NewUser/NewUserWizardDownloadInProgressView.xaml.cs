/*
 * Wizard page view whose typed ViewModel property exposes the page's data context as the
 * download-in-progress view model.
 */
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardDownloadInProgressView : WizardPageBase
{
	public NewUserWizardDownloadInProgressView()
	{
		// Loads the page's XAML markup.
		this.InitializeComponent();
	}

	/// <summary>
	/// Reads DataContext on each access, and throws if it holds another type.
	/// </summary>
	public NewUserWizardDownloadInProgressViewModel ViewModel => (NewUserWizardDownloadInProgressViewModel)this.DataContext;
}
