namespace Snap.Core.Common
{
    /// <summary>
    /// Why the online account refused a login or registration.
    /// </summary>
    public enum AuthorizationErrorReason
    {
        InvalidUserName,
        InvalidPassword,
        EmailAddressInUse,
        NoToken
    }
}
