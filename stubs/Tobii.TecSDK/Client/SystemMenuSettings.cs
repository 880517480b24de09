// Stand-in for the TecSDK eye-tracker client SDK: the system control window; a null dock side means it is off.
namespace Tobii.TecSDK.Client
{
    public class SystemMenuSettings
    {
        public DockSide? SystemControlWindowDockSide { get; set; }
    }
}
