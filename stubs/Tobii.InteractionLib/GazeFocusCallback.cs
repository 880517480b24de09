// Stand-in for the Tobii interaction library (device SDK): receives gaze focus changes.
namespace Tobii.InteractionLib
{
    public delegate void GazeFocusCallback(GazeFocus gazeFocus);
}
