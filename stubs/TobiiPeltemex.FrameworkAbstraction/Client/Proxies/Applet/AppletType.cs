// Stand-in for the Framework Abstraction client SDK: the applets an engine may provide.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet
{
    public enum AppletType
    {
        WindowsControl,
        TrackStatus,
        WindowsControlSettings
    }
}
