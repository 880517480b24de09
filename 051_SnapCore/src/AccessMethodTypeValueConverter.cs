/*
 * Converts AccessMethodType values through the localizable enum converter base and adds nothing of
 * its own.
 */
namespace Snap.Core
{
    internal class AccessMethodTypeValueConverter : Snap.Core.Locale.LocalizableEnumValueConverter<Briteza.Access.AccessMethodType>
    {
    }
}
