// Stand-in for the Framework Abstraction client SDK: base of a settings host for the TecSDK engine.
using System;
using Tobii.TecSDK.Client;

namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.TecSDK.Settings
{
    public abstract class TecSdkSettingsHostBase : IHost, IDisposable
    {
        protected TecSdkSettingsHostBase()
        {
            Settings = new TecSettings();
            TecClient = new TecClient();
        }

        protected TecSettings Settings { get; }

        protected TecClient TecClient { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
