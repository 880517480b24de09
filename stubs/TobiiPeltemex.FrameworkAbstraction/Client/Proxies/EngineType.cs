// Stand-in for the Framework Abstraction client SDK: the eye-tracking engine in use.
namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies
{
    public enum EngineType
    {
        None,
        EyeAssist,
        TecSdk
    }
}
