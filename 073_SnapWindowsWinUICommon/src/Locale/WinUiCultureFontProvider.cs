using Snap.Core.Locale;
using System;
using System.Globalization;
using Windows.Globalization.Fonts;

namespace Snap.Windows.WinUI.Common.Locale
{
    public class WinUiCultureFontProvider : ICultureFontProvider
    {
        private static readonly string DefaultFont = "Cambridge";

        public string GetDefaultFontFamilyForCulture(CultureInfo culture)
        {
            // A null culture, or one with an empty name such as the invariant culture, returns the
            // fallback font.
            if (string.IsNullOrEmpty(culture?.Name)) return DefaultFont;

            LanguageFontGroup languageFonts;
            try
            {
                languageFonts = new LanguageFontGroup(culture.Name);
            }
            catch (Exception)
            {
                // thrown when the language name is not known by the font group. In this case we want to use en
                languageFonts = new LanguageFontGroup("en");
            }
            
            // If the group has no modern document font, the fallback name is used.
            string font = languageFonts.ModernDocumentFont?.FontFamily ?? DefaultFont;

            return font;
        }
    }
}
