/*
 * Builds an EyeAssistSettingsHost for a given engine and returns it as an IHost, so callers never
 * name the concrete type.
 */
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeAssist;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction.EyeAssist
{
    internal static class EyeAssistSettingsHostFactory
    {
        internal static IHost FactoryEyeAssitSettingsHost(EyeAssistEngine engine)
        {
            return new EyeAssistSettingsHost(engine);
        }
    }
}
