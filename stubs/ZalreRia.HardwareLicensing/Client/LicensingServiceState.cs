// Stand-in for the hardware licence service client (not served): the service is never reachable.
namespace ZalreRia.HardwareLicensing.Client
{
    /// <summary>
    /// Result of a connection attempt to the hardware licence service.
    /// </summary>
    public enum LicensingServiceState
    {
        /// <summary>
        /// The service could not be reached.
        /// </summary>
        NotConnectable,

        /// <summary>
        /// The service accepts connections.
        /// </summary>
        Connectable
    }
}
