using System;
using System.Globalization;

namespace Snap.Core.Locale;

/// <summary>
/// While held, the resource strings use <see cref="Culture"/>; disposing it goes back to
/// <see cref="PreviousCulture"/>.
/// </summary>
public interface ILocalizedStringsContext : IDisposable
{
    CultureInfo Culture { get; }

    CultureInfo PreviousCulture { get; }
}
