using System.Globalization;
using Snap.Core.Ioc;

namespace Snap.Core.Locale
{
	/// <summary>
	/// Class for defining localized text.
	/// </summary>
	public class DefaultLocalizedTextProvider : ILocalizedTextProvider
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="textKey"> Text key for text lookup. </param>
		public DefaultLocalizedTextProvider(string textKey)
		{
			_textKey = textKey;
		}

		/// <inheritdoc />
		public string GetLocalizedText(CultureInfo culture = null)
		{
			// A null culture means the culture currently set for the app's strings.
			if (null == culture)
			{
				culture = Strings.Culture;
			}

			// Without a key there is nothing to look up, so null is returned rather than an empty
			// string.
			if (!string.IsNullOrEmpty(_textKey))
			{
				return Localizer.Instance.Localize(_textKey, culture);
			}

			return null;
		}

		private readonly string _textKey;
	}

	/// <summary>
	/// Returns the given text unchanged for every culture, for text that needs no lookup.
	/// </summary>
	public class PassThroughTextProvider : ILocalizedTextProvider
	{
		public PassThroughTextProvider(string text)
		{
			_text = text;
		}

		public string GetLocalizedText(CultureInfo culture = null)
		{
			return _text;
		}

		private readonly string _text;
	}
}
