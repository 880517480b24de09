/*
 * Extends a selectable with a nullable custom dwell time and weight-only flag.
 */
namespace Briteza.Access.BasicAccess
{
    public interface IGazeSelectionAccessibilitySelectable : IAccessibilitySelectable
    {
        int? CustomDwellTime { get; }
        bool? WeightOnly { get; }
    }
}
