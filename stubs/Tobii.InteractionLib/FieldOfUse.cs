// Stand-in for the Tobii interaction library (device SDK): what the gaze data is used for.
namespace Tobii.InteractionLib
{
    public enum FieldOfUse
    {
        Interactive
    }
}
