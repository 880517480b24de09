/*
 * Ties the generic localizable enum converter to AccessItState without adding any members.
 */
using Snap.Core.Locale;
using Briteza.AccessIt;

namespace Snap.Core
{
    internal class AccessItStateValueConverter : LocalizableEnumValueConverter<AccessItState>
    {
    }
}
