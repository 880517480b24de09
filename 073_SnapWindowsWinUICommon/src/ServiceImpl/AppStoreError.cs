/*
 * Outcomes of store licensing operations; None, as the first member, is the enum's zero default.
 */
namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public enum AppStoreError
    {
        None,

        Unknown,
        ServerUnavailable,
        LicenseActivationFailed,
        LicenseDeactivationFailed,
        LicenseKeyNotPersisted,
        LicenseActiveOnAnotherSystem,
        LicenseInvalid,
        LicenseActivationLimitReached,
        LicenseExpired
    }
}
