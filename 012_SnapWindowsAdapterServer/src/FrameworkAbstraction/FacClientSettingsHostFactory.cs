/*
 * Picks the settings host implementation for an engine type. None yields null without logging,
 * while unsupported engines and any exception during creation are logged and also yield null. For
 * TecSdk the engine is initialized with the factory's application name and password before the
 * host is built.
 */
using Snap.Windows.Adapter.Server.FrameworkAbstraction.EyeAssist;
using Snap.Windows.Adapter.Server.FrameworkAbstraction.Tec;
using Snap.Windows.Adapter.Server.Utilities;
using TobiiPeltemex.FrameworkAbstraction.Client;
using TobiiPeltemex.FrameworkAbstraction.Client.Interfaces;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;

namespace Snap.Windows.Adapter.Server.FrameworkAbstraction
{
    internal class FacClientSettingsHostFactory : HostFactory, ISettingsHostFactory
    {
        private static ILogger _logger;
        private static ILogger Logger => _logger ?? (_logger = NLogProvider.GetLogFor<FacClientSettingsHostFactory>());

        /// <summary>
        /// Name, password and engines go to HostFactory, which exposes them to CreateSettingsHost.
        /// </summary>
        public FacClientSettingsHostFactory(string applicationName, string clientPassword, ILazyEngineHost engines)
            : base(applicationName, clientPassword, engines)
        {
        }

        public IHost CreateSettingsHost(EngineType engine)
        {
            // No engine means no settings host, and that is not treated as an error.
            if (engine == EngineType.None)
            {
                return null;
            }
            try
            {
                switch (engine)
                {
                    case EngineType.EyeAssist:
                        return EyeAssistSettingsHostFactory.FactoryEyeAssitSettingsHost(Engines.EyeAssistEngine.Value);
                    case EngineType.TecSdk:
                        // Initialization runs only once, with the credentials given to this
                        // factory.
                        if (!Engines.TecSdkEngine.Value.IsInitialized)
                        {
                            Engines.TecSdkEngine.Value.Initialize(ApplicationName, ClientPassword);
                        }
                        return TecSettingsHostFactory.FactoryTecSettingsHost();
                    default:
                        Logger.Error("{0} engine is not supported.", engine);
                        return null;
                }
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Error creating settings host ({0})", engine);
                return null;
            }
        }
    }
}
