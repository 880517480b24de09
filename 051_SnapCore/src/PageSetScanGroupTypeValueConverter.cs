using Snap.Core.Common;
using Snap.Core.Locale;

namespace Snap.Core
{
    /// <summary>
    /// All behaviour comes from LocalizableEnumValueConverter, closed here over PageSetScanGroupType.
    /// </summary>
    internal class PageSetScanGroupTypeValueConverter : LocalizableEnumValueConverter<PageSetScanGroupType>
    {
    }
}
