using System;
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Logging;

namespace Snap.Core.Locale;

/// <summary>
/// Class for custom converting that will help us localize enumerations.
/// This class converts enumeration values to a localized string.
/// </summary>
/// <typeparam name="T">The type of the enumeration to be converted.</typeparam>
public class LocalizableEnumValueConverter<T>
{
	/// <summary>
	/// Converts an enumeration value to a localized string.
	/// </summary>
	/// <param name="value">The enumeration value to convert.</param>
	/// <param name="targetType">The target conversion type.</param>
	/// <param name="parameter">An optional parameter for additional conversion options.</param>
	/// <param name="culture">The locale culture for localization.</param>
	/// <returns>The localized string representation of the enumeration value.</returns>
	public string ConvertUsingCultureInfo(T value, Type targetType, object? parameter,
		CultureInfo? culture)
	{
		// Anything other than a ValueConverterOption, including null, selects Name.
		ValueConverterOption option = GetConverterOption(parameter);

		// Starting empty means a null key or a failed lookup yields an empty string, not null.
		string localizedString = string.Empty;

		// Get resource key
		string? resourceKey = GetKey(value, option);

		// Do not localize if unable to compute a key.
		if (resourceKey != null)
		{
			// Do the localization, if not found, checks for revision strings of the enumeration key
			if (!Localizer.Instance.TryLocalize(resourceKey, culture, out localizedString))
			{
				// Reached only after the base key fails; revision keys are tried after it.
				localizedString = CheckForStringRevisions(resourceKey, culture);
			}
		}

		return localizedString;
	}

	/// <summary>
	/// Virtual method to define a Key for lookup.  Subclasses can override
	/// the key that the value converter uses for lookup purposes.
	/// </summary>
	/// <param name="value">Enum value to be localized.</param>
	/// <param name="option">Value converter option enum.</param>
	/// <returns>Key used for localizing strings.</returns>
	public virtual string? GetKey(T value, ValueConverterOption option)
	{
		// Options other than Name and Description return null, which skips localization.
		switch (option)
		{
			case ValueConverterOption.Name:
				// Key is the type name plus member name, e.g. "Color_Red" for Color.Red, or
				// "Color_Red_Description" with the Description option.
				return $"{typeof(T).Name}_{value}";
			case ValueConverterOption.Description:
				return $"{typeof(T).Name}_{value}_Description";
		}

		// Can't lookup
		return null;
	}

	/// <summary>
	/// Method to obtain the ValueConverterOption enum from a given parameter.
	/// </summary>
	/// <param name="parameter">Parameter passed to the converter function.</param>
	/// <returns>ValueConverterOption.</returns>
	private static ValueConverterOption GetConverterOption(object? parameter)
	{
		ValueConverterOption option = ValueConverterOption.Name;
		// Exact type check: only a boxed ValueConverterOption is used; other types, such as
		// strings, keep the default.
		if (null != parameter && parameter.GetType() == typeof(ValueConverterOption))
		{
			option = (ValueConverterOption) parameter;
		}

		return option;
	}
	
	/// <summary>
	/// Method to check for revised Snap strings, for example in web and native if a string key
	/// had its name changed to accomodate a string change. This new function call will look
	/// for appended additional strings based upon underscore and a numeric value, and return
	/// the first value registered.  For exampe if Yes has been updated to two revisions then
	/// the key order will be checked: Yes, Yes_2, Yes_3
	/// </summary>
	/// <param name="key">Resource key to be checked.</param>
	/// <param name="culture">The culture infromation.</param>
	/// <returns></returns>
	private static string CheckForStringRevisions(string key, CultureInfo? culture)
	{
		// Try first they key with appended numbers, numbers for the resource manager typically start
		// with two
		for (int stringRevision = 2; stringRevision < 10; stringRevision++)
		{
			// Revisions 2 through 9 are tried in order and the first non-empty hit wins, e.g.
			// "Yes_2", then "Yes_3", up to "Yes_9".
			string revisedKey = key + $"_{stringRevision}";
			if (Localizer.Instance.TryLocalize(revisedKey, culture, out string localized))
			{
				return localized;
			}
		}
		
		// Empty when no revision exists, matching the not-found result of ConvertUsingCultureInfo.
		return string.Empty;
	}
}
