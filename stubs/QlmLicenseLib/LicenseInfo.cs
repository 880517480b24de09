// Stand-in for the QLM licence client (not served): holds no key; the server error is "no connection".
namespace QlmLicenseLib
{
    /// <summary>
    /// Licence data parsed from a server answer. Here no answer is ever parsed.
    /// </summary>
    public class LicenseInfo : ILicenseInfo
    {
        public string ComputerKey { get; internal set; }

        public EServerErrorCode ServerErrorCode { get; internal set; } = EServerErrorCode.QLM_INET_ConnectionFailedError;
    }
}
