/*
 * Builds a new TecSettingsHost on each call, used by FacClientSettingsHostFactory's TecSdk case
 * after the engine is initialized.
 */
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction.Tec
{
    internal static class TecSettingsHostFactory
    {
        internal static IHost FactoryTecSettingsHost()
        {
            return new TecSettingsHost();
        }
    }
}
