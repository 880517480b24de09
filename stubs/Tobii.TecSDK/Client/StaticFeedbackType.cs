// Stand-in for the TecSDK eye-tracker client SDK: what is drawn at the gaze point at rest.
namespace Tobii.TecSDK.Client
{
    public enum StaticFeedbackType
    {
        Ring,
        Point
    }
}
