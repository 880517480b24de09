using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;

namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate invoked to log a user in externally.
    /// </summary>
    /// <param name="user">the user to log in</param>
    /// <param name="ct">the cancellation token</param>
    /// <returns>the login token</returns>
    public delegate Task<QuadaDorLoginToken> OnExternalQuadaDorLogin(IUser user, CancellationToken ct = default(CancellationToken));

    /// <summary>
    /// Delegate raised when the login state of a user changes.
    /// </summary>
    /// <param name="user">the user whose login state changed</param>
    /// <param name="loginToken">the login token</param>
    public delegate void OnLoginStateChanged(IUser user, QuadaDorLoginToken loginToken);
}
