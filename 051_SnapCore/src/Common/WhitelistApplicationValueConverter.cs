using Snap.Core.Locale;

namespace Snap.Core.Common
{
    /// <summary>
    ///     Provides a localized display name and converts localized display names
    ///     to values of the <see cref="WhitelistApplication"/> type.
    /// </summary>
    internal class WhitelistApplicationValueConverter : LocalizableEnumValueConverter<WhitelistApplication>
    {
    }
}
