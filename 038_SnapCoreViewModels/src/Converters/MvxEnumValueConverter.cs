using System;
using System.Diagnostics.CodeAnalysis;

using MvvmCross.Converters;
using Snap.Core.Common;
using Snap.Core.Locale;
using System.Linq;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converts enum values to corresponding strings.
	/// </summary>
	public abstract class MvxEnumValueConverter<T> : MvxValueConverter<T, string>
	{
		/// <summary>
		/// Composition lets subclasses override GetKey while reusing
		/// LocalizableEnumValueConverter's conversion logic.
		/// </summary>
		private readonly OwnedLocalizableEnumValueConverter _innerConverter;

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected MvxEnumValueConverter()
		{
			// Passing this is fine here because the inner converter only stores it.
			_innerConverter = new OwnedLocalizableEnumValueConverter(this);
		}

		/// <summary>
		/// Converts value.
		/// </summary>
		/// <param name="value">The evaluated value.</param>
		/// <param name="targetType">The type of the target.</param>
		/// <param name="parameter">The conversion parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		protected override string Convert(T value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The binding's culture argument is ignored. Text always follows Strings.Culture.
			return _innerConverter.ConvertUsingCultureInfo(value, targetType, parameter, Strings.Culture);
		}

		/// <summary>
		/// Gets a resource lookup key for a given enum value, taking into account <see cref="ValueConverterOption"/>.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="option"></param>
		/// <returns></returns>
		protected virtual string GetKey(T value, ValueConverterOption option)
		{
			// An override should call this for values it doesn't map. That reaches the inner
			// converter's default key without looping back.
			return _innerConverter.GetBaseKey(value, option);
		}

		/// <summary>
		/// A private owned class that wires into protected virtual behavior in our owning MvxEnumValueConverter.
		/// </summary>
		private class OwnedLocalizableEnumValueConverter : LocalizableEnumValueConverter<T>
		{
			private readonly MvxEnumValueConverter<T> _owner;

			/// <summary>
			/// Primary c'tor.
			/// </summary>
			/// <param name="owner"></param>
			public OwnedLocalizableEnumValueConverter(MvxEnumValueConverter<T> owner)
			{
				_owner = owner;
			}

			/// <summary>
			/// Calls into <see cref="MvxEnumValueConverter{T}.GetKey"/>
			/// </summary>
			/// <param name="value"></param>
			/// <param name="option"></param>
			/// <returns></returns>
			public override string GetKey(T value, ValueConverterOption option)
			{
				// Routes the inner converter's key lookups to the owner, so subclass overrides
				// apply during conversion.
				return _owner.GetKey(value, option);
			}
			/// <summary>
			/// Calls into the base method on LocalizableEnumValueConverter.
			/// </summary>
			/// <param name="value"></param>
			/// <param name="option"></param>
			/// <returns></returns>
			public string GetBaseKey(T value, ValueConverterOption option)
			{
				// We want to bypass the virtual method and call the normal one here because we're going to call this from MvxEnumValueConverter.GetKey.
				// Without this additional complexity, that would cause endless recursion.
				return base.GetKey(value, option);
			}
		}
	}
}
