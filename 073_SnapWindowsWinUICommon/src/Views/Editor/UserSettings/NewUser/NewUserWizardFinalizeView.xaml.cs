/*
 * Shows the final step of the new-user wizard by mirroring two view model values into view
 * properties through a one-way binding description. When the restore-with-new-name flag is set, a
 * storyboard on the next button is started or stopped; when the raw name changes, the name text
 * box is refocused. InitializeBindings must run before bound values arrive, because it stores the
 * storyboard that the flag setter uses. Disposal stops the storyboard and releases the binding
 * context. On load, the text box gets focus if the view model reports that the user name already
 * exists.
 */
#nullable enable

using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Animation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardFinalizeView
{
	/// <summary>
	/// Maps each view property to the view model property of the same name, and is shared by every
	/// instance.
	/// </summary>
	private static readonly SimpleOneWayBindingDescription<NewUserWizardFinalizeView, NewUserWizardFinalizeViewModel> BindingDescription =
		new()
		{
			{ v => v.EnableRestoreUserWithNewName, vm => vm.EnableRestoreUserWithNewName },
			{ v => v.RawName, vm => vm.RawName }
		};

	private SimpleOneWayBindingContext<NewUserWizardFinalizeView, NewUserWizardFinalizeViewModel>? _bindingContext;
	private bool _enableRestoreUserWithNewName;
	private Storyboard? _newNameButtonStoryboard;
	private string? _rawName;

	public NewUserWizardFinalizeView()
	{
		InitializeComponent();
	}

	public new NewUserWizardFinalizeViewModel ViewModel => (NewUserWizardFinalizeViewModel)base.DataContext;

	public bool EnableRestoreUserWithNewName
	{
		get => _enableRestoreUserWithNewName;
		set
		{
			_enableRestoreUserWithNewName = value;
			UpdateNextButtonAnimation();
		}
	}

	public string? RawName
	{
		get => _rawName;
		set
		{
			// Unchanged values return early, so the text box is refocused only on a real change.
			if (value == _rawName)
			{
				return;
			}

			_rawName = value;
			// Hack: Exiting validation prompt state triggers escape/cancel behavior within the text box. Simply re-focusing the
			// textbox restores the correct state and allows the keyboard to be displayed.
			NewNameTextBox.SafeFocus(FocusState.Programmatic);
		}
	}

	protected override void InitializeBindings()
	{
		// Brittle but required. Ensures the animation configuration matches the markup configuration.
		Storyboard.SetTarget(TranslateStoryboard, NewNameNextButton);
		// The storyboard is stored before the binding context is created, so the field is set
		// before any bound setter can reach UpdateNextButtonAnimation.
		_newNameButtonStoryboard = TranslateStoryboard;
		// Any earlier context is disposed first, so repeated calls leave only one live binding.
		_bindingContext?.Dispose();
		_bindingContext = null;
		_bindingContext = new SimpleOneWayBindingContext<NewUserWizardFinalizeView, NewUserWizardFinalizeViewModel>(this, ViewModel,
			BindingDescription, true);
		base.InitializeBindings();
	}

	protected override void UnconventionalDispose(bool disposing)
	{
		if (disposing)
		{
			_newNameButtonStoryboard?.Stop();
			_newNameButtonStoryboard = null;
			_bindingContext?.Dispose();
			_bindingContext = null;
		}

		base.UnconventionalDispose(disposing);
	}

	protected override void OnLoaded(object sender, RoutedEventArgs e)
	{
		base.OnLoaded(sender, e);
		if (ViewModel.FinalizeState == NewUserWizardFinalizeViewModel.FinalizeStatus.UserNameAlreadyExists)
		{
			NewNameTextBox.SafeFocus(FocusState.Programmatic);
		}
	}

	private void UpdateNextButtonAnimation()
	{
		if (ViewModel.EnableRestoreUserWithNewName)
		{
			_newNameButtonStoryboard!.Begin();
		}
		else
		{
			_newNameButtonStoryboard!.Stop();
		}
	}
}
