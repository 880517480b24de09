// Stand-in for the TecSDK eye-tracker client SDK: how Windows is controlled by gaze.
namespace Tobii.TecSDK.Client
{
    public enum WindowsControlMode
    {
        MouseAndKeyboard,
        ToucheAndScroll
    }
}
