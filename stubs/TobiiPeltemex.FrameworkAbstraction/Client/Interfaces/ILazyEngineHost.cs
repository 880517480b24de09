// Stand-in for the Framework Abstraction client SDK: the engines, each created on first use.
using System;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.TecSDK;

namespace TobiiPeltemex.FrameworkAbstraction.Client.Interfaces
{
    public interface ILazyEngineHost
    {
        Lazy<EyeAssistEngine> EyeAssistEngine { get; }

        Lazy<TecSdkEngine> TecSdkEngine { get; }
    }
}
