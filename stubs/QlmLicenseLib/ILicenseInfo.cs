// Stand-in for the QLM licence client (not served): the parsed server answer.
namespace QlmLicenseLib
{
    /// <summary>
    /// Licence data parsed from a server answer.
    /// </summary>
    public interface ILicenseInfo
    {
        string ComputerKey { get; }

        EServerErrorCode ServerErrorCode { get; }
    }
}
