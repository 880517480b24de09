// Stand-in for the QLM licence client (not served): licence states; the stand-in never reaches EKeyPermanent.
namespace QlmLicenseLib
{
    /// <summary>
    /// State of the licence after validation.
    /// </summary>
    public enum ELicenseStatus
    {
        EKeyInvalid,
        EKeyPermanent
    }
}
