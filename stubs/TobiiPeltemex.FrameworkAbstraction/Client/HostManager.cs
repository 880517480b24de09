// Stand-in for the Framework Abstraction client SDK: no eye-tracking engine, applet or tracker is installed here.
using System;
using TobiiPeltemex.FrameworkAbstraction.Client.Interfaces;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.Applet;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking;
using TobiiPeltemex.FrameworkAbstraction.Client.Proxies.EyeTracking.RegionInteraction.Config;

namespace TobiiPeltemex.FrameworkAbstraction.Client
{
    /// <summary>
    /// The process-wide entry point: it holds the settings, applet and eye-tracking hosts.
    /// </summary>
    public sealed class HostManager : IDisposable
    {
        private readonly string _applicationName;
        private readonly string _clientPassword;
        private readonly ILazyEngineHost _engines;
        private readonly ILog _log;

        private HostManager(string applicationName, string clientPassword, ILog log)
        {
            _applicationName = applicationName;
            _clientPassword = clientPassword;
            _log = log;
            _engines = new LazyEngineHost();
        }

        public static HostManager Instance { get; private set; }

        public static bool IsCreated => Instance != null;

        public IHost SettingsHost { get; private set; }

        public bool IsSettingsHostInitialized => SettingsHost != null;

        public IAppletHost AppletHost { get; private set; }

        public bool IsAppletHostInitialized => AppletHost != null;

        /// <summary>
        /// Null while no eye tracker is connected.
        /// </summary>
        public IEyeTrackingHost EyeTrackingHost { get; private set; }

        public static void Create(string applicationName, string clientPassword, ILog log)
        {
            Instance = new HostManager(applicationName, clientPassword, log);
        }

        /// <summary>
        /// Builds the client's factory and asks it for the host of the engine in use.
        /// </summary>
        public void InitializeSettingsHost<TFactory>() where TFactory : HostFactory, ISettingsHostFactory
        {
            var factory = (TFactory)Activator.CreateInstance(typeof(TFactory), _applicationName, _clientPassword, _engines);
            SettingsHost = factory.CreateSettingsHost(EngineType.None);
        }

        public void InitializeAppletHost()
        {
            AppletHost = new AppletHost();
        }

        public void InitializeEyeTrackingHost(UnboundRegionInteractionConfig config)
        {
            _log?.Info("No eye tracker is connected.");
        }

        public void Dispose()
        {
            (SettingsHost as IDisposable)?.Dispose();
            SettingsHost = null;
            AppletHost = null;
            Instance = null;
        }
    }
}
