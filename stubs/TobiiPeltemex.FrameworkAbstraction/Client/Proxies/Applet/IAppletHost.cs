// Stand-in for the Framework Abstraction client SDK: gives access to the engine's applets.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet
{
    public interface IAppletHost
    {
        /// <summary>
        /// Null when the applet is not installed.
        /// </summary>
        object GetApplet(AppletType type);
    }
}
