// Stand-in for the Framework Abstraction client SDK: no applet is installed here.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet
{
    internal class AppletHost : IAppletHost
    {
        public object GetApplet(AppletType type)
        {
            return null;
        }
    }
}
