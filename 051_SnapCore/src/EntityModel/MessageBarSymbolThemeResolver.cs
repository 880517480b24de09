/*
 * Chooses a message bar symbol theme from a culture. A null culture gives Latin. Right-to-left
 * cultures are checked first. Otherwise, a small set of two-letter language codes maps to
 * Cyrillic, and any other culture gets Latin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Snap.Core.EntityModel
{
	internal static class MessageBarSymbolThemeResolver
	{
		private static readonly HashSet<string> CyrillicLangCodes = new HashSet<string>(StringComparer.Ordinal)
		{
			"uk", "bg", "ru"
		};

		public static MessageBarSymbolTheme Resolve(CultureInfo culture)
		{
			if (culture == null)
			{
				return MessageBarSymbolTheme.Latin;
			}

			if (culture.TextInfo.IsRightToLeft)
			{
				return MessageBarSymbolTheme.RightToLeft;
			}
			else if (IsCyrillicScript(culture))
			{
				return MessageBarSymbolTheme.Cyrillic;
			}
			else
			{
				return MessageBarSymbolTheme.Latin;
			}
		}

		private static bool IsCyrillicScript(CultureInfo culture)
		{
			// Matches only the language part, so a culture such as ru-RU resolves the same as ru.
			return CyrillicLangCodes.Contains(culture.TwoLetterISOLanguageName);
		}
	}
}
