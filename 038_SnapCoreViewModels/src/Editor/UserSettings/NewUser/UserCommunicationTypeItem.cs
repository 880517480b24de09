/*
 * View model for one row on the communication-type page. It holds a fixed type, image and
 * age-label key. It raises change notifications for its localized texts and its selection flag.
 * SelectCommand passes the item to the owner's callback, which decides whether the item becomes
 * selected.
 */
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Converters;
using System;
using System.ComponentModel;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

/// <summary>
/// View model for a use communication type that will be displayed as a list item in the <see cref="NewUserWizardCommunicationTypeViewModel"/>.
/// </summary>
public class UserCommunicationTypeItem : ILocalizable, INotifyPropertyChanged
{
	/// <summary>
	/// Static, so one converter instance serves every item.
	/// </summary>
	private static readonly UserCommunicationTypeValueConverter _communicationTypeValueConverter = new();

	private readonly string? _ageLabelKey;

	private string? _description;
	private string? _ageLabel;
	private bool _isSelected;

	public UserCommunicationTypeItem(UserCommunicationType type, IBritezaImage? image, string? ageLabelKey, Action<UserCommunicationTypeItem> onSelected)
	{
		CommunicationType = type;
		Image = image;
		_ageLabelKey = ageLabelKey;

		// The command does not set IsSelected itself; the owner's callback does that through its
		// selection setter.
		SelectCommand = new MvxCommand(() => onSelected(this));

		// Called here so Description and AgeLabel are filled before first display.
		Localize();
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	public UserCommunicationType CommunicationType { get; }

	public string? Description
	{
		get => _description;
		private set
		{
			if (string.Equals(_description, value, StringComparison.Ordinal))
			{
				return;
			}

			_description = value;

			RaisePropertyChanged(nameof(Description));
		}
	}

	public IBritezaImage? Image { get; }

	public string? AgeLabel
	{
		get => _ageLabel;
		private set
		{
			if (string.Equals(_ageLabel, value, StringComparison.Ordinal))
			{
				return;
			}

			_ageLabel = value;

			RaisePropertyChanged(nameof(AgeLabel));
		}
	}

	public bool IsSelected
	{
		get => _isSelected;
		set
		{
			// Skips the notification when the value is unchanged, so clearing an item that is
			// already unselected stays silent.
			if (_isSelected == value)
			{
				return;
			}

			_isSelected = value;

			RaisePropertyChanged(nameof(IsSelected));
		}
	}

	public IMvxCommand SelectCommand { get; }

	public void Localize()
	{
		// The converter's Name option yields the type's display name in the current
		// Strings.Culture.
		Description = (string)_communicationTypeValueConverter.Convert(CommunicationType, typeof(string), ValueConverterOption.Name, Strings.Culture);
		// The key may be null for types that have no age label.
		AgeLabel = Localizer.Instance.Localize(_ageLabelKey, Strings.Culture);
	}

	private void RaisePropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
