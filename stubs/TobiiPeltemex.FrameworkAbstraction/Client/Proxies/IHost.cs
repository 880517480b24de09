// Stand-in for the Framework Abstraction client SDK: a host built for one engine.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies
{
    public interface IHost
    {
    }
}
