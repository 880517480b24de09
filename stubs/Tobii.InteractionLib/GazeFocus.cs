// Stand-in for the Tobii interaction library (device SDK): a gaze focus change of one interactor.
namespace Tobii.InteractionLib
{
    public struct GazeFocus
    {
        public ulong interactorId;
        public bool hasFocus;
    }
}
