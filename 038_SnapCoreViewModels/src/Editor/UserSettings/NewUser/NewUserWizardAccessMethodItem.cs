/*
 * Wraps one access method's type information as a selectable list entry for the new-user wizard,
 * exposing its type, texts, two images and an IsSelected flag. SelectCommand does not change
 * IsSelected itself. It passes this item to the callback given at construction, and whoever owns
 * that callback sets the flag. The flag raises PropertyChanged only when its value actually
 * changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using MvvmCross.Commands;
using PropertyChanged;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Briteza.Access;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
	public class NewUserWizardAccessMethodItem : INotifyPropertyChanged
	{
		private readonly AccessMethodTypeInfo _accessMethodInfo;
		private bool _isSelected;

		public NewUserWizardAccessMethodItem (AccessMethodTypeInfo accessMethodInfo, Action<NewUserWizardAccessMethodItem> onSelected)
		{
			_accessMethodInfo = accessMethodInfo;
			// GetImages returns a pair: Item1 becomes the still Image and Item2 the AnimatedImage.
			// Both are fixed for the item's lifetime.
			var imagePair = AccessMethodHelper.GetImages(accessMethodInfo.Type);
			Image = imagePair.Item1;
			AnimatedImage = imagePair.Item2;
			// The lambda captures this item, so the callback learns which entry was chosen without
			// needing a lookup.
			SelectCommand = new MvxCommand(() => onSelected(this));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public AccessMethodType AccessMethod => _accessMethodInfo.Type;

		public string TitleText => _accessMethodInfo.FriendlyName;

		public string DescriptionText => _accessMethodInfo.Description;

		public string StatusText => _accessMethodInfo.Status;

		public IBritezaImage Image { get; }

		public IBritezaImage AnimatedImage { get; }

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				if (_isSelected == value)
					return;
				_isSelected = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
			}
		}

		public IMvxCommand SelectCommand { get; }
	}
}
