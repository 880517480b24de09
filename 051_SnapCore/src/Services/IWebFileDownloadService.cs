using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Downloads a file from the web and writes the file to local storage.
    /// </summary>
    public interface IWebFileDownloadService
    {
        /// <summary>
        /// Downloads the file from the web storing the downloaded data to this local storage..
        /// </summary>
        /// <param name="url">the url of the file to download</param>
        /// <param name="destinationFilePath">the destination file where the downloaded file is to be stored</param>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <param name="resumeIfFileExists">if destination file exists, this argument determines 
        /// whether to append download to this file or overwrite it.</param>
        /// <param name="progressCallback">if not null, this interface will be used to track total progress of the download and offer
        /// user a chance to cancel.</param>
        /// <param name="logger">opt logger</param>
        /// <returns>true if the operation was successful</returns>
        Task<bool> DownloadFile(string url, string destinationFilePath, CancellationToken cancellationToken,
            bool resumeIfFileExists = true, IOperationProgressCallback progressCallback = null, ILogger logger = null);
    }
}
