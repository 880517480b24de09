/*
 * Where one walkthrough element sits relative to another, or whether they overlap.
 */
namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public enum RelativePosition
    {
        Above,
        Below,
        LeftOf,
        RightOf,
        Overlapped
    }
}
