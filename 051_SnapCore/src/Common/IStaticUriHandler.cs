using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Common;
/// <summary>
/// Responsible for managing "static" uris for the application.
/// What it means is uri's which can be considered static, as opposed to specific instances
/// of a resource.  An example of this might be 'boardmaker.com', or 'youtube.com', etc
/// </summary>
public interface IStaticUriHandler
{
    /// <summary>
    /// Launches a given Uri
    /// </summary>
    /// <param name="type">The type of '<see cref="SnapStaticUri"/>' to load</param>
    /// <param name="token">A cancellation token</param>
    /// <returns>True, if the uri was successfully launched</returns>
    Task<bool> LaunchStaticUri(SnapStaticUri type, CancellationToken token = default);

    /// <summary>
    /// Launches a given Uri
    /// </summary>
    /// <param name="appUri">The uri to launch</param>
    /// <param name="token">A cancellation token</param>
    /// <returns>True, if the uri was successfully launched</returns>
    Task<bool> LaunchStaticUri(ApplicationUri appUri, CancellationToken token = default);

    /// <summary>
    /// Retrieves a string Uri by type
    /// </summary>
    /// <param name="type">The type of '<see cref="SnapStaticUri"/>' to load</param>
    /// <param name="token">A cancellation token</param>
    /// <returns>The uri for the given type</returns>
    Task<ApplicationUri> GetStaticUri(SnapStaticUri type, CancellationToken token = default);
}
