/*
 * Mutable value type holding one region's id, name, rectangle and custom dwell time for the eye
 * tracker.
 */
namespace Briteza.Access.BasicAccess
{
    public struct GazeSelectionInteractionRegion
    {
        public int Id;
        public string Name;
        public BritezaAccessRect Rect;
        public int CustomDwellTime;
    }
}
