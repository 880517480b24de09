// Stand-in for the Framework Abstraction client SDK: the engine's settings application.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet.WindowControlSettings
{
    public interface IWindowsControlSettingsApplication
    {
        void Launch();
    }
}
