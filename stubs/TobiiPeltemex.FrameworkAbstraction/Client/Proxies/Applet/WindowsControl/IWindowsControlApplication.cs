// Stand-in for the Framework Abstraction client SDK: the gaze Windows control application.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet.WindowsControl
{
    public interface IWindowsControlApplication
    {
        bool IsInstalled { get; }

        bool IsRunning { get; }

        void Launch();

        void Shutdown();
    }
}
