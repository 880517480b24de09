/*
 * Eight anchor points on a rectangle's edges; the centre is not among them.
 */
namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public enum AnchorLocation
    {
        TopLeft,
        TopMiddle,
        TopRight,
        LeftMiddle,
        RightMiddle,
        BottomLeft,
        BottomMiddle,
        BottomRight
    }
}
