using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Atlas.Models.Internal;

namespace Snap.Core.Atlas.Services
{
    /// <summary>
    /// The Snap services' Atlas library API, called through Refit (Refit/Implementation/Generated.cs).
    /// Its routes are not in the sources, so the methods carry no HTTP attributes.
    /// </summary>
    public interface IAtlasSnapRemoteLibraryApi
    {
        Task IntegrateUserAsync(CancellationToken cancellationToken);

        Task<ContentCopyStatus> GetContentCopyStatusAsync(CancellationToken cancellationToken);

        Task<List<AtlasLibraryActivityDescriptor>> GetActivitiesAsync(CancellationToken cancellationToken);

        Task<List<AtlasLibraryFolderDescriptor>> GetFoldersAsync(CancellationToken cancellationToken);

        Task<List<AtlasLibraryActivitySetDescriptor>> GetActivitySetsAsync(CancellationToken cancellationToken);
    }
}
