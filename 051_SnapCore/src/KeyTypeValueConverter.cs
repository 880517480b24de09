using Snap.Core.Common;
using Snap.Core.Locale;

namespace Snap.Core
{
    /// <summary>
    /// All behaviour comes from LocalizableEnumValueConverter, closed here over KeyType.
    /// </summary>
    internal class KeyTypeValueConverter : LocalizableEnumValueConverter<KeyType>
    {
    }
}
