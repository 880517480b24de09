// Stand-in for the hardware licence service client (not served): the service is never running.
namespace TobiiPeltemex.HardwareLicensing.Client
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
        /// The service runs and accepts connections.
        /// </summary>
        Running
    }
}
