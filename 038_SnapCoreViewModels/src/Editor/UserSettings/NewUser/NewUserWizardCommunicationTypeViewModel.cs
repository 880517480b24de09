/*
 * Builds the wizard's first page from the given communication types. It turns each type into a
 * selectable item with its image and age-label key, sorted by enum value. Each item's select
 * command calls back into the SelectedCommunicationTypeItem setter. That setter moves the
 * IsSelected flag to the new item, turns Next on or off and then invokes the optional selection
 * callback. The prompt text is formatted from the user name and rebuilt whenever the name changes
 * or Localize runs, and Localize also re-localizes every item.
 */
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

/// <summary>
/// Represents the entry page of the New User Wizard.
/// Prompt and description text are added, in addition to being given the list of available <see cref="CommunicationTypeOptions"/>.
/// </summary>
public class NewUserWizardCommunicationTypeViewModel : NewUserWizardPageViewModelBase
{
	private readonly IResourceService _resourceService;
	private readonly Action? _onSelectionChanged;

	private UserCommunicationTypeItem? _selectedCommunicationTypeItem;
	private string _userName;
	private string _promptText;
	private IEnumerable<UserCommunicationTypeItem> _communicationTypeOptions;

	public NewUserWizardCommunicationTypeViewModel(NewUserWizardViewModel parentViewModel, IEnumerable<UserCommunicationType> communicationTypes,
		string userName, Action? onSelectionChanged) : base(parentViewModel)
	{
		_userName = userName;
		_onSelectionChanged = onSelectionChanged;

		// Must be resolved before InitializeCommunicationTypeItems runs, because
		// GetCommunicationTypeImage reads it.
		_resourceService = Ioc.CoreIoc.Provider.Resolve<IResourceService>();

		CheckmarkImage = _resourceService.GetImage("checkmark_green.emf");
		CommunicationTypeOptions = InitializeCommunicationTypeItems(communicationTypes);

		// Runs after CommunicationTypeOptions is built because Localize iterates it; this call
		// also produces the first PromptText.
		Localize();
	}

	public override NewUserWizardPageType PageType => NewUserWizardPageType.CommunicationType;

	public string UserName
	{
		get => _userName;
		set
		{
			if (string.Equals(_userName, value, StringComparison.Ordinal))
			{
				return;
			}

			_userName = value;

			RaisePropertyChanged(nameof(UserName));
			// Reached only when the name differs by ordinal comparison, so setting the same name
			// does not rebuild the prompt.
			UpdatePromptText();
		}
	}

	public string PromptText
	{
		get => _promptText;
		private set
		{
			if (string.Equals(_promptText, value, StringComparison.Ordinal))
			{
				return;
			}

			_promptText = value;

			RaisePropertyChanged(nameof(PromptText));
		}
	}

	public IEnumerable<UserCommunicationTypeItem> CommunicationTypeOptions
	{
		get => _communicationTypeOptions;
		private set
		{
			if (Equals(_communicationTypeOptions, value))
			{
				return;
			}

			_communicationTypeOptions = value;

			RaisePropertyChanged(nameof(CommunicationTypeOptions));
		}
	}

	/// <summary>
	/// Derived from the selected item, falling back to Unspecified while nothing is selected.
	/// </summary>
	public UserCommunicationType SelectedCommunicationType => _selectedCommunicationTypeItem?.CommunicationType ?? UserCommunicationType.Unspecified;

	public UserCommunicationTypeItem? SelectedCommunicationTypeItem
	{
		get => _selectedCommunicationTypeItem;
		// Private, so in practice it is reached through the item callbacks created in
		// InitializeCommunicationTypeItems.
		private set
		{
			if (Equals(_selectedCommunicationTypeItem, value))
			{
				return;
			}

			// Clears the old item first so the previously chosen row stops showing as selected.
			if (_selectedCommunicationTypeItem != null)
			{
				_selectedCommunicationTypeItem.IsSelected = false;
			}

			_selectedCommunicationTypeItem = value;

			RaisePropertyChanged(nameof(SelectedCommunicationTypeItem));

			if (_selectedCommunicationTypeItem != null)
			{
				_selectedCommunicationTypeItem.IsSelected = true;
			}

			// Next is enabled only while an item is selected; setting null disables it.
			NextEnabled = (_selectedCommunicationTypeItem != null);
			// SelectedCommunicationType has no setter of its own, so its change is announced here.
			RaisePropertyChanged(nameof(SelectedCommunicationType));

			// Invoked last so the callback sees the new selection and the updated NextEnabled.
			_onSelectionChanged?.Invoke();
		}
	}

	public IBritezaImage CheckmarkImage { get; }

	public override void Localize()
	{
		base.Localize();

		UpdatePromptText();

		foreach (var communicationTypeItem in CommunicationTypeOptions)
		{
			communicationTypeItem.Localize();
		}
	}

	private void UpdatePromptText()
	{
		// The localized format string receives the current user name as its argument.
		PromptText = string.Format(Strings.UserCommunicationTypePromptFormat, _userName);
	}

	private IBritezaImage? GetCommunicationTypeImage(UserCommunicationType type)
	{
		// Any type outside these four, such as Unspecified, gets no image.
		return type switch
		{
			UserCommunicationType.Symbols => _resourceService.GetImage("SymbolCommunicationType.png"),
			UserCommunicationType.Text => _resourceService.GetImage("TextCommunicationType.png"),
			UserCommunicationType.Aphasia => _resourceService.GetImage("AphasiaCommunicationType.png"),
			UserCommunicationType.BlankTemplate => _resourceService.GetImage("BlankTemplateCommunicationType.png"),
			_ => null,
		};
	}

	private string? GetAgeLabelKey(UserCommunicationType type)
	{
		// Unmatched types yield a null key, which the item passes to the localizer as-is.
		return type switch
		{
			UserCommunicationType.BlankTemplate
				or UserCommunicationType.Symbols
				or UserCommunicationType.Text => "AllAges",
			UserCommunicationType.Aphasia => "Adults",
			_ => null,
		};
	}

	private IEnumerable<UserCommunicationTypeItem> InitializeCommunicationTypeItems(IEnumerable<UserCommunicationType> communicationTypes)
	{
		// ToList builds the items once; left lazy, each enumeration would create new items, and
		// IsSelected changes would be lost.
		return (from communicationType in communicationTypes
			orderby communicationType
			select new UserCommunicationTypeItem(communicationType, GetCommunicationTypeImage(communicationType), GetAgeLabelKey(communicationType),
				item => { SelectedCommunicationTypeItem = item; })).ToList();
	}
}
