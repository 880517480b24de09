/*
 * Hosts the main application window and its helpers. SnapWindow places a SnapView inside a
 * Viewbox, keeps the view at least 900 by 600, scales it down when the window is smaller, and
 * exposes full-screen switching through its AppWindow presenter. SnapWindow also watches the app's
 * local folder for a protocol.uri file, reads and deletes it, and passes the resulting URI to
 * OpenUriHandler; bursts of window moves and resizes are debounced into notifications for the
 * user's access method. WindowPlacement captures a window's Win32 placement, round-trips it
 * through JSON and reapplies it for SnapWindow or SplashWindow. LocaleProvider reports the user's
 * first language and the locales the package manifest declares.
 */
using System;

namespace Snap.Windows.WinUI.Common
{
    /// <summary>
    /// Full-screen state is read from and written to the AppWindow presenter, so FullScreenEnabled
    /// matches presenter changes made elsewhere. PropertyChanged is raised only for
    /// FullScreenEnabled, and only for gaze-selection users (see OnAppWindowChanged). Initialize
    /// must run once before the window is used, because most members depend on fields it sets.
    /// </summary>
    public sealed class SnapWindow : Snap.Windows.WinUI.Common.Views.Common.CompositionWindow, Snap.Core.Services.IFullScreenService, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned in Initialize; FullScreenEnabled and OnPowerUserChanged dereference it, so
        /// neither may run before Initialize.
        /// </summary>
        private Microsoft.UI.Windowing.AppWindow _appWindow;
        private Microsoft.UI.Xaml.Controls.Viewbox _autoScaleView;
        private Snap.Core.EntityModel.IGlobalSettings? _globalSettings;
        private System.IDisposable? _powerUserChangedEventSubscription;
        /// <summary>
        /// Presenter kind seen on the previous AppWindow.Changed event, used to tell a real
        /// presenter switch from a repeat notification; null before the first event or when the
        /// presenter is none of the three known kinds.
        /// </summary>
        private System.Nullable<Snap.Windows.WinUI.Common.SnapWindow.PresenterType> _previousPresenterType;
        private static readonly string ProtocolUriFileName = "protocol.uri";
        private System.IO.FileSystemWatcher? _protocolFileWatcher;
        private Snap.Windows.WinUI.Common.Views.Content.SnapView? _snapView;
        /// <summary>
        /// Smallest logical size the SnapView is laid out at; a smaller window shows the view at
        /// this size, scaled down by the Viewbox.
        /// </summary>
        private static readonly global::Windows.Foundation.Size MinimumWindowSize = new global::Windows.Foundation.Size(900f, 600f);
        /// <summary>
        /// Debounce timer for position and size changes; while it is enabled, a burst of changes is
        /// in progress.
        /// </summary>
        private Microsoft.UI.Xaml.DispatcherTimer? _windowPosOrSizeChangeTimer;
        private Snap.Core.EntityModel.IGlobalSettings GlobalSettings
        {
            get
            {
                // Resolved from the IoC container on first use and cached, so the container must
                // be ready before Initialize runs.
                return _globalSettings ?? (_globalSettings = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.EntityModel.IGlobalSettings>());
            }
        }
        /// <summary>
        /// Set from the Activated event; it stays false until the first activation arrives.
        /// </summary>
        public bool IsActivated { get; private set; }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        public bool FullScreenAvailable
        {
            get
            {
                // Always true, because the AppWindow full-screen presenter is always available
                // here.
                return true;
            }
        }
        public bool FullScreenEnabled
        {
            get
            {
                return _appWindow.Presenter is Microsoft.UI.Windowing.FullScreenPresenter;
            }
            set
            {
                // Returns early when the presenter already matches the request; setting false
                // switches to the default presenter, not back to any earlier kind such as compact
                // overlay.
                if (_appWindow.Presenter is Microsoft.UI.Windowing.FullScreenPresenter == value)
                {
                    return;
                }
                _appWindow.SetPresenter(value ? Microsoft.UI.Windowing.AppWindowPresenterKind.FullScreen : Microsoft.UI.Windowing.AppWindowPresenterKind.Default);
            }
        }
        /// <summary>
        /// Order matters here. The base Initialize runs first, _appWindow is set before
        /// OnPowerUserChanged writes the title, and _snapView and _autoScaleView exist before
        /// SetWindowSize reads them. Activated and SizeChanged are attached last, after the view
        /// has been sized once.
        /// </summary>
        public void Initialize( Snap.Core.ViewModels.Content.SnapViewModel viewModel,  Snap.Core.ViewModels.Common.IDialogPresenter dialogPresenter)
        {
            this.Initialize();
            _protocolFileWatcher = new System.IO.FileSystemWatcher(global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, ProtocolUriFileName);
            // Only creation-time changes are reported; they arrive as Changed events, which
            // OnProtocolFileCreated filters on.
            _protocolFileWatcher.NotifyFilter = System.IO.NotifyFilters.CreationTime;
            _protocolFileWatcher.EnableRaisingEvents = true;
            _protocolFileWatcher.Changed += OnProtocolFileCreated;
            _windowPosOrSizeChangeTimer = new Microsoft.UI.Xaml.DispatcherTimer();
            // A gap of 500 ms between position or size events ends a burst; see
            // OnWindowPositionOrSizeChanged.
            _windowPosOrSizeChangeTimer.Interval = System.TimeSpan.FromMilliseconds(500.0);
            _windowPosOrSizeChangeTimer.Tick += OnWindowPosOrSizeChangeTimerTick;
            _appWindow = this.AppWindow;
            _appWindow.SetIcon(System.IO.Path.Combine(global::Windows.ApplicationModel.Package.Current.InstalledLocation.Path, "Assets", "Square16x16.ico"));
            _appWindow.Changed += OnAppWindowChanged;
            // Re-runs OnPowerUserChanged whenever PowerUser.IsEnabled changes; the returned handle
            // is disposed in Dispose.
            _powerUserChangedEventSubscription = Snap.Core.ViewModels.Utilities.WeakSubscriptionExtensions.SafeWeakSubscribe<Snap.Core.PowerUserSettings>(GlobalSettings.PowerUser, nameof(Snap.Core.PowerUserSettings.IsEnabled), OnPowerUserChanged);
            // Called once directly so the title is correct before any change is raised.
            OnPowerUserChanged(this, null);
            _snapView = new Snap.Windows.WinUI.Common.Views.Content.SnapView(this, viewModel, dialogPresenter, this);
            _autoScaleView = new Microsoft.UI.Xaml.Controls.Viewbox();
            _autoScaleView.FlowDirection = Microsoft.UI.Xaml.FlowDirection.LeftToRight;
            _autoScaleView.Child = _snapView;
            // Sizes the view once from the current Bounds; later sizes come from SizeChanged.
            SetWindowSize(new global::Windows.Foundation.Size(Bounds.Width, Bounds.Height));
            this.Content = _autoScaleView;
            this.Activated += OnWindowActivated;
            this.SizeChanged += OnWindowSizeChanged;
        }

