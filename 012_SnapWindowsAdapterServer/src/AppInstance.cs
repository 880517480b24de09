/*
 * Runs as a windowless WPF process that hosts a named-pipe adapter service for the hardware type
 * given on its command line and shuts down when the interface process it was given goes away.
 * OnStartup reads the arguments, sets up logging and creates a named event tied to that pid, then
 * starts the service and a 1.5-second dispatcher timer. When the service raises ServiceOpened, the
 * event is set so the other process can see the adapter is ready. On each timer tick the interface
 * process is looked up once by pid and then polled, and the adapter exits with 0 when it has ended
 * or -2 when it cannot be found.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Snap.Windows.Adapter.Server.Communication;
using Snap.Windows.Adapter.Server.Utilities;

namespace Snap.Windows.Adapter.Server
{
    public class AppInstance : Application
    {
        /// <summary>
        /// Shared by every instance and filled in lazily by the Logger property.
        /// </summary>
        private static ILogger _logger;

        /// <summary>
        /// Created on the constructing thread's dispatcher, so ticks run on that thread; it does
        /// not tick until OnStartup starts it.
        /// </summary>
        private readonly DispatcherTimer _monitor;
        private AdapterHardwareType _hardwareType;
        /// <summary>
        /// Named auto-reset event, not a mutex; it starts unsignalled and is set only by
        /// SignalRunning.
        /// </summary>
        private EventWaitHandle _mutex;
        private NamedPipeAdapterService _service;
        private int _winUiPid;
        private Process _winUiProcess;

        public AppInstance()
        {
            // Subscribed before anything else runs, so failures during startup are also logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            _monitor = new DispatcherTimer(TimeSpan.FromSeconds(1.5),
                                           DispatcherPriority.Normal,
                                           OnMonitorTick,
                                           Dispatcher.CurrentDispatcher);
        }

        /// <summary>
        /// NLogProvider.GetLogFor returns null until Initialize has run, so a null result is not
        /// cached and the lookup repeats on the next access.
        /// </summary>
        private static ILogger Logger => _logger ?? (_logger = NLogProvider.GetLogFor("AdapterProcess"));

        protected override void OnStartup(StartupEventArgs args)
        {
            // Arguments are [0] logs directory, [1] AdapterHardwareType name, [2] interface pid. A
            // missing hardware argument falls back to WindowsGeneric, so only a missing directory or
            // pid ends the process here.
            var logsDirectory = TryGetArgument(args, 0, "");
            var hardware = TryGetArgument(args, 1, $"{AdapterHardwareType.WindowsGeneric}");
            var winUiPid = TryGetArgument(args, 2, "");

            if (string.IsNullOrEmpty(logsDirectory) ||
                string.IsNullOrEmpty(hardware) ||
                string.IsNullOrEmpty(winUiPid))
            {
                ExitApplication(-1);
                return;
            }

            NLogProvider.Initialize(logsDirectory);
            // Enum.Parse and int.Parse throw on a hardware name or pid that does not parse;
            // neither is caught in this method.
            _hardwareType = (AdapterHardwareType) Enum.Parse(typeof(AdapterHardwareType), hardware);
            _winUiPid = int.Parse(winUiPid);

            Logger.Info($"application init: logs={logsDirectory}, hardware={_hardwareType}, winui-pid={_winUiPid}");

            // create service mutex to enable main process to track status
            _mutex = new EventWaitHandle(false, EventResetMode.AutoReset, $"Local\\Adapter{_winUiPid}");

            // The service is started before the timer, so a service that fails to start ends the
            // process with -1 before any monitoring begins.
            StartService();
            _monitor.Start();

            base.OnStartup(args);
        }

        protected override void OnExit(ExitEventArgs args)
        {
            _monitor.Stop();
            _mutex.Dispose();
            _service?.Dispose();

            Logger.Info($"application exit");

            base.OnExit(args);
        }

        private void StartService()
        {
            Logger.Info("starting AdapterService");

            try
            {
                _service = new NamedPipeAdapterService();
                _service.ServiceOpened += OnServiceOpened;
                _service.Start(_hardwareType);
            }
            catch (Exception e)
            {
                Logger.Error(e, "service failed to start");
                ExitApplication(-1);
            }
        }

        private void OnServiceOpened(object sender, EventArgs args)
        {
            Logger.Info("AdapterService is ready");

            SignalRunning();
        }

        private void ExitApplication(int exitCode)
        {
            try
            {
                // Exit codes used here are -1 for bad arguments or a failed service start, 0 when
                // the interface process has exited, and -2 when it cannot be found.
                Environment.Exit(exitCode);
            }
            catch (Exception e)
            {
                Logger.Error(e, "failed to exit application");
            }
        }


        private void OnMonitorTick(object sender, EventArgs e)
        {
            try
            {
                // The Process object is fetched once and reused, so later ticks only poll
                // HasExited.
                if (_winUiProcess == null)
                {
                    _winUiProcess = Process.GetProcessById(_winUiPid);
                    Logger.Debug($"monitoring winui process {_winUiPid}");
                }

                if (_winUiProcess.HasExited)
                {
                    Logger.Info($"winui process {_winUiPid} has exited");
                    ExitApplication(0);
                }
            }
            catch (ArgumentException)
            {
                // Process.GetProcessById throws ArgumentException when no process has that pid,
                // for example when the interface had already closed before the first tick.
                Logger.Info($"winui process {_winUiPid} is not running");
                ExitApplication(-2);
            }
            catch (Exception ex)
            {
                // Any other error is only logged; the timer keeps running and the check is tried
                // again on the next tick.
                Logger.Error(ex, $"unexpected exception monitoring winui process {_winUiPid}");
            }
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and may not be an Exception, hence the two log
            // forms.
            if (e.ExceptionObject is Exception ex)
                Logger.Error(ex, "unhandled exception");
            else
                Logger.Error("unknown unhandled exception");
        }

        private void SignalRunning()
        {
            // Being auto-reset, the event releases one waiter and then returns to unsignalled.
            _mutex.Set();
        }

        private static string TryGetArgument(StartupEventArgs args, int index, string fallback)
        {
            var argsArray = args.Args;
            // An index needs Length of at least index + 1: with two arguments, index 2 gets the
            // fallback, so the pid becomes "" and startup exits.
            return argsArray == null || argsArray.Length < index + 1 ? fallback : argsArray[index];
        }
    }
}
