using System.Globalization;

namespace Snap.Core.Locale;

/// <summary>
/// Gives a text in a culture (the current one when none is given).
/// </summary>
public interface ILocalizedTextProvider
{
    string GetLocalizedText(CultureInfo culture = null);
}
