// Stand-in for the TecSDK eye-tracker client SDK: the profile's Windows control settings.
namespace Tobii.TecSDK.Client
{
    public class WindowsControlSettings
    {
        public WindowsControlMode WindowsControlMode { get; set; }
    }
}
