using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Atlas.Services
{
    /// <summary>
    /// The Boardmaker services' activity conversion API, called through Refit (Refit/Implementation/Generated.cs).
    /// Its routes are not in the sources, so the methods carry no HTTP attributes.
    /// </summary>
    public interface IAtlasBmoRemoteLibraryApi
    {
        Task ConvertActivityAsync(long activityId, CancellationToken cancellationToken);

        Task<ActivityConversionStatus> GetActivityConversionStatusAsync(long activityId, CancellationToken cancellationToken);

        Task<ActivitySetActivityList> GetActivitySetActivitiesAsync(long activitySetId, CancellationToken cancellationToken);
    }
}
