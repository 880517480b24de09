/*
 * Converts a string to title case, optionally using a given culture.
 */
using System.Globalization;

namespace Snap.Core.Common;

public interface ITitleCaseProvider
{
    public string ToTitleCase(string input, CultureInfo culture = null);
}
