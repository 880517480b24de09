using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Finds and installs updates of the program.
    /// </summary>
    public interface IAppUpdateService
    {
        Task<Version> GetLatestVersionAsync(CancellationToken ct = default);

        Task<bool> IsUpdateAvailableAsync(CancellationToken ct = default);

        /// <summary>
        /// Downloads and installs the update, reporting progress and the outcome to the callback.
        /// </summary>
        Task PerformUpdateAsync(IOperationProgressCallback progressCallback, CancellationToken ct = default);
    }
}
