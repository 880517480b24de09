// Stand-in for the Tobii interaction library (device SDK): receives gaze origin samples.
namespace Tobii.InteractionLib
{
    public delegate void GazeOriginDataCallback(GazeOriginData gazeOriginData);
}
