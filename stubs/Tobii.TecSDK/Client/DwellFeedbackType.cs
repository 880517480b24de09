// Stand-in for the TecSDK eye-tracker client SDK: what is drawn while dwelling.
namespace Tobii.TecSDK.Client
{
    public enum DwellFeedbackType
    {
        None,
        Clock,
        Point
    }
}
