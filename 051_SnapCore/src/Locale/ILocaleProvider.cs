using System.Collections.Generic;

namespace Snap.Core.Locale;

/// <summary>
/// The platform's locales: the user's preferred one and those the program ships resources for.
/// </summary>
public interface ILocaleProvider
{
    string SystemLocale { get; }

    IReadOnlyList<string> AppSupportedLocales { get; }
}
