/*
 * Runs the WinUI application's startup and shutdown. On launch it sets up logging and shows a
 * splash window, placed from the stored setting. On later dispatcher ticks it builds the
 * dependency container, the main window and its view model, then shows the main window in the
 * splash window's place. Deferred steps go through a one-shot one-second timer so the splash can
 * render between them. Window moves and resizes are debounced by a second timer before the
 * placement is saved to local settings, which the next launch reads back. Closing the main window
 * stops both timers and disposes the window and the application object.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.Adapter.Client;
using Snap.Windows.WinUI.Common.EyeTracking;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briteza.HardwareInfo;
using Briteza.LanguageModel.Core;
using Windows.Storage;
using Windows.System.UserProfile;

namespace Snap.Windows.WinUI.Common;

public abstract class SnapApplicationCore : Application
{
    public static readonly string WindowPlacementSetting = "WindowPlacement";

    /// <summary>
    /// Static, so timing starts when the type is first used; every startup timing log line reports
    /// milliseconds since then.
    /// </summary>
    private static readonly Stopwatch StartupTimer = Stopwatch.StartNew();
    /// <summary>
    /// Debounce timer: each relevant window change restarts it, so the placement is saved only
    /// after 500 ms without further changes.
    /// </summary>
    private readonly DispatcherTimer _appWindowChangeTimer;

    private readonly DispatcherQueueTimer _idleTimer;

    private readonly bool _isPrimaryInstance;

    /// <summary>
    /// Actions waiting for the next idle tick; they all run together when the idle timer fires.
    /// </summary>
    private readonly List<Action> _onIdleActions;

    private string _instanceId;

    private NLog.Logger _logger;

    private SnapViewModel _snapViewModel;

    private SnapWindow _snapWindow;

    private SplashWindow _splashWindow;

    /// <param name="isPrimaryInstance">Indicate whether this instance is primarily used by the configurational application.
    /// The setting "Share device" off means the main instance is only used by the presentational application.</param>
    public SnapApplicationCore(bool isPrimaryInstance = true)
    {
        _isPrimaryInstance = isPrimaryInstance;

        UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedException;

        _onIdleActions = new List<Action>();
        // The timer is bound to the constructing thread's dispatcher queue, so its ticks and the
        // queued actions run on that UI thread.
        _idleTimer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        _idleTimer.Interval = TimeSpan.FromSeconds(1.0);
        // One-shot: each tick drains the queue once, and WaitForIdle starts the timer again for
        // later work.
        _idleTimer.IsRepeating = false;
        _idleTimer.Tick += OnIdleTimerTick;

        _appWindowChangeTimer = new DispatcherTimer();
        _appWindowChangeTimer.Interval = TimeSpan.FromMilliseconds(500);
        _appWindowChangeTimer.Tick += OnAppWindowChangeTimerTick;
    }

    public Window MainWindow => _snapWindow;

    protected ISnapAppIdentitiesDelegate AppIdentitiesDelegate { get; set; }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        PrepareApplication();

        _logger.Trace($"[STARTUP_TIMING] OnLaunched started: {StartupTimer.ElapsedMilliseconds}ms");
        _logger.Info($"{_instanceId} Got {nameof(OnLaunched)} ActivationKind:{args.UWPLaunchActivatedEventArgs.Kind} PreviousExecutionState:{args.UWPLaunchActivatedEventArgs.PreviousExecutionState}");

        InitializeSplashScreen();

        // Nested queueing spreads startup over two ticks: the backend runs on the first, and it
        // queues the frontend, which runs on a second tick at least one second later. This gives
        // the splash window time to appear before the slow steps.
        WaitForIdle(
            () =>
            {
                InitializeBackend();

                WaitForIdle(InitializeFrontend);
            });
    }

    private void PrepareApplication()
    {
        // The logger is only assigned here, so a repeated call returns early and keeps the same
        // instance id.
        if (_logger != null) return; // already initialized

        var localFolder = ApplicationData.Current.LocalFolder;
        NLog.LogManager.Configuration.Variables["logspath"] = Path.Combine(localFolder.Path, "logs");
        _logger = NLog.LogManager.GetLogger(nameof(SnapApplicationCore));

        global::Windows.ApplicationModel.PackageVersion version = global::Windows.ApplicationModel.Package.Current.Id.Version;
        var packageVersion = new Version(version.Major, version.Minor, version.Build, version.Revision);
        _instanceId = Guid.NewGuid().ToString("D");

        _logger.Trace("\n\n-----------------------------------------------------------------------------------------------------");
        _logger.Trace($"Snap Version: {packageVersion}");
        _logger.Trace("Initializing Snap instance " + _instanceId);
    }

    private void InitializeSplashScreen()
    {
        // On first run no placement is stored, so the cast yields null and that null is passed to
        // the factory.
        WindowPlacement placement = WindowPlacement.Factory(ApplicationData.Current.LocalSettings.Values[WindowPlacementSetting] as string);

        // Create splash window
        _splashWindow = new SplashWindow();
        _splashWindow.Closed += OnSplashWindowClosed;
        _splashWindow.SetWindowPlacement(placement);
        _splashWindow.Activate();
    }

    private void InitializeBackend()
    {
        // The first preferred language decides layout direction; if no culture can be found for
        // it, the result is null and layout falls back to left-to-right.
        var userLanguage = GlobalizationPreferences.Languages[0];
        var cultureInfo = LanguageUtilities.TryGetCultureInfo(userLanguage, false);
        SnapLayoutHelper.UserInterfaceLayoutDirection = (cultureInfo?.TextInfo.IsRightToLeft ?? false) ? UserInterfaceLayoutDirection.RightToLeft : UserInterfaceLayoutDirection.LeftToRight;

        // Create main window
        _snapWindow = new SnapWindow();
        _snapWindow.Closed += OnSnapWindowClosed;
        _snapWindow.AppWindow.Changed += OnAppWindowChanged;

        _logger.Trace($"[STARTUP_TIMING] Before Setup.Initialize: {StartupTimer.ElapsedMilliseconds}ms");
        // The container is set up with the main window before any Resolve call below; the adapter
        // check, dialog presenter and view model all depend on it.
        Setup.InitializeSingleton(_snapWindow, AppIdentitiesDelegate, _isPrimaryInstance);
        Setup.Instance.Initialize();
        _logger.Trace($"[STARTUP_TIMING] After Setup.Initialize (DI built): {StartupTimer.ElapsedMilliseconds}ms");

        TryInitializeAdapter();

        var dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

        _logger.Trace($"[STARTUP_TIMING] Before SnapViewModel creation: {StartupTimer.ElapsedMilliseconds}ms");
        _snapViewModel = CoreIoc.Provider.Resolve<SnapViewModel>();
        _logger.Trace($"[STARTUP_TIMING] After SnapViewModel creation: {StartupTimer.ElapsedMilliseconds}ms");

        _snapWindow.Initialize(_snapViewModel, dialogPresenter);

        var info = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
        _logger.Trace($"HardwareInfo => HardwareType={info.HardwareType}, Identifier={info.HardwareIdentifier.Identifier}");
    }

    private void InitializeFrontend()
    {
        _logger.Trace($"[STARTUP_TIMING] InitializeFrontend started: {StartupTimer.ElapsedMilliseconds}ms");
        var storedPlacement = ApplicationData.Current.LocalSettings.Values[WindowPlacementSetting] as string;

        // Full screen is forced only when no placement is stored yet, the global full-screen
        // setting is on, and the hardware check passes. In every other case the main window takes
        // over the splash window's placement.
        bool ForceFullScreenPlacement()
        {
            if (!String.IsNullOrEmpty(storedPlacement)) return false;
            if (!CoreIoc.Provider.Resolve<IGlobalSettings>().WindowsFullScreenModeEnabled) return false;

            // Check if current hardware is TobiiPeltemex hardware to enable Full Screen mode by default
            var info = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
            return info.IsTobiiPeltemexHardware();
        }

        WindowPlacement placement = ForceFullScreenPlacement() ? WindowPlacement.FactoryFullScreen() : WindowPlacement.Factory(_splashWindow);
        _snapWindow.SetWindowPlacement(placement);
        _snapWindow.Activate();
        
        // Detaching first matters: otherwise closing the splash would run OnSplashWindowClosed and
        // close the main window that was just shown.
        _splashWindow.Closed -= OnSplashWindowClosed;
        _splashWindow.Close();
        _splashWindow = null;

        _logger.Trace($"[STARTUP_TIMING] App UI visible: {StartupTimer.ElapsedMilliseconds}ms");
    }

    private void WaitForIdle(Action onIdleAction)
    {
        _onIdleActions.Add(onIdleAction);

        if (!_idleTimer.IsRunning)
        {
            _idleTimer.Start();
        }
    }

    private void OnIdleTimerTick(DispatcherQueueTimer sender, object args)
    {
        _idleTimer.Stop();

        // The queue is copied and cleared before any action runs. An action that calls
        // WaitForIdle, as the backend step does, then adds to a fresh list instead of changing the
        // one being enumerated. It also restarts the timer stopped above.
        var delegateList = new List<Action>();
        foreach (var del in _onIdleActions)
        {
            delegateList.Add(del);
        }
        _onIdleActions.Clear();

        foreach (var del in delegateList)
        {
            del();
        }
    }

    private void OnSnapWindowClosed(object sender, WindowEventArgs args)
    {
        // Teardown errors are logged rather than rethrown from the Closed handler.
        try
        {
            _idleTimer.Stop();
            _onIdleActions.Clear();

            _appWindowChangeTimer.Tick -= OnAppWindowChangeTimerTick;
            _appWindowChangeTimer.Stop();

            _snapWindow.Closed -= OnSnapWindowClosed;
            _snapWindow.AppWindow.Changed -= OnAppWindowChanged;
            _snapWindow.Dispose();
            _snapWindow = null;

            // The application object is resolved from the container after the window is gone, then
            // told it is closing and disposed.
            var app = CoreIoc.Provider.Resolve<SnapApplication>();
            app.OnAppClosing();
            app.Dispose();
        }
        catch (Exception exception)
        {
            _logger.Error(exception, $"{nameof(Exception)} thrown during app close");
        }
    }

    private void OnSplashWindowClosed(object sender, WindowEventArgs args)
    {
        // Closing the splash during startup also closes the main window if it already exists,
        // which runs the normal teardown. Before the backend step the main window is null and
        // nothing else happens.
        _snapWindow?.Close();
    }

    private void OnAppWindowChanged(AppWindow appWindow, AppWindowChangedEventArgs args)
    {
        // Only size, position, presenter or visibility changes affect placement; any other change
        // leaves the debounce timer alone.
        if (!args.DidSizeChange && !args.DidPositionChange && !args.DidPresenterChange && !args.DidVisibilityChange)
        {
            return;
        }

        // Stop then Start resets the interval. For example, changes at 0, 200 and 400 ms lead to a
        // single save at about 900 ms.
        _appWindowChangeTimer.Stop();
        _appWindowChangeTimer.Start();
    }

    private void SaveWindowPlacement()
    {
        // The main window is null after close, so a tick arriving late saves nothing.
        if (_snapWindow == null) return;

        WindowPlacement placement = WindowPlacement.Factory(_snapWindow);
        ApplicationData.Current.LocalSettings.Values[WindowPlacementSetting] = placement.Serialize();
    }

    private void OnAppWindowChangeTimerTick(object sender, object e)
    {
        _appWindowChangeTimer.Stop();

        SaveWindowPlacement();
    }

    private static void TryInitializeAdapter()
    {
        bool IsAdapterRequired()
        {
            // Connecting at startup is needed for Arm64 processes, when the FacDetection check
            // returns true, or on the two hardware types listed below. Otherwise the adapter is
            // left to be connected on demand.
            switch (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture)
            {
                case System.Runtime.InteropServices.Architecture.Arm64:
                    return true;
                default:
                    if (FacDetection.IsFacInstalled() == true)
                    {
                        return true;
                    }

                    var info = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();
                    switch (info.HardwareType)
                    {
                        case Briteza.HardwareInfo.HardwareType.Grid3Device:
                        case Briteza.HardwareInfo.HardwareType.GridPad16Device:
                            // we've observed an Adapter issue with Grid 3 and Grid Pad 16:
                            // After updating a GridPack by the updater,
                            // the Snap UI cannot connect to the Adapter anymore.
                            // Until now, we have only observed this issue with Grid 3 and Grid Pad 16.
                            // That's why we try to connect on every startup for Grid 3 and Grid Pad 16.
                            return true;

                        default:
                            return false;
                    }
            }
        }
        if (IsAdapterRequired())
        {
            // Try connect the adapter client on startup to make sure there are no issues
            // when connecting later for the first time on demand.
            var client = CoreIoc.Provider.Resolve<IAdapterServiceClient>();
            // The connection result is not checked; startup goes on either way.
            client.TryConnect(CancellationToken.None);
        }
    }

    private void OnUnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs unhandledExceptionEventArgs)
    {
        // Null-conditional because this handler is attached in the constructor, before
        // PrepareApplication creates the logger; exceptions raised earlier are not logged.
        _logger?.Error(unhandledExceptionEventArgs.Exception, $"Unhandled exception occurred:\n{unhandledExceptionEventArgs.Message}");
    }

    private void OnUnobservedException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
    {
        // Same as above: unobserved task exceptions are only logged once the logger exists.
        _logger?.Error(unobservedTaskExceptionEventArgs.Exception as Exception, "Unobserved exception occurred:\n");
    }
}
