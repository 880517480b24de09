using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Converters;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Converters;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Editor;

namespace Snap.Core.ViewModels.Common
{
	/// <summary>
	/// View model that provides a dropdown style selection of all the possible enumeration values.
	/// </summary>
	public class EnumPickerViewModel : LocalizablePropertyViewModel<Enum>, IEditorViewModel
	{
		#region Member Variables

		/// <summary>
		/// Flag that tells us whether or not the <c>Value</c> property was set directly.
		/// </summary>
		/// <remarks>
		/// This is used to avoid infinite ValueChanged loops when the <see cref="SelectedItem"/> is manually set.
		/// </remarks>
		private bool _baseValuePropertyWasSetDirectly = true;
		protected EnumItem<Enum> _selectedItem;

		#endregion

		/// <summary>
		/// Construct a new instance of the picker view model based on an enumeration type.
		/// </summary>
		/// <param name="titleKey">Key for the localized string to show as the title.</param>
		/// <param name="overrideEnum">
		/// Optional values of the Enum to offer. If <see langword="null"/>, offers all values of the type of the property being edited.
		/// </param>
		/// <param name="converter">
		/// Optional converter to apply to values of the Enum type.
		/// If this is null, then we attempt to lookup a value converter in the <see cref="IValueConverterLookup"/> based on the type matching for the given Enum.
		/// </param>
		public EnumPickerViewModel(object ownerInstance, string propertyName, string titleKey, string parentTitleKey,
			IEnumerable<Enum> overrideEnum = null, IMvxValueConverter converter = null, bool trackCreation = true)
			: base(ownerInstance, propertyName, titleKey, parentTitleKey)
		{
			// Uses the converter passed in if there is one; otherwise looks one up by the property
			// type's name. If the lookup result is not an IMvxValueConverter, the items get a null
			// converter.
			var enumConverter = converter ??
								CoreIoc.Provider.Resolve<IValueConverterLookup>()
									.Find(_propertyInfo.PropertyType.Name) as IMvxValueConverter;
			// A null override offers every value of the property's enum type. An empty override
			// gives an empty list and no selection.
			if (overrideEnum == null)
			{
				InitValues(enumConverter);
			}
			else
			{
				ValueOptions = overrideEnum.Select(x => new EnumItem<Enum>(x, enumConverter)).ToList();
			}
			// The static Equals tolerates a null Value. If the current value is not among the
			// options, nothing starts selected.
			_selectedItem = ValueOptions.FirstOrDefault(x => Equals(x.Value, Value));
			if (_selectedItem != null)
				_selectedItem.IsSelected = true;
			SelectItemCommand = new MvxCommand<EnumItem<Enum>>(value => SelectedItem = value);

			Localize();
		}
		
		public IEnumerable<EnumItem<Enum>> ValueOptions
		{
			get { return _valueOptions; }
			private set
			{
				if (Equals(_valueOptions, value)) return;
				_valueOptions = value;
				RaisePropertyChanged(() => ValueOptions);
			}
		}

		IEnumerable<EnumItem<Enum>> _valueOptions;

		/// <summary>
		/// Command that is invoked when an item is selected.
		/// </summary>
		public IMvxCommand SelectItemCommand { get; }

		public Action ValueChangedAction
		{
			get { return _valueChangedAction; }
			set
			{
				if (Equals(_valueChangedAction, value)) return;
				_valueChangedAction = value;
				RaisePropertyChanged(() => ValueChangedAction);
			}
		}

		Action _valueChangedAction;

		/// <summary>
		/// The currently selected item from <see cref="ValueOptions"/>.
		/// </summary>
		public virtual EnumItem<Enum> SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				// Re-assigning the same item is a no-op, so Value is not written again.
				if (Equals(_selectedItem, value)) return;
				if (_selectedItem != null) 
					_selectedItem.IsSelected = false;
				_selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
				if (_selectedItem != null)
					_selectedItem.IsSelected = true;

				// The flag is cleared while Value is written so that OnValueChanged does not
				// search ValueOptions again for an item that is already selected. It is restored
				// straight afterwards.
				_baseValuePropertyWasSetDirectly = false;
				Value = _selectedItem?.Value;
				_baseValuePropertyWasSetDirectly = true;
			}
		}

		public IPageSetEditor Editor
		{
			get { return _editor; }
			set
			{
				if (Equals(_editor, value)) return;
				_editor = value;
				RaisePropertyChanged(() => Editor);
			}
		}

		IPageSetEditor _editor;

		#region ILocalizable

		public override void Localize()
		{
			// The items are localized before the base localization.
			foreach (var t in ValueOptions)
				t.Localize();
			base.Localize();
		}

		#endregion

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// This runs only when Value was set from outside SelectedItem. The backing field is
			// updated directly, which bypasses the setter and avoids a loop, so the change is
			// raised by name.
			if (_baseValuePropertyWasSetDirectly)
			{
				if (_selectedItem != null)
					_selectedItem.IsSelected = false;
				_selectedItem = ValueOptions.FirstOrDefault(x => x.Value.Equals(Value));
				if (_selectedItem != null)
					_selectedItem.IsSelected = true;
				RaisePropertyChanged("SelectedItem");
			}
			// Runs for both paths, whether the change came from the picker or from a direct Value
			// write.
			ValueChangedAction?.Invoke();
		}

		/// <summary>
		/// Init the value options with an item for every possible value of the edited property's enum type.
		/// </summary>
		private void InitValues(IMvxValueConverter converter)
		{
			// Enum.GetValues returns one entry per named member, so aliased names sharing a value
			// appear as separate items.
			var values = Enum.GetValues(_propertyInfo.PropertyType).Cast<Enum>();
			ValueOptions = values.Select(x => new EnumItem<Enum>(x, converter)).ToList();
		}
	}
}
