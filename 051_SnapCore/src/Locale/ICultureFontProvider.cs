using System.Globalization;

namespace Snap.Core.Locale;

/// <summary>
/// Gives the font a culture's text should be shown in by default.
/// </summary>
public interface ICultureFontProvider
{
    string GetDefaultFontFamilyForCulture(CultureInfo culture);
}
