// Stand-in for the Framework Abstraction client SDK: builds the settings host for the engine in use.
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;

namespace TobiiPeltemex.FrameworkAbstraction.Client.Interfaces
{
    public interface ISettingsHostFactory
    {
        IHost CreateSettingsHost(EngineType engine);
    }
}
