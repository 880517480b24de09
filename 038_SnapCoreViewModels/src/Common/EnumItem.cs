/*
 * Wraps an enum value as a bindable list item with a display name and a selection flag. The
 * non-generic base holds the two notifying properties. The generic class stores the value and
 * builds FriendlyName from a value converter, the one passed in or one looked up by the enum
 * type's name, falling back to ToString.
 */
using MvvmCross.Converters;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using System;
using System.ComponentModel;
using System.Globalization;

// ReSharper disable ConvertToAutoPropertyWhenPossible

namespace Snap.Core.ViewModels.Common
{
	public abstract class EnumItem : INotifyPropertyChanged
	{
		private string _friendlyName;
		public string FriendlyName
		{
			get => _friendlyName;
			protected set
			{
				if (string.Equals(_friendlyName, value, StringComparison.Ordinal))
				{
					return;
				}
				_friendlyName = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(FriendlyName)));
			}
		}

		private bool _isSelected;
		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				if (_isSelected == value)
				{
					return;
				}
				_isSelected = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}
		#endregion // INotifyPropertyChanged Methods
	}

	public class EnumItem<T> : EnumItem, ILocalizable
	{
		public EnumItem(T enumValue, IMvxValueConverter converter = null)
		{
			Value = enumValue;
			// The as cast yields null when the lookup result is not an IMvxValueConverter, which
			// sends Localize to the ToString fallback.
			_converter = converter ?? CoreIoc.Provider.Resolve<IValueConverterLookup>().Find(typeof(T).Name) as IMvxValueConverter;

			Localize();
		}

		public T Value { get; }

		private readonly IMvxValueConverter _converter;
		/// <summary>
		/// Uses the current UI culture, so calling it again after a culture change refreshes the
		/// name.
		/// </summary>
		public void Localize()
		{
			if (_converter != null)
			{
				FriendlyName = (string)_converter.Convert(Value, typeof(string), null, CultureInfo.CurrentUICulture);
			}
			else
			{
				FriendlyName = Value.ToString();
			}
		}
	}
}
