/*
 * Wizard page for naming a new page set: it exposes its DataContext as the view model and, once
 * loaded, puts keyboard focus in the name box.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class NewPageSetNameView : WizardPageBase
{
	public NewPageSetNameView()
	{
		InitializeComponent();
	}

	public Snap.Core.ViewModels.Editor.PageSet.NewPageSetNameViewModel ViewModel
	{
		// A DataContext of another type makes this cast throw; a null DataContext yields null.
		get => (Snap.Core.ViewModels.Editor.PageSet.NewPageSetNameViewModel)DataContext;
	}

	protected override void OnLoaded( object sender, RoutedEventArgs routedEventArgs )
	{
		base.OnLoaded(sender, routedEventArgs);

		// Runs after the base load handling so the user can type the name at once.
		this.NameTextBox.Focus(FocusState.Programmatic);
	}
}
