/*
 * Orders voice picker rows by language, then gender, then age, then display name. The instance
 * form stores a primary culture so it can serve as an IComparer. The static form is shared with
 * CompareTo in the base item.
 */
using Snap.Core.Common;

using System;
using System.Collections.Generic;
using System.Globalization;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload
{
    public class VoicePickerItemComparer : IComparer<InstalledOrDownloadableVoicePickerItemBase>
    {
        private readonly CultureInfo? _primaryCulture;

        public VoicePickerItemComparer(CultureInfo? primaryCulture = null)
        {
            _primaryCulture = primaryCulture;
        }
        
        public int Compare(InstalledOrDownloadableVoicePickerItemBase? x, InstalledOrDownloadableVoicePickerItemBase? y)
        {
            return Compare(x, y, _primaryCulture);
        }

        public static int Compare(InstalledOrDownloadableVoicePickerItemBase? x, InstalledOrDownloadableVoicePickerItemBase? y, CultureInfo? primaryCulture)
        {
            // Nulls sort after non-null items, and two nulls compare as equal.
            if (x == null) return y == null ? 0 : 1;
            if (y == null) return -1;

            // The primary culture is passed through to the language sort; a null value is passed
            // along unchanged.
            var compareResult = CultureNameComparer.SortByCulture(x.LanguageKey, y.LanguageKey, null, primaryCulture);
            if (compareResult != 0)
                return compareResult;

            compareResult = x.Gender.CompareTo(y.Gender);
            if (compareResult != 0)
                return compareResult;

            compareResult = x.Age.CompareTo(y.Age);
            if (compareResult != 0)
                return compareResult;

            // The comparison is ordinal, so case counts: "Zoe" sorts before "adam" because
            // uppercase letters have lower code points.
            return string.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal);
        }
    }
}
