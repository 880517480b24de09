// Stand-in for the QLM licence client (not served): what a computer ID is bound to.
namespace QlmLicenseLib
{
    /// <summary>
    /// What the licence is bound to on this computer.
    /// </summary>
    public enum ELicenseBinding
    {
        ComputerName
    }
}
