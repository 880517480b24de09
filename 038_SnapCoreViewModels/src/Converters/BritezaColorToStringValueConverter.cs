using MvvmCross.Converters;
using Snap.Core.Common;
using Snap.Core.Locale;

using System;
using System.Globalization;

namespace Snap.Core.ViewModels.Converters
{
	/// <summary>
	/// Converter that handles conversation of the <see cref="BritezaColor" /> property
	/// to the associated color string.
	/// </summary>
	public class BritezaColorToStringValueConverter : MvxValueConverter<BritezaColor, string>
	{
		/// <summary>
		/// The string key to get the <see cref="BritezaColorToStringValueConverter"/>.
		/// </summary>
		public static readonly string Key = "BritezaColorToString";

		/// <summary>
		/// Converts the specified <paramref name="value" />.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns></returns>
		protected override string Convert(BritezaColor value, Type targetType, object parameter, CultureInfo culture)
		{
			// The binding's culture is ignored. The static method localizes with Strings.Culture.
			return Convert(value);
		}

		/// <summary>
		/// A static converter for <see cref="BritezaColor"/>.  Exposed publicly for use in other converters and elsewhere.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string Convert(BritezaColor value)
		{
			// A null colour yields an empty string.
			if (null == value)
			{
				return @"";
			}
			string name = @"Clear";
			// Any colour with zero alpha is named "Clear", whatever its RGB values.
			if (value.A > 0)
				name = BritezaColors.Instance.GetName(value);
			string displayName = BritezaColors.CustomColorName;
			// Named colours are localized. No name, or an empty translation, falls back to
			// CustomColorName.
			if (!string.IsNullOrEmpty(name))
			{
				displayName = Localizer.Instance.Localize(name, Strings.Culture);
				if (string.IsNullOrEmpty(displayName))
				{
					displayName = BritezaColors.CustomColorName;
				}
			}
			return displayName;
		}
	}
}