        public void SetWindowPlacement(WindowPlacement placement)
        {
            placement.Apply(this);
        }

        private void OnWindowActivated(object sender, Microsoft.UI.Xaml.WindowActivatedEventArgs args)
        {
            // CodeActivated and PointerActivated both count as activated.
            IsActivated = args.WindowActivationState != Microsoft.UI.Xaml.WindowActivationState.Deactivated;
        }

        private void OnProtocolFileCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            if (e.ChangeType != System.IO.WatcherChangeTypes.Changed)
            {
                return;
            } // ignore any other types of watched events.
            // FileSystemWatcher raises events on a worker thread, so the work is queued to the
            // window's UI thread before the async handler starts; the returned task is not
            // awaited.
            DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Normal, () =>
            {
                Snap.Core.Utilities.TaskExtensions.FireAndForget(HandleRedirectActivationToAsyncHackaround(), null);
            });
        }
        /// <summary>
        /// this method is to get us around the stupid fact that FileSystemWatcher.Changed can't be async even though it is an "event"
        /// </summary>
        private async System.Threading.Tasks.Task HandleRedirectActivationToAsyncHackaround()
        {
            global::Windows.Storage.StorageFolder localState = global::Windows.Storage.ApplicationData.Current.LocalFolder;
            // Returns quietly when the file is absent, which also covers a repeat event after the
            // file was already deleted.
            if (await global::Windows.Storage.ApplicationData.Current.LocalFolder.TryGetItemAsync(ProtocolUriFileName) != null)
            {
                // Any exception from reading the file, from StringEncrypter.Decrypt or from the
                // Uri constructor is swallowed, and in those cases the file stays in place.
                try
                {
                    global::Windows.Storage.StorageFile protocolUriFile = await localState.GetFileAsync(ProtocolUriFileName);
                    global::Windows.Storage.Streams.IBuffer? buffer = await global::Windows.Storage.FileIO.ReadBufferAsync(protocolUriFile);
                    // An empty file, or bytes that yield an empty string, is ignored and left on
                    // disk.
                    if (buffer == null || buffer.Length <= 0)
                    {
                        return;
                    }
                    byte[] allBytes = System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions.ToArray(buffer);
                    if (allBytes == null || allBytes.Length <= 0)
                    {
                        return;
                    }
                    string? uriStr = Snap.Core.Utilities.StringEncrypter.Decrypt(allBytes);
                    if (uriStr == null || uriStr.Length <= 0)
                    {
                        return;
                    }

                    Uri uri = new Uri(uriStr);
                    // The file is deleted before the URI is handled, so a failure inside HandleUri
                    // does not make a later event process the same URI again.
                    await protocolUriFile!.DeleteAsync();
                    Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.OpenUriHandler>().HandleUri(uri);
                }
                catch
                {
                }
            }
        }
        private void OnWindowSizeChanged(object sender, Microsoft.UI.Xaml.WindowSizeChangedEventArgs args)
        {
            // Every XAML size change re-runs the clamping in SetWindowSize.
            SetWindowSize(args.Size);
        }
        private void OnAppWindowChanged(Microsoft.UI.Windowing.AppWindow sender, Microsoft.UI.Windowing.AppWindowChangedEventArgs args)
        {
            // Only moves and resizes feed the accessibility debounce; presenter-only changes skip
            // it.
            if (args.DidPositionChange || args.DidSizeChange)
            {
                OnWindowPositionOrSizeChanged();
            }

            // Computed on every event so that _previousPresenterType stays current even when the
            // branch below does not run.
            Snap.Windows.WinUI.Common.SnapWindow.PresenterType? currentPresenterType = GetPresenterType(_appWindow.Presenter);
            // Presenter switches matter only for gaze-selection users. SuppressWindowsControl gets
            // true in full screen and false otherwise, and listeners learn that FullScreenEnabled
            // changed. The comparison with the previous kind ignores presenter events that leave
            // the kind unchanged.
            if (args.DidPresenterChange && _snapView?.ViewModel?.User?.AccessMethodType == Briteza.Access.AccessMethodType.GazeSelection && _previousPresenterType != currentPresenterType)
            {
                bool isFullscreenEnabled = _appWindow.Presenter is Microsoft.UI.Windowing.FullScreenPresenter;

                SuppressWindowsControlForFullScreenMode(isFullscreenEnabled);

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(FullScreenEnabled)));
            }
            _previousPresenterType = currentPresenterType;
        }

        /// <summary>
        /// At 900x600 or larger, the view is laid out at the window size. Otherwise each too-small
        /// dimension is raised to its minimum and the Viewbox stretch becomes Fill, which scales
        /// the enlarged view into the window. For example, an 800x700 window lays the view out at
        /// 900x700 and squeezes it horizontally.
        /// </summary>
        private void SetWindowSize(global::Windows.Foundation.Size windowSize)
        {
            if ((windowSize.Width < MinimumWindowSize.Width) || (windowSize.Height < MinimumWindowSize.Height))
            {
                // NaN means no explicit size has been set yet; it is treated as 0 for the
                // comparison below.
                double currentWidth = double.IsNaN(_snapView.Width) ? 0 : _snapView.Width;                
                double currentHeight = double.IsNaN(_snapView.Height) ? 0 : _snapView.Height;
                double scaledMinWidth = windowSize.Width < MinimumWindowSize.Width ? MinimumWindowSize.Width : windowSize.Width;
                double scaledMinHeight = windowSize.Height < MinimumWindowSize.Height ? MinimumWindowSize.Height : windowSize.Height;

                _autoScaleView.Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill;
                // When the target is within one unit of the current width, one is added so the
                // assigned width differs from the current one. A current width of 900 and a target
                // of 900 gives 901; a current 1000 and a target of 900 gives 900. Height follows
                // the same rule.
                if (System.Math.Abs(currentWidth - scaledMinWidth) < 1)
                {
                    _snapView.Width = scaledMinWidth + 1;
                }
                else
                {
                    _snapView.Width = scaledMinWidth;
                }
                if (System.Math.Abs(currentHeight - scaledMinHeight) < 1)
                {
                    _snapView.Height = scaledMinHeight + 1;
                }
                else
                {
                    _snapView.Height = scaledMinHeight;
                }
            }
            else
            {
                _snapView.Width = windowSize.Width;
                _snapView.Height = windowSize.Height;
                // With Stretch None the view is shown at its own size, which equals the window.
                _autoScaleView.Stretch = Microsoft.UI.Xaml.Media.Stretch.None;
            }
        }

        /// <summary>
        /// Events at 0, 100 and 300 ms give one immediate notification at 0 and a single tick at
        /// 800 ms. Nothing happens when the user has no access method.
        /// </summary>
        private void OnWindowPositionOrSizeChanged()
        {
            Briteza.Access.IAccessMethod? accessMethod = _snapView?.ViewModel?.User?.AccessMethod;
            if (accessMethod == null)
            {
                return;
            }
            // Restart the timer on every event. 
            // Only trigger an a11y event when the events are done firing.
            // Besides the timer, also trigger this event on the first 
            // drag event to make sure that the a11y events are sent for 
            // some natural delay between drag and a11y name update.
            if (!_windowPosOrSizeChangeTimer!.IsEnabled)
            {
                accessMethod.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.AccessPointActivateStringInVocab, null);
            }
            else
            {
                _windowPosOrSizeChangeTimer.Stop();
            }
            _windowPosOrSizeChangeTimer.Start();
        }
        private void OnWindowPosOrSizeChangeTimerTick(object sender, object e)
        {
            // Ends a burst by stopping the timer and sending ScreenLayoutRootElementHidden. When
            // no access method is present it returns before Stop, so the timer keeps ticking every
            // 500 ms until one is.
            Briteza.Access.IAccessMethod? accessMethod = _snapView?.ViewModel?.User?.AccessMethod;
            if (accessMethod == null)
            {
                return;
            }

            _windowPosOrSizeChangeTimer!.Stop();
            accessMethod.OnScreenModelNotification(Briteza.Access.ScreenModelNotification.ScreenLayoutRootElementHidden, null);
        }
        private void SuppressWindowsControlForFullScreenMode(bool suppress)
        {
            // Does nothing when no IEyeControlWrapper is registered in the container.
            if(Snap.Core.Ioc.CoreIoc.Provider.TryResolve<Snap.Core.Services.IEyeControlWrapper>(out var eyeControlWrapper))
            {
                eyeControlWrapper!.SuppressWindowsControl(suppress);
            }
        }
        private void OnPowerUserChanged(object sender, System.ComponentModel.PropertyChangedEventArgs? e)
        {
            // The title is the package display name, with " Power User" appended while that
            // setting is on. The sender and args are unused, which lets Initialize call this
            // directly.
            string? windowTitle = global::Windows.ApplicationModel.Package.Current.DisplayName;
            if (GlobalSettings.PowerUser.IsEnabled)
            {
                windowTitle += " Power User";
            }
            _appWindow.Title = windowTitle;
        }
        protected override void OnKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
        {
            // Key and character input received by the window is forwarded to the SnapView; after
            // Dispose these calls do nothing.
            _snapView?.WindowKeyDown(args);
        }
        protected override void OnKeyUp(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
        {
            _snapView?.WindowKeyUp(args);
        }
        protected override void OnCharacterReceived(Microsoft.UI.Xaml.UIElement sender, Microsoft.UI.Xaml.Input.CharacterReceivedRoutedEventArgs args)
        {
            _snapView?.WindowCharacterReceived(args);
        }
        /// <summary>
        /// Unhooks and releases what Initialize created: the file watcher, the settings
        /// subscription, the timer and the SnapView. The timer and view are dereferenced without
        /// null checks, so disposing must follow Initialize and happen only once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_protocolFileWatcher != null)
                {
                    _protocolFileWatcher.Changed -= OnProtocolFileCreated;
                    _protocolFileWatcher.Dispose();
                    _protocolFileWatcher = null;
                }
                _powerUserChangedEventSubscription?.Dispose();
                _powerUserChangedEventSubscription = null;
                _windowPosOrSizeChangeTimer!.Tick -= OnWindowPosOrSizeChangeTimerTick;
                _windowPosOrSizeChangeTimer.Stop();
                _windowPosOrSizeChangeTimer = null;
                _snapView!.Dispose();
                _snapView = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Mirrors the three AppWindow presenter kinds so the last presenter can be stored and
        /// compared by value.
        /// </summary>
        enum PresenterType
        {
            CompactOverlay,
            FullScreen,
            Overlapped,
        };
        /// <summary>
        /// Returns null for any other presenter, which then compares unequal to each known kind.
        /// </summary>
        private static System.Nullable<Snap.Windows.WinUI.Common.SnapWindow.PresenterType> GetPresenterType(Microsoft.UI.Windowing.AppWindowPresenter presenter)
        {
            if (presenter is Microsoft.UI.Windowing.CompactOverlayPresenter) 
            {
                return Snap.Windows.WinUI.Common.SnapWindow.PresenterType.CompactOverlay;
            }
            else if (presenter is Microsoft.UI.Windowing.FullScreenPresenter)
            {
                return Snap.Windows.WinUI.Common.SnapWindow.PresenterType.FullScreen;
            }
            else if (presenter is Microsoft.UI.Windowing.OverlappedPresenter)
            {
                return Snap.Windows.WinUI.Common.SnapWindow.PresenterType.Overlapped;
            }
            return null;
        }
    }

    public sealed partial class SplashWindow : Microsoft.UI.Xaml.Window
    {


        public SplashWindow()
        {
            // The title is the package display name, and content extends into the title bar with
            // the XAML TitleBar element as the drag region.
            this.InitializeComponent();


            Microsoft.UI.WindowId windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(this));
            Microsoft.UI.Windowing.AppWindow appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);
            appWindow.Title = global::Windows.ApplicationModel.Package.Current.DisplayName;
            this.SizeChanged += OnWindowSizeChanged;
            this.ExtendsContentIntoTitleBar = true;
            this.SetTitleBar(TitleBar);
        }

        public void SetWindowPlacement(WindowPlacement placement)
        {
            placement.Apply(this);
        }

        private void OnWindowSizeChanged(object sender, Microsoft.UI.Xaml.WindowSizeChangedEventArgs args)
        {
            // The splash image stays square at 40% of the window height: a 600-high window gives a
            // 240 by 240 image.
            var size = args.Size.Height * 0.4;
            SplashImage.Width = size;
            SplashImage.Height = size;
        }
    }

    internal class LocaleProvider : Snap.Core.Locale.ILocaleProvider
    {
        private System.Collections.Generic.IReadOnlyList<string>? _appLocales;

        public string SystemLocale
        {
            get
            {
                // First entry in the user's language preference list; the list is assumed to be
                // non-empty.
                return global::Windows.System.UserProfile.GlobalizationPreferences.Languages[0];
            }
        }

        public System.Collections.Generic.IReadOnlyList<string> AppSupportedLocales
        {
            get
            {
                // Computed on first access and cached for the provider's lifetime.
                _appLocales ??=  ComputeAppLocales();
                return _appLocales;
            }
        }

        /// <summary>
        /// Reads the Language attribute of each Resource element in AppxManifest.xml, normalised
        /// with ConformToDotNet, in document order and without removing duplicates. Any failure to
        /// open or parse the manifest is swallowed. If no languages were found, the platform's
        /// ManifestLanguages list is used instead, without normalisation.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<string> ComputeAppLocales()
        {
            var packagePath = global::Windows.ApplicationModel.Package.Current.InstalledLocation.Path;
            var manifestPath = System.IO.Path.Combine(packagePath, "AppxManifest.xml");
            var manifestLanguages = new System.Collections.Generic.List<string>();
            try
            {
                var doc = new System.Xml.XmlDocument();
                using (var stream = System.IO.File.OpenRead(manifestPath))
                {
                    doc.Load(stream);
                    var candidates = doc.GetElementsByTagName("Resource");
                    foreach (System.Xml.XmlNode candidate in candidates)
                    {
                        var lang = candidate.Attributes?.GetNamedItem("Language")?.InnerText;
                        if (!string.IsNullOrEmpty(lang))
                        {
                            manifestLanguages.Add(Briteza.LanguageModel.Core.LanguageUtilities.ConformToDotNet(lang));
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            if (manifestLanguages.Count == 0)
            {
                manifestLanguages.AddRange(global::Windows.Globalization.ApplicationLanguages.ManifestLanguages);
            }

            return manifestLanguages;
        }
    }

    /// <summary>
    /// Snapshot of a window's normal rectangle, min and max points, show command, XAML
    /// rasterization scale and full-screen flag. Factory captures it from a window, Serialize and
    /// Factory(string) round-trip it through JSON, and Apply restores it.
    /// </summary>
    public struct WindowPlacement
    {
        public static WindowPlacement FactoryFullScreen()
        {
            return new WindowPlacement(true);
        }
        public static WindowPlacement Factory(Microsoft.UI.Xaml.Window window)
        {
            return new WindowPlacement(window);
        }
        public static WindowPlacement Factory(string serializedPlacement)
        {
            if (string.IsNullOrWhiteSpace(serializedPlacement))
            {
                // A blank string yields zero width, which IsValid rejects, so applying this
                // placement does nothing.
                return new WindowPlacement() { Width = 0 };
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<WindowPlacement>(serializedPlacement);
        }
        private WindowPlacement(Microsoft.UI.Xaml.Window window)
        {
            PInvoke.User32.WINDOWPLACEMENT wp = PInvoke.User32.GetWindowPlacement(WinRT.Interop.WindowNative.GetWindowHandle(window));
            // rcNormalPosition is the restored rectangle, kept even while the window is minimized
            // or maximized.
            X = wp.rcNormalPosition.left;
            Y = wp.rcNormalPosition.top;
            Width = wp.rcNormalPosition.right - wp.rcNormalPosition.left;
            Height = wp.rcNormalPosition.bottom - wp.rcNormalPosition.top;
            MinX = wp.ptMinPosition.x;
            MinY = wp.ptMinPosition.y;
            MaxX = wp.ptMaxPosition.x;
            MaxY = wp.ptMaxPosition.y;
            ShowCmd = (uint)wp.showCmd;
            // The scale at capture time is stored so Apply can convert the saved size for the
            // target monitor; it is 1.0 when the window has no XAML root yet.
            RasterizationScale = window?.Content?.XamlRoot?.RasterizationScale ?? 1.0;

            Microsoft.UI.WindowId windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WinRT.Interop.WindowNative.GetWindowHandle(window));
            Microsoft.UI.Windowing.AppWindow appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);
            FullScreen = appWindow?.Presenter is Microsoft.UI.Windowing.FullScreenPresenter;
        }
        private WindowPlacement(bool fullscreen)
        {
            X = 0;
            Y = 0;
            Width = 0;
            Height = 0;
            MinX = 0;
            MinY = 0;
            MaxX = 0;
            MaxY = 0;
            ShowCmd = 0;
            RasterizationScale = 1.0;
            FullScreen = fullscreen;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int MinX { get; set; }
        public int MinY { get; set; }
        public int MaxX { get; set; }
        public int MaxY { get; set; }

        public uint ShowCmd { get; set; }
        public double RasterizationScale { get; set; }
        public bool FullScreen { get; set; }

        public string Serialize()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A full-screen placement only switches the presenter and raises the window. Any other
        /// placement switches to the default presenter and then, if the saved rectangle overlaps
        /// the virtual screen, writes the rectangle back with SetWindowPlacement.
        /// </summary>
        public void Apply(Microsoft.UI.Xaml.Window window)
        {
            nint hWnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
            if (hWnd == IntPtr.Zero || !IsValid())
            {
                return;
            }

            Microsoft.UI.WindowId windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
            Microsoft.UI.Windowing.AppWindow appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(windowId);
            if (appWindow == null)
            {
                // Unpackaged builds don't always have this method exposed.  Unfortunate.
                return;
            }
            if (FullScreen)
            {
                appWindow.SetPresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.FullScreen);
                appWindow.MoveInZOrderAtTop();
            }
            else
            {
                appWindow.SetPresenter(Microsoft.UI.Windowing.AppWindowPresenterKind.Default);

                // get monitor layout info to calculate monitor bounds
                int monitorX = PInvoke.User32.GetSystemMetrics(PInvoke.User32.SystemMetric.SM_XVIRTUALSCREEN);
                int monitorY = PInvoke.User32.GetSystemMetrics(PInvoke.User32.SystemMetric.SM_YVIRTUALSCREEN);
                int monitorWidth = PInvoke.User32.GetSystemMetrics(PInvoke.User32.SystemMetric.SM_CXVIRTUALSCREEN);
                int monitorHeight = PInvoke.User32.GetSystemMetrics(PInvoke.User32.SystemMetric.SM_CYVIRTUALSCREEN);

                // get DPI scale factor for current monitor
                double scalingFactor = 1;
                nint currentMonitor = PInvoke.User32.MonitorFromWindow(hWnd, PInvoke.User32.MonitorOptions.MONITOR_DEFAULTTOPRIMARY);
                // The factor is the monitor percentage divided by the saved rasterization scale:
                // 150% with a saved 1.0 gives 1.5, and 150% with a saved 1.5 gives 1.0. It stays 1
                // if the monitor or scale lookup fails or the saved scale is 0. Only width and
                // height are scaled; X and Y are used as saved.
                if (currentMonitor != IntPtr.Zero && RasterizationScale != 0 &&
                    PInvoke.SHCore.GetScaleFactorForMonitor(currentMonitor, out PInvoke.DEVICE_SCALE_FACTOR deviceScaleFactor) == 0)
                {
                    scalingFactor = (int)deviceScaleFactor / 100f / (float)RasterizationScale;
                }

                // check that saved placement is on-screen (monitor might have be removed)
                var screenBounds = new Briteza.DataStructures.BritezaRect(monitorX, monitorY, monitorWidth, monitorHeight);
                var placementBounds = new Briteza.DataStructures.BritezaRect(X, Y, Width, Height);
                // The screen rectangle is the bounding box of all monitors, so any overlap with
                // that box passes.
                var intersection = Briteza.DataStructures.BritezaRect.Intersect(screenBounds, placementBounds);
                // The presenter was already set to default above, so a full-screen window leaves
                // full screen even when the rectangle is not restored.
                if (intersection.IsEmpty)
                {
                    // saved placement is off-screen - don't restore
                    return;
                }

                // prepare struct to restore window placement data
                PInvoke.User32.WINDOWPLACEMENT wp = new PInvoke.User32.WINDOWPLACEMENT();
                wp.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PInvoke.User32.WINDOWPLACEMENT));
                wp.flags = 0;
                // A saved minimized state is restored as normal so the window does not reopen
                // minimized; other show commands are used as saved.
                wp.showCmd = (PInvoke.User32.WindowShowStyle)(ShowCmd == (uint)PInvoke.User32.WindowShowStyle.SW_SHOWMINIMIZED ? (uint)PInvoke.User32.WindowShowStyle.SW_SHOWNORMAL : ShowCmd);
                wp.rcNormalPosition.left = X;
                wp.rcNormalPosition.top = Y;
                wp.rcNormalPosition.right = X + (int)(Width * scalingFactor);
                wp.rcNormalPosition.bottom = Y + (int)(Height * scalingFactor);
                wp.ptMinPosition.x = MinX;
                wp.ptMinPosition.y = MinY;
                wp.ptMaxPosition.x = MaxX;
                wp.ptMaxPosition.y = MaxY;
                PInvoke.User32.SetWindowPlacement(hWnd, wp);
            }
        }

        private bool IsValid()
        {
            // Full-screen placements are always applicable. Others need a non-zero size and
            // origin, so a window saved exactly at X 0 or Y 0 counts as unset and is not restored.
            if (FullScreen)
            {
                return true;
            }

            return (Width != 0) && (Height != 0) && (X != 0) && (Y != 0);
        }
    }


}
