/*
 * Pairs my page and their page, with whether and how it was resolved.
 */
using Snap.Core.Common;

namespace Snap.Core.Services
{
    public interface IPageConflict
    {
        PageInfo MyPage { get; }
        PageInfo TheirPage { get; }
        bool IsResolved { get; }
        ConflictResolutionOption Resolution { get; }
    }
}
