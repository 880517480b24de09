// Stand-in for the Framework Abstraction client SDK: base of a settings host for the EyeAssist engine.
using System;

namespace TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist.Settings
{
    public abstract class EyeAssistSettingsHostBase : IHost, IDisposable
    {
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
