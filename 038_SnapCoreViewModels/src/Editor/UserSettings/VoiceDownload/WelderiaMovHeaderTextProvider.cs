/*
 * Returns the localized WelderiaMovDisplayName string for the requested culture, passing a null
 * culture to the localizer unchanged.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public class WelderiaMovHeaderTextProvider : ILocalizedTextProvider
{
    public string GetLocalizedText(System.Globalization.CultureInfo? culture = null)
    {
        return Localizer.Instance.Localize("WelderiaMovDisplayName", culture);
    }
}
