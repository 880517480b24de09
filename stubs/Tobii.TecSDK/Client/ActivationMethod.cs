// Stand-in for the TecSDK eye-tracker client SDK: how a gaze target is activated.
namespace Tobii.TecSDK.Client
{
    public enum ActivationMethod
    {
        Dwell,
        InstantDwell,
        Blink
    }
}
