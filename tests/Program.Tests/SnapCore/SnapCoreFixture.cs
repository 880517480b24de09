using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Briteza.AccessIt;
using Briteza.AudioOutputDevices;
using Briteza.Device;
using Briteza.HardwareInfo;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.MediaFramework;
using Briteza.Prediction.SwiftKey;
using Briteza.Prediction.SwiftKey.Native;
using Briteza.Tts;
using Briteza.Tts.Nuance;
using Briteza.Tts.Nuance.Net;
using Briteza.Tts.TheVoiceKeeper;
using Briteza.Tts.Welderia;
using Microsoft.Extensions.DependencyInjection;
using Snap.Core;
using Snap.Core.EntityModel;
using Snap.Core.IO;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.MixPanel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Storage;
using Snap.Core.Tts;
using SQLite.Net.Interop;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Printing;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// One container for all Snap.Core and view model tests (CoreIoc is static): the program's own
    /// registrations (SnapApplication.Initialize) over the platform services a test stands in for.
    /// </summary>
    public sealed class SnapCoreFixture : IDisposable
    {
        public SnapCoreFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "snapcore-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Root);

            CoreIoc.Initialize();
            var p = CoreIoc.Provider;
            // What the platform registers before the app (073 Setup's first chance), stood in for by the test.
            p.RegisterSingleton<IAppPaths>(new TempAppPaths(InstalledData.RootPath, Root));
            // SnapModel registers a SQLite platform on Windows and iOS only.
            p.RegisterSingleton<ISQLitePlatform>(new TestSqlitePlatform());
            // The native Unicode collations are Windows libraries; 053's stub registers none.
            p.RegisterSingleton<ISqliteUnicode>(new StubSqliteUnicode());
            // A plain PC as 073's WinUiHardwareInfoProvider finds it: no licence service and no
            // vendor serial, so NetHardwareInfoFactory hands on to 076's NetHardwareInfoProvider.
            p.RegisterSingleton<IHardwareInfoProvider>(new GenericPc());
            p.RegisterSingleton<IDevice>(new TestDevice());
            p.RegisterSingleton<IMainThreadDispatcher>(new InlineDispatcher());
            var appInfo = new TestAppInfo();
            p.RegisterSingleton<IApplicationInfo>(appInfo);
            p.RegisterSingleton<IAppInfoProvider>(appInfo);
            p.RegisterSingleton<ISharedAnalyticsIdProvider>(new TestAnalyticsId());
            p.RegisterSingleton<ILocaleProvider>(new EnglishLocale());
            // No eye tracker: the core's own inert wrapper.
            p.RegisterSingleton<IEyeTrackingProvider>(new NoEyeTracker());
            p.RegisterSingleton<ISecondaryDisplayService>(new NoSecondaryDisplay());
            p.RegisterSingleton<IApplicationEventService, ActiveApplication>();
            p.RegisterSingleton<IWebConnectionStatusService>(new Offline());
            p.RegisterSingleton<IAudioOutputDeviceCollection>(new EmptyAudioOutputDeviceCollection());
            var noAudio = new NoAudioOutput();
            p.RegisterSingleton<IAudioPlayerFactory>(noAudio);
            p.RegisterSingleton<IAudioStreamerFactory>(noAudio);
            p.RegisterSingleton<IBritezaMediaFrameworkAudioOutputDeviceCollection, SnapMediaFrameworkAudioOutputDeviceCollection>();
            p.RegisterSingleton<INativeAccessController>(new NoNativeAccess());
            p.RegisterSingleton<IAppStore>(new UnpaidStore());
            p.RegisterSingleton<IPowerService>(new NoPower());
            p.RegisterSingleton<IVolumeService>(new NoVolume());
            p.RegisterSingleton<IPagePrintingService>(new NoPrinter());
            var fonts = new SystemFontsOnly();
            p.RegisterSingleton<IFontService>(fonts);
            p.RegisterSingleton<ICultureFontProvider>(fonts);
            p.RegisterSingleton<IAccessItDeviceFactory>(new NoAccessItDevices());
            p.RegisterSingleton<IAudioFileService>(noAudio);
            // The Nuance, Welderia and TheVoiceKeeper engines' native SDKs are not here: the Nuance
            // stand-in, a Welderia SDK with no voices, and the TheVoiceKeeper engine over an SDK
            // that says nothing (its voices are listed from their folder).
            p.RegisterSingleton<INuanceEngine>(sp => new NetNuanceEngine(sp.GetRequiredService<ITtsLogger>(), null, sp.GetRequiredService<ITtsAudioStreamerFactory>()));
            p.RegisterSingleton<IWelderiaSdkMethods>(new NoWelderiaSdk());
            p.RegisterSingleton<ITheVoiceKeeperEngine>(sp => new TheVoiceKeeperEngine(new SnapTtsTheVoiceKeeperVoicePathProvider(),
                sp.GetRequiredService<ITtsAudioStreamerFactory>(), new JsonVoiceMetadata(), new SilentTheVoiceKeeperSdk(TheVoiceKeeperSpeeds)));
            // 073 registers WinUiSwiftKey, which on an x64 machine hands every call on to the native SDK.
            p.RegisterSingleton<ISwiftKeySdk>(NativeSdkFactory.CreateNativeSwiftkeySdk());

            // The program's own registrations: SnapApplication's, then SnapModel's.
            new SnapApplication(new TestIdentities()).Initialize();
            CoreIoc.SetTypeRegistrationCompleted();
            // Then, as the program's start does, its Snap view model, before any user exists, on a
            // thread with a synchronization context as the window's is.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            CoreIoc.Provider.Resolve<SnapViewModel>();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// The user data and temp folder.
        /// </summary>
        public string Root { get; }

        /// <summary>
        /// The speeds the TheVoiceKeeper SDK was asked to synthesize at, in order.
        /// </summary>
        public ConcurrentQueue<float> TheVoiceKeeperSpeeds { get; } = new ConcurrentQueue<float>();

        public void Dispose() => Directory.Delete(Root, true);

        /// <summary>
        /// A new page set file made by the core's schema code (home, dashboard and message bar pages).
        /// </summary>
        public string NewPageSetFile()
        {
            var path = Path.Combine(Root, Path.GetRandomFileName() + LocalUserService.PageSetFileExtension);
            new PageSet(path).Dispose();
            return path;
        }

        /// <summary>
        /// Creates a user holding a new page set and makes it current, as the new-user wizard does;
        /// its page set is then open for use.
        /// </summary>
        public IUser NewCurrentUser()
        {
            var users = CoreIoc.Provider.Resolve<IUserService>();
            var descriptor = users.CreateUser(new NewUserOptions
            {
                PageSet = new LocalPageSetDescriptor(NewPageSetFile()),
                Settings = UserSettings.Factory(),
            });
            Assert.True(users.SetCurrentUser(descriptor, PageSetMode.Use, false));
            return users.CurrentUser;
        }

        /// <summary>
        /// Puts a new button on the page as the editor's ghost button does: one undoable operation
        /// through the page set's editing context, which runs and saves it.
        /// </summary>
        public static Button AddButton(IPageSet pageSet, Page page, string label, int column, CommandHandler command)
        {
            var button = ElementReference.Factory(ElementType.Button).GetAs<Button>();
            button.Label = label;
            button.CommandSequence.Commands.Add(command);
            pageSet.Editor.EditingContext.AddOperation(
                page.FactoryAddButtonOperation(button, new GridPosition(column, 0), GridSpan.Unit, true), page);
            return button;
        }

        private sealed class NoSecondaryDisplay : ISecondaryDisplayService
        {
            public ISnapSecondaryDisplayAsync Display => null;
            public event SecondaryDisplayAvailabilityChanged AvailabilityChanged { add { } remove { } }
        }

        private sealed class ActiveApplication : ApplicationEventServiceBase
        {
            protected override bool ApplicationActive => true;
            protected override bool ApplicationClosed => false;
        }

        private sealed class Offline : IWebConnectionStatusService
        {
            public event OnWebConnectionStatusChanged StatusChanged { add { } remove { } }
            public Task<bool> CanReachHost(string host, int timeoutMilliseconds, CancellationToken? ct = null) => Task.FromResult(false);
            public bool IsWebConnectionAvailable() => false;
            public void Dispose() { }
        }

        private sealed class NoAudioOutput : IAudioPlayerFactory, IAudioStreamerFactory, IAudioFileService
        {
            public IAudioFile CreateAudioFile(Func<Task<Stream>> getStreamProviderAsync)
                => throw new NotSupportedException("No audio output in tests.");

            public Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId)
                => throw new NotSupportedException("No audio output in tests.");

            public Task<IAudioStreamer> FactoryStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId, IAudioFormat audioFormat)
                => throw new NotSupportedException("No audio output in tests.");
        }

        private sealed class TempAppPaths : IAppPaths
        {
            public TempAppPaths(string installed, string user)
            {
                // The install folder's layout on Windows (WinUiAppPaths).
                AppRootDir = installed;
                ReadonlyAppDataDir = Path.Combine(installed, "Assets", "Data");
                TempDir = UserDataDir = user;
            }

            public string ReadonlyAppDataDir { get; }
            public string TempDir { get; }
            public string UserDataDir { get; }
            public string AppRootDir { get; }
        }

        private sealed class GenericPc : IHardwareInfoProvider, IHardwareInfo
        {
            public HardwareType HardwareType => HardwareType.Desktop; // NetHardwareInfoProvider's type
            public HardwareIdentifier HardwareIdentifier { get; } = new HardwareIdentifier(HardwareIdentifierSource.ExternalTouch, "");
            public IHardwareInfo GetHardwareInfo() => this;
        }

        private sealed class TestDevice : IDevice
        {
            public DeviceInfo GetInfo() => new DeviceInfo(Briteza.Device.OperatingSystem.Windows, "10.0", "", "", "test", "");
        }

        private sealed class TestIdentities : ISnapAppIdentitiesDelegate
        {
            public string QuadaDorAppName => "snap";
            public string ApplicationId => "snap";
            public string AppStoreAppUrl => "";
            public string AppStoreDeveloperUrl => "";
            public string SpeakingUpgradePerpetualStoreProductId => "";
            public string WelderiaPerpetualStoreProductId => "";
            public string NuancePerpetualStoreProductId => "";
            public string PODDPerpetualStoreProductId => "";
            public string GatewayPerpetualStoreProductId => "";
            public string MetacomPerpetualStoreProductId => "";
            public string WidgitPerpetualStoreProductId => "";
            public string TheVoiceKeeperPerpetualStoreProductId => "";
            public string SpeakingUpgradeSubscriptionMonthlyStoreProductId => "";
            public string PODDSubscriptionMonthlyStoreProductId => "";
            public string GatewaySubscriptionMonthlyStoreProductId => "";
            public string MetacomSubscriptionMonthlyStoreProductId => "";
        }

        private sealed class TestAppInfo : IApplicationInfo, IAppInfoProvider
        {
            public string AppId => "snap";
            public string GetLocalizedApplicationName() => "Snap";
            public string GetBundleIdentifier() => "snap";
            public Version GetVersion() => new Version(1, 0);
            public bool IsFirstRun() => false;
            public bool IsFirstRunAfterUpdate() => false;
            public Uri GetLogo() => null;
            public string GetEan() => "";
            // The account server is this machine's (SnapServer.Localhost): no test reaches the vendor's host.
            public AppBuildProperties GetAppBuildProperties() => new AppBuildProperties(nameof(SnapServer.Localhost), default, default, default);
        }

        private sealed class EnglishLocale : ILocaleProvider
        {
            public string SystemLocale => "en-US";
            public IReadOnlyList<string> AppSupportedLocales { get; } = new[] { "en-US" };
        }

        private sealed class InlineDispatcher : IMainThreadDispatcher
        {
            public Task RequestMainThreadActionAsync(Action action)
            {
                action();
                return Task.CompletedTask;
            }

            public void RequestMainThreadAction(Action action) => action();
        }

        private sealed class NoNativeAccess : INativeAccessController
        {
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public bool IsNativeAccessSupported => false;
            public bool IsNativeAccessEnabled => false;
            public Task<bool> SetNativeAccessEnabled(bool enabled, bool tryStartIfNotRunning = false) => Task.FromResult(false);
        }

        /// <summary>
        /// A store where nothing is bought: no products, no purchase goes through.
        /// </summary>
        private sealed class UnpaidStore : IAppStore
        {
            public event OnTransactionEvent TransactionCompleted { add { } remove { } }
            public event OnTransactionFailed TransactionFailed;
            public event OnTransactionEvent TransactionInProgress { add { } remove { } }
            public event OnRestoreCompleted RestoreCompleted { add { } remove { } }
            public event OnRestoreFailed RestoreFailed;
            public bool CanShowStore => false;
            public Task<bool> IsProductPurchasedAsync(string productId) => Task.FromResult(false);
            public Task<ProductRequestResult> RequestProductsAsync(IEnumerable<string> productIds) =>
                Task.FromResult(new ProductRequestResult(Array.Empty<StoreProduct>(), false, "No store"));

            public Task PurchaseProductAsync(string productId)
            {
                TransactionFailed?.Invoke(productId, false, false, "No store");
                return Task.CompletedTask;
            }

            public Task RestorePurchasesAsync()
            {
                RestoreFailed?.Invoke("No store", false);
                return Task.CompletedTask;
            }

            public Task<Version> GetOriginalApplicationVersionAsync() => Task.FromResult(new Version(1, 0));
        }

        private sealed class NoPower : IPowerService
        {
            public IPowerUiDelegate Delegate { get; set; }
            public Task RequestShutdown() => Task.CompletedTask;
            public Task RequestRestart() => Task.CompletedTask;
            public Task RequestSleep() => Task.CompletedTask;
        }

        /// <summary>
        /// 073's print service: printing is offered; a print, its system print dialog, does nothing here.
        /// </summary>
        private sealed class NoPrinter : IPagePrintingService
        {
            public uint PageCountWarningThreshold => uint.MaxValue;
            public ISnapPrintPageOwner CreateSnapPrintPageOwner(SnapPrintPageViewModel printPageViewModel) => null;
            public Task PrintPagesAsync(PagePrintingContext printingContext, Action<PrintingState> onPrintingStatechanged,
                IOperationProgressCallback progressCallback, CancellationToken cancellationToken = default) => Task.CompletedTask;
            public bool PrintingAvailable() => true;
        }

        private sealed class NoWelderiaSdk : IWelderiaSdkMethods
        {
            public string Version => "0";
            public void Initialize(uint userId, uint password, string license) { }
            public IEnumerable<string> EnumerateVoices(string directory) => Array.Empty<string>();
            public string GetVoiceLanguage(string uid) => null;
            public string GetVoiceFriendlyName(string uid) => null;
            public string GetVoiceVersion(string uid) => null;
            public string GetVoicePreviewText(string uid) => null;
            public string GetVoiceDataLocation(string uid) => null;
            public VoiceGender GetVoiceGender(string uid) => default;
            public VoiceAge GetVoiceAge(string uid) => default;
            public VoiceQuality GetVoiceQuality(string uid) => default;
            public IWelderiaSdkVoice LoadVoice(string uid) => null;
        }

        /// <summary>
        /// A voice's metadata, read from its JSON file.
        /// </summary>
        private sealed class JsonVoiceMetadata : ITheVoiceKeeperMetadataProvider, ITheVoiceKeeperMetadata
        {
            public string Name { get; set; }
            public string Age { get; set; }
            public string Locale { get; set; }
            public string Gender { get; set; }

            public ITheVoiceKeeperMetadata GetMetadata(string jsonFile) =>
                JsonSerializer.Deserialize<JsonVoiceMetadata>(File.ReadAllText(jsonFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>
        /// As 073's stand-in SDK: every model is 16-bit mono PCM at 22050 Hz, and synthesis gives no audio.
        /// </summary>
        private sealed class SilentTheVoiceKeeperSdk : ITheVoiceKeeperSdkMethods, ITheVoiceKeeperSdkModel
        {
            private readonly ConcurrentQueue<float> _speeds;

            public SilentTheVoiceKeeperSdk(ConcurrentQueue<float> speeds) => _speeds = speeds;

            public string Version => "0";
            public string ModelPath => "";
            public ITtsAudioFormat AudioFormat { get; } = new AppTtsAudioFormat { Channels = 1, SampleRate = 22050, BitsPerSample = 16, AudioEncoding = TtsAudioEncoding.Pcm };
            public void Initialize(string enginePath, string cachePath, int maxCacheSize, string licenseKey) { }
            public ITheVoiceKeeperSdkModel LoadModel(string modelPath) => this;
            public Stream Synthesize(ITheVoiceKeeperSdkModel model, string text, float speed, float pitch)
            {
                _speeds.Enqueue(speed);
                return Stream.Null;
            }
            public void StopSynthesize() { }
            public void Dispose() { }
        }

        private sealed class TestAnalyticsId : ISharedAnalyticsIdProvider
        {
            private string _id;

            public string GetOrCreate(string seedValue) =>
                _id ??= string.IsNullOrEmpty(seedValue) ? Guid.NewGuid().ToString() : seedValue;
        }

        /// <summary>
        /// No audio devices: every device reads full volume, unmuted, and nothing changes.
        /// </summary>
        private sealed class NoVolume : IVolumeService
        {
            public void RegisterForVolumeChangeNotifications(string deviceId, IVolumeChangedHandler volumeChangedHandler) { }
            public void UnregisterForVolumeChangeNotifications(string deviceId, IVolumeChangedHandler volumeChangedHandler) { }
            public bool GetDeviceMute(string deviceId) => false;
            public void SetDeviceMute(string deviceId, bool mute) { }
            public float GetDeviceVolume(string deviceId) => 1;
            public void SetDeviceVolume(string deviceId, float volume) { }
        }

        /// <summary>
        /// No fonts bundled with the app: a family is used by its name, and every culture's text by
        /// the default one.
        /// </summary>
        private sealed class SystemFontsOnly : IFontService, ICultureFontProvider
        {
            public IEnumerable<string> AppFontFamilies => Array.Empty<string>();
            public IEnumerable<string> SystemFontFamilies => Array.Empty<string>();
            public IEnumerable<string> DistinctSystemFontFamilies => Array.Empty<string>();
            public string GetBestMatchingFontId(string familyName, bool bold) => string.IsNullOrEmpty(familyName) ? "Segoe" : familyName;
            public string GetAppFamilyFontPath(string familyName) => null;
            public string GetDefaultFontFamilyForCulture(CultureInfo culture) => "Segoe";
        }

        /// <summary>
        /// No AccessIt switch interface is attached.
        /// </summary>
        private sealed class NoAccessItDevices : IAccessItDeviceFactory
        {
            public Task<IAccessItDevice> FactoryDeviceFromIdAsync(string id) => Task.FromResult<IAccessItDevice>(null);
            public Task<IAccessItDeviceScanner> FactoryDeviceScannerAsync() => Task.FromResult<IAccessItDeviceScanner>(null);
        }

        private sealed class NoEyeTracker : IEyeTrackingProvider
        {
            public IEyeControlWrapper GetOrCreateEyeTracker() => new EmptyEyeTrackingWrapper();
        }

        /// <summary>
        /// The SQLite platform, less the restart SnapModel makes at start (shutdown, serialized
        /// mode, initialize): other test collections hold connections open in this process, and
        /// the bundled library is built serialized already.
        /// </summary>
        private sealed class TestSqlitePlatform : ISQLitePlatform
        {
            private readonly SQLitePlatformWin32 _platform = new SQLitePlatformWin32();

            public TestSqlitePlatform() => SQLiteApi = NoRestartApi.Wrap(_platform.SQLiteApi);

            public ISQLiteApi SQLiteApi { get; }
            public IStopwatchFactory StopwatchFactory => _platform.StopwatchFactory;
            public IReflectionService ReflectionService => _platform.ReflectionService;
            public IVolatileService VolatileService => _platform.VolatileService;
        }

        private class NoRestartApi : DispatchProxy
        {
            private ISQLiteApi _api;

            public static ISQLiteApi Wrap(ISQLiteApi api)
            {
                var proxy = Create<ISQLiteApi, NoRestartApi>();
                ((NoRestartApi)(object)proxy)._api = api;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name is nameof(ISQLiteApi.Shutdown) or nameof(ISQLiteApi.Config) or nameof(ISQLiteApi.Initialize)
                    ? Result.OK
                    : method.Invoke(_api, args);
        }
    }

    /// <summary>
    /// Runs alone: the Atlas player's tests in it register the engine's factories and settings for
    /// the whole process.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class SnapCoreCollection : ICollectionFixture<SnapCoreFixture>
    {
        public const string Name = "SnapCore";
    }
}
