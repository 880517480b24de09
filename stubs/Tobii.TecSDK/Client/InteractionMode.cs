// Stand-in for the TecSDK eye-tracker client SDK: how the user interacts with the device.
namespace Tobii.TecSDK.Client
{
    public enum InteractionMode
    {
        AutoSelect,
        Keyboard,
        Scanning
    }
}
