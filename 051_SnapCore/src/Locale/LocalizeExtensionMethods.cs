using System;
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.Ioc;

namespace Snap.Core.Locale;

/// <summary>
/// A class of extension methods that will allow us to localize strings
/// in various parts of the code.
/// </summary>
public static class LocalizeExtensionMethods
{
	/// <summary>
	/// Extension class for localizing a string key.
	/// </summary>
	/// <param name="key">
	/// Key to lookup.
	/// </param>
	/// <param name="culture">
	/// Optional culture info option.  If not passed then will use the current localized culture.
	/// </param>
	/// <returns>
	/// The localized strings.
	/// </returns>
	public static string Localize(this string key, CultureInfo? culture = null)
	{
		if (string.IsNullOrEmpty(key))
		{
			// Null or empty keys give an empty string, never null.
			return "";
		}

		string localizedString = "";
		try
		{
			culture ??= Strings.Culture;
			localizedString = Localizer.Instance.Localize(key, culture);
		}
		catch (Exception)
		{
			// Any failure, and a null result from the lookup, fall through to returning the key
			// itself, so callers always get some text.
			localizedString = null;
		}

		return localizedString ?? key;
	}

	/// <summary>
	/// Converts a string to Title Case.  Ends up doing nothing to 
	/// define fr-fr as no Title needed.  Ends up lower casing names in 
	/// German and en-US and so wonder if we really need this.
	/// </summary>
	/// <param name="value"> Value to convert. </param>
	/// <param name="culture"> Culture </param>
	/// <returns> Converted value. </returns>
	public static string ToTitleCase(this string value, CultureInfo? culture = null)
	{
		// When no provider is registered, the value is returned as it came in.
		if (CoreIoc.Provider.TryResolve<ITitleCaseProvider>(out var provider))
		{
			return provider.ToTitleCase(value, culture);
		}

		return value;
	}

	/// <summary>
	/// Method to localize strings of an instance of class that implements <see cref="ILocalizable" />
	/// </summary>
	/// <param name="instance">Inatance of the class that implements <see cref="ILocalizable" /></param>
	public static void TryLocalize(this object instance)
	{
		// Objects that do not implement ILocalizable are left untouched.
		if (instance is ILocalizable localizable)
		{
			localizable.Localize();
		}
	}
}
