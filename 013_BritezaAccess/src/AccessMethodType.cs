/*
 * Lists the kinds of access method; each concrete method passes its own value to the base
 * constructor.
 */
namespace Briteza.Access
{
    public enum AccessMethodType
    {
        Touch,
        TouchEnter,
        TouchExit,
        MouseDwell,
        Scanning,
        GazeSelection,
        AuditoryTouch
    }
}
