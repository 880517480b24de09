// Stand-in for the Framework Abstraction client SDK: the track status window.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet.TrackStatus
{
    public interface ITrackStatusApplet
    {
        void LaunchWithUri(string uri);
    }
}
