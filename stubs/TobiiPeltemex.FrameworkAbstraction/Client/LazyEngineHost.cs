// Stand-in for the Framework Abstraction client SDK: the engines handed to the settings host factory.
using System;
using TobiiPeltemex.FrameworkAbstraction.Client.Interfaces;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.TecSDK;

namespace TobiiPeltemex.FrameworkAbstraction.Client
{
    internal class LazyEngineHost : ILazyEngineHost
    {
        public Lazy<EyeAssistEngine> EyeAssistEngine { get; } = new Lazy<EyeAssistEngine>(() => new EyeAssistEngine());

        public Lazy<TecSdkEngine> TecSdkEngine { get; } = new Lazy<TecSdkEngine>(() => new TecSdkEngine());
    }
}
