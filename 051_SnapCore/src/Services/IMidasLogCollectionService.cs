using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// The serial number comes back through out before the returned Task completes, because out
    /// values are set when the method returns.
    /// </summary>
    public interface IMidasLogCollectionService
    {
        // Return a bool value indicating whether S1 logs were downloaded.
        // NB: This value is only indicative of whether the service looked for and tried to get S1 logs. Many other things could cause S1 log collection to fail (typically due to hardware issues on the device, but sometimes a user aborts the process as well)
        Task<bool> TryDownloadLogs(string destinationPath, System.Action<int> progressCallback, out string serialNumber);
    }
}
