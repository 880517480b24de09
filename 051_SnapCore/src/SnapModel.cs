/*
 * Acts as the application's core model. Initialize fills the CoreIoc container with the app's
 * services, and when the container reports that type registration is complete, a one-time handler
 * configures SQLite, applies the editor locale, subscribes to user changes and picks the starting
 * user. The User property mirrors the user service's current user and hands each new user to the
 * settings, Sas, secondary display and offscreen button services. Application URIs are fetched
 * from the QuadaDorApi and cached in two sets, and callers that arrive during a fetch share it.
 * Suspending an access method records its prior state per type so that resuming can restore it,
 * and purchase sync merges store, locale and device products before uploading them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SQLite.Net.Interop;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.IrAbstractionComponent.SignalLookup;
using Briteza.Prediction.SwiftKey;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Services;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.GoogleAssistant;
using Snap.Core.Http;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Logging;
using Snap.Core.MixPanel;
using Snap.Core.ProductManagement;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Services.RoyaltyRegistry;
using Snap.Core.Sqlite;
using Snap.Core.Sync;
using Snap.Core.Sync.Impl;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;
using Briteza.AccessIt;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.SenseModel;
using SnapQuadaDor = Snap.Core.ProductManagement.Snap.SnapProductManager;
using Briteza.Tts;
using Briteza.Tts.Welderia;
using Briteza.Tts.ElevenLabs;
using Briteza.Tts.Manifest;

namespace Snap.Core
{
    public abstract class SnapModel : IDisposable, ISnapAccessDelegate, IStaticUriHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// Parameterless handler type for AppClosing. OnAppClosing raises that event.
        /// </summary>
        public delegate void OnAppClosingEvent();
        public static readonly string FastSpringStoreRedirectUri = "com.zalreria.snap:/qlm";

        /// <summary>
        /// Helpvideo items by deduplicated url
        /// </summary>
        private readonly HashSet<ApplicationUri> _helpVideoUris = new HashSet<ApplicationUri>();

        /// <summary>
        /// Just static uris for now
        /// </summary>
        private readonly HashSet<ApplicationUri> _staticUris = new HashSet<ApplicationUri>();

        /// <summary>
        /// Supplies every store product id that GetSnapAppStoreProductId returns, and Initialize
        /// registers it as a singleton.
        /// </summary>
        private readonly ISnapAppIdentitiesDelegate _appIdentitiesDelegate;
        /// <summary>
        /// True while SuspendAccessMethod(true) is in effect, or after
        /// RegisterAccessMethodStartWhileDeactivated. SuspendAccessMethod compares against it so
        /// that a repeated request with the same flag does nothing.
        /// </summary>
        private bool _accessMethodSuspended;

        /// <summary>
        /// Weak subscription to IUserService.CurrentUser, created when registration completes.
        /// Dispose releases it first, so user changes no longer reach the User setter during
        /// teardown.
        /// </summary>
        private IDisposable _currentUserSubscription;

        /// <summary>
        /// Stays null until OnTypeRegistrationCompleted resolves it. Members that log without a
        /// null check depend on that event having fired.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Lazy so that settings are built only when first needed. Dispose disposes the value only
        /// if it was ever created.
        /// </summary>
        private Lazy<IGlobalSettings> _globalSettings;
        private IMessageWindowClipboardHandler _mwClipboardHandler;
        private QuadaDorApi _quadaDorApi;

        /// <summary>
        /// Holds one entry per AccessMethodType value, filled with Unknown by
        /// InitializePrevAccessMethodStates. Because every key exists, the indexer reads in
        /// SuspendAccessMethod never miss. The dictionary is null until Initialize runs.
        /// </summary>
        private Dictionary<AccessMethodType, AccessMethodState> _prevAccessMethodState;

        /// <summary>
        /// Set only when an IReviewPromptService is registered. Otherwise it stays null, and
        /// Dispose skips it.
        /// </summary>
        private ReviewPromptServiceWrapper _reviewPromptService;

        /// <summary>
        /// Non-null only while a URI fetch is running. Later callers await its task instead of
        /// starting a second fetch.
        /// </summary>
        private TaskCompletionSource<bool> _uriCacheTcs;
        private IUser _user;

        /// <summary>
        /// Stores the dependencies only. Real setup happens in Initialize and then in
        /// OnTypeRegistrationCompleted, which this subscription fires once the container has its
        /// types.
        /// </summary>
        protected SnapModel(ISnapAppIdentitiesDelegate appIdentitiesDelegate, Lazy<IGlobalSettings> globalSettings)
        {
            _appIdentitiesDelegate = appIdentitiesDelegate;
            _globalSettings = globalSettings;

            CoreIoc.TypeRegistrationCompleted += OnTypeRegistrationCompleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-evaluated on every read. When it is true, OnTypeRegistrationCompleted selects no
        /// starting user.
        /// </summary>
        public bool IsPlatformDeprecated => BritezaDeviceHelper.IsDeprecatedDevice();

        public IUser User
        {
            get => _user;

            private set
            {
                // Equals skips work when the new user equals the current one. The ReferenceEquals
                // test below also covers a user that is the same instance.
                if (Equals(_user, value))
                {
                    return;
                }

                var old = _user;
                var newUser = value;

                // Don't allow nulling out the user, because views and view models can't handle it
                if (newUser == null || ReferenceEquals(newUser, old))
                {
                    return;
                }

                // The new user is persisted and pushed to the other services before _user changes
                // and PropertyChanged fires. Listeners therefore see those services already
                // switched.
                CoreIoc.Provider.Resolve<IGlobalSettings>().PersistCurrentUser(newUser);

                CoreIoc.Provider.Resolve<ISnapSas>().OnUserChanged(newUser);
                CoreIoc.Provider.Resolve<ISecondaryDisplayController>().User = newUser;
                CoreIoc.Provider.Resolve<IOffscreenButtonHandler>().User = newUser;


                _user = newUser;

                OnPropertyChanged(new PropertyChangedEventArgs(nameof(User)));
            }
        }

        /// <summary>
        /// Resolved on first use and then cached. GetStaticUri relies on it for its fallback base
        /// address.
        /// </summary>
        private QuadaDorApi QuadaDorApi => _quadaDorApi ?? (_quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>());

        /// <summary>
        /// Standard dispose pattern. The finalizer is suppressed because Dispose(true) has already
        /// released everything.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks the method as if it had been started while the app was suspended. A later
        /// SuspendAccessMethod(false) then passes its "already in this state" check and starts the
        /// method, because the stored prior state is Started. This needs Initialize to have created
        /// the dictionary.
        /// </summary>
        public void RegisterAccessMethodStartWhileDeactivated(AccessMethodType accessMethodType)
        {
            _logger.LogTrace(
                $"SnapViewModel.RegisterAccessMethodStartWhileDeactivated: Setting _accessMethodSuspended to true and _prevAccessMethodState for {accessMethodType} to Started.");
            _accessMethodSuspended = true;
            _prevAccessMethodState[accessMethodType] = AccessMethodState.Started;
        }


        /// <summary>
        /// Resolves the enum to a URI and launches it. If caching failed, the launch targets the
        /// fallback base-address URI. If no title matches, the URI is null and the result is false.
        /// </summary>
        public async Task<bool> LaunchStaticUri(SnapStaticUri type, CancellationToken token = default(CancellationToken))
        {
            var uri = await GetStaticUri(type, token);

            return await LaunchStaticUri(uri);
        }

        /// <summary>
        /// A null URI yields false without touching the launcher. Otherwise AppLauncherService
        /// decides the result.
        /// </summary>
        public Task<bool> LaunchStaticUri(ApplicationUri appUri, CancellationToken token = default(CancellationToken))
        {
            if (appUri == null)
            {
                return Task.FromResult(false);
            }

            return CoreIoc.Provider.Resolve<AppLauncherService>().LaunchApp(appUri.Uri);
        }

        /// <summary>
        /// Ensures the cache is loaded, then looks the entry up by title. For example, for
        /// TdAppInstaller against server New_Staging, the lookup string is
        /// "TdAppInstaller_Staging". Titles "tdappinstaller_staging" and "TdAppInstaller_Staging"
        /// both qualify as candidates, but the exact-case one wins. If only the lower-case one
        /// exists, it is returned. If none exists, the result is null.
        /// </summary>
        public async Task<ApplicationUri> GetStaticUri(SnapStaticUri type, CancellationToken token = default(CancellationToken))
        {
            // Always fall back to the hardcoded uris if something goes wrong with the static uri load
            if (!await InternalMaybeCacheUris(token))
            {
                return new ApplicationUri(null, QuadaDorApi.BaseAddress.AbsoluteUri, null, null, null, null);
            }

            var staticUriString = StaticUriToString(type);

            // We have to iterate over _staticUris, since we can't declare a custom comparer for fields
            // See https://docs.microsoft.com/en-us/dotnet/standard/collections/when-to-use-dictionary-oftkey-tvalue-versus-hashset-oft
            // Case insensitive check with potential matches
            var candidates = _staticUris.Where(appUri => staticUriString.Equals(appUri.Title, StringComparison.OrdinalIgnoreCase));
            // Prefer Case sensitive if there are matches
            var matchingAppUri = candidates.FirstOrDefault(appUri => staticUriString.Equals(appUri.Title, StringComparison.Ordinal));

            // Both FirstOrDefault calls enumerate the deferred Where query over the set. An exact
            // match is preferred, then any case-insensitive one.
            return matchingAppUri ?? candidates.FirstOrDefault();
        }

        /// <summary>
        /// Raised by OnAppClosing for subscribers that need to react before shutdown.
        /// </summary>
        public event OnAppClosingEvent AppClosing;

        /// <summary>
        /// Only records registrations. Singletons given as factories are built on first resolve, so
        /// the order here matters only where a registration is made directly with an instance.
        /// </summary>
        public virtual void Initialize()
        {
            // The identities delegate given to the constructor becomes available to any service
            // that resolves it.
            CoreIoc.Provider.RegisterSingleton(_appIdentitiesDelegate);

            CoreIoc.Provider.RegisterSingleton<IFileStore, FileStore>();

            // Must run before any access-method suspension call, which indexes the dictionary it
            // creates.
            InitializePrevAccessMethodStates();

            // The eye tracker is obtained from whichever IEyeTrackingProvider the platform
            // registered, the first time it is resolved.
            CoreIoc.Provider.RegisterSingleton<IEyeControlWrapper>(p => p.GetService<IEyeTrackingProvider>().GetOrCreateEyeTracker());

            // Init sqlite for the current platform
            SetupSqliteForCurrentPlatform();

            // Reading _globalSettings.Value here happens only at first resolve, so the lazy
            // settings are not forced during registration.
            CoreIoc.Provider.RegisterSingleton(p => _globalSettings.Value);
            // The token callback is bound to this model. Each request can then ask for the token
            // of the user who is current at that moment.
            CoreIoc.Provider.RegisterSingleton(p => FactoryHttpClientProvider(GetCurrentUserTokenAsync));

            CoreIoc.Provider.RegisterSingleton<IAccessMethodTypeService, AccessMethodTypeService>();
            // The SnapGazeSelectionEyeTrackerService is used by the gaze selection access method to access shared functionality.
            CoreIoc.Provider.RegisterSingleton<IGazeSelectionEyeTrackerService, SnapGazeSelectionEyeTrackerService>();
            CoreIoc.Provider.RegisterSingleton<IBritezaAccessUpdateService, SnapAccessUpdateService>();
            CoreIoc.Provider.RegisterSingleton<SnapAccessibilityCueService>();
            // Both cue interfaces forward to the one concrete singleton registered just above, so
            // they share its instance.
            CoreIoc.Provider.RegisterSingleton<IBritezaAccessibilityCueService>(p => p.GetRequiredService<SnapAccessibilityCueService>());
            CoreIoc.Provider.RegisterSingleton<IAccessibilityCueService>(p => p.GetRequiredService<SnapAccessibilityCueService>());
            CoreIoc.Provider.RegisterSingleton<IBritezaAccessUpdateService, SnapAccessUpdateService>();

            CoreIoc.Provider.RegisterSingleton<SyncEngineService>();
            // Sync engine and sync notifications are the same SyncEngineService instance.
            CoreIoc.Provider.RegisterSingleton<ISyncEngineService>(p => p.GetRequiredService<SyncEngineService>());
            CoreIoc.Provider.RegisterSingleton<ISyncNotificationService>(p => p.GetRequiredService<SyncEngineService>());
            CoreIoc.Provider.RegisterSingleton<IDownloaderFactoryService, DownloaderFactoryService>();
            CoreIoc.Provider.RegisterSingleton<IVoiceInstallationRequirements, VoiceInstallationRequirements>();

            CoreIoc.Provider.RegisterSingleton<IEditingContextService, EditingContextService>();
            CoreIoc.Provider.RegisterSingleton<IKeyboardService, KeyboardService>();
            CoreIoc.Provider.RegisterSingleton<IKeyInterceptService, KeyInterceptService>();
            CoreIoc.Provider.RegisterSingleton<IHotKeyService, HotKeyService>();
            CoreIoc.Provider.RegisterSingleton<ILanguageService, LanguageService>();
            CoreIoc.Provider.RegisterSingleton<IUserService, LocalUserService>();
            // Page sets opened without a user take the current user's language models.
            CoreIoc.Provider.RegisterSingleton<ILanguageModelProvider, CurrentUserLanguageModelProvider>();
            CoreIoc.Provider.RegisterSingleton<IPackageImportExportService, PackageImportExportService>();
            CoreIoc.Provider.RegisterSingleton<IResourceService, ResourceService>();
            CoreIoc.Provider.RegisterSingleton<ITitleCaseProvider, SnapTitleCaseProvider>();
            CoreIoc.Provider.RegisterSingleton<IColorizedImageFactory, ColorizedImageFactory>();
            CoreIoc.Provider.RegisterSingleton<NativeAccessService>();
            // NativeAccessService also runs as an async startup action, and it is the same
            // instance as the concrete registration.
            CoreIoc.Provider.RegisterSingleton<IAsyncStartupAction>(p => p.GetRequiredService<NativeAccessService>());
            CoreIoc.Provider.TryRegisterSingleton<ILanguageDisplayNameProvider, LanguageDisplayNameProvider>();
            CoreIoc.Provider.RegisterSingleton<SwitchService>();
            // Switch handling and switch service forward to one shared SwitchService instance.
            CoreIoc.Provider.RegisterSingleton<ISwitchHandler>(p => p.GetRequiredService<SwitchService>());
            CoreIoc.Provider.RegisterSingleton<ISwitchService>(p => p.GetRequiredService<SwitchService>());
            CoreIoc.Provider.RegisterSingleton<IBundledPageSetService, BundledPageSetService>();
            CoreIoc.Provider.RegisterSingleton<ISymbolService, SymbolService>();
            CoreIoc.Provider.RegisterSingleton<IVoicePreviewService, VoicePreviewService>();
            CoreIoc.Provider.RegisterSingleton<INetworkIconService, NetworkIconService>();
            CoreIoc.Provider.RegisterSingleton<IWebFileDownloadService, WebFileDownloadService>();
            CoreIoc.Provider.TryRegisterSingleton<IZipFileService, ZipFileService>();
            CoreIoc.Provider.RegisterSingleton<IUserBackupRestoreService, UserBackupRestoreService>();

            CoreIoc.Provider.RegisterSingleton<IUINotificationPublishingService, UINotificationPublishingService>();

            CoreIoc.Provider.RegisterSingleton<SnapCoreFirstSymbolSetUpdater>();
            // The symbol set updater joins the startup actions, which are registered under the
            // same interface as NativeAccessService.
            CoreIoc.Provider.RegisterSingleton<IAsyncStartupAction>(p => p.GetRequiredService<SnapCoreFirstSymbolSetUpdater>());

            CoreIoc.Provider.RegisterSingleton<QuadaDorApi>();
            CoreIoc.Provider.RegisterSingleton<QuadaDorLoginHelper>();
            CoreIoc.Provider.RegisterSingleton(_ => new OpenUriHandler());
            // The sync server gets the IHttpClientProvider registered above, so its calls carry
            // the current user's token.
            CoreIoc.Provider.RegisterSingleton<ISyncServer>(p => new QuadaDorSyncServer(p.GetRequiredService<IHttpClientProvider>()));
            CoreIoc.Provider.RegisterSingleton<Snap.Core.ProductManagement.Snap.SnapProductHelper>();
            CoreIoc.Provider.RegisterSingleton<AppLauncherService>();

            // The model itself serves static URI lookups, and it serves as the access delegate a
            // few registrations below.
            CoreIoc.Provider.RegisterSingleton<IStaticUriHandler>(this as IStaticUriHandler);

            CoreIoc.Provider.RegisterSingleton<ISnapSas, SnapSas>();
            CoreIoc.Provider.RegisterSingleton<ISnapAccessDelegate>(this);

            // TTS
            CoreIoc.Provider.RegisterSingleton<ITtsMngr, TtsMngr>();
            CoreIoc.Provider.RegisterSingleton<ITtsLogger, SnapTtsLogger>();
            CoreIoc.Provider.RegisterSingleton<ITtsAudioStreamerFactory, SnapTtsAudioStreamerFactory>();

            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistry, TtsEngineRegistry>();
            CoreIoc.Provider.RegisterSingleton<ITtsZipFileService, SnapTtsZipFileServiceWrapper>();
            CoreIoc.Provider.RegisterSingleton<IVoicePackageManifestReader, VoicePackageManifestReader>();

            // Several engine registrars are registered under one interface, one for each engine
            // kind.
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, NativeEngineRegistrar>();
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, NuanceEngineRegistrar>();
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, WelderiaEngineRegistrar>();
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, WelderiaMovEngineRegistrar>();
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, TheVoiceKeeperEngineRegistrar>();
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, MicrosoftNeuralEngineRegistrar>();
            CoreIoc.Provider.RegisterSingleton<ITtsEngineRegistrar, ElevenLabsEngineRegistrar>();

            CoreIoc.Provider.RegisterSingleton<IWelderiaMovClient, WelderiaMovClient>();
            CoreIoc.Provider.RegisterSingleton<QuadaDorVoiceAccountClient>();

            CoreIoc.Provider.RegisterSingleton<Briteza.Tts.MicrosoftNeural.IMicrosoftNeuralEngine, MicrosoftNeuralEngineWrapper>();
            CoreIoc.Provider.RegisterSingleton<IElevenLabsEngine, ElevenLabsEngineWrapper>();

            // One factory holds the license, voice path providers and SDK dependencies for both
            // engine variants.
            CoreIoc.Provider.RegisterSingleton(p => new WelderiaEngineFactory(SnapWelderiaLicense.Instance,
                new SnapTtsWelderiaVoicePathProvider(), new SnapTtsWelderiaMovVoicePathProvider(),
                p.GetRequiredService<ITtsAudioStreamerFactory>(), p.GetRequiredService<IWelderiaSdkMethods>(),
                p.GetRequiredService<IVoicePackageManifestReader>(), p.GetRequiredService<ILogger<WelderiaEngine>>()));
            // Each resolve produces a new engine from the one shared WelderiaEngineFactory.
            CoreIoc.Provider.RegisterTransient<IWelderiaEngine>(p => p.GetRequiredService<WelderiaEngineFactory>().FactoryWelderiaEngine());
            // Also transient, so every resolve gets a fresh engine from the shared factory.
            CoreIoc.Provider.RegisterTransient<IWelderiaMovEngine>(p => p.GetRequiredService<WelderiaEngineFactory>().FactoryWelderiaMovEngine());

            CoreIoc.Provider.RegisterSingleton<IElevenLabsCredentialsStore, ElevenLabsCredentialsStore>();
            CoreIoc.Provider.RegisterSingleton<IElevenLabsOptionsProvider, ElevenLabsOptionsProvider>();
            CoreIoc.Provider.RegisterSingleton<IElevenLabsVoiceUsagePolicy, ElevenLabsVoiceUsagePolicy>();
            CoreIoc.Provider.RegisterSingleton<IVoiceUsageChecker, VoiceUsageChecker>();

            // Access
            CoreIoc.Provider.RegisterSingleton<Briteza.Access.ILog, BritezaAccessLog>();
            // Each access method is its own singleton, so every resolve of one type returns the
            // same instance.
            CoreIoc.Provider.RegisterSingleton<ScanningAccessMethod>();
            CoreIoc.Provider.RegisterSingleton<TouchEnterAccessMethod>();
            CoreIoc.Provider.RegisterSingleton<TouchExitAccessMethod>();
            CoreIoc.Provider.RegisterSingleton<AuditoryTouchAccessMethod>();
            CoreIoc.Provider.RegisterSingleton<GazeSelectionAccessMethod>();
            CoreIoc.Provider.RegisterSingleton<MouseDwellAccessMethod>();

            // Ir
            CoreIoc.Provider.RegisterSingleton<Briteza.IrAbstractionComponent.Logging.ILogger, BritezaIrLogger>();
            CoreIoc.Provider.RegisterSingleton<IIrSqliteNetConnection, SnapIrSqliteNetConnection>();
            CoreIoc.Provider.RegisterSingleton<Briteza.IrAbstractionComponent.IrHandler.IIrHandler, Briteza.IrAbstractionComponent.IrHandler.IrHandler>();
            // The IR handler is also the signal library, so both share its one instance.
            CoreIoc.Provider.RegisterSingleton<ISignalLibrary>(p => p.GetRequiredService<Briteza.IrAbstractionComponent.IrHandler.IIrHandler>());

            // CountryInfoProvider
            CoreIoc.Provider.RegisterSingleton<ICountryInfoProvider, BritezaCountryInfoProvider>();
            CoreIoc.Provider.RegisterSingleton<Snap.Core.GoogleAssistant.IGoogleAssistant, Snap.Core.GoogleAssistant.GoogleAssistant>();

            // The sense model opens its database read-only from the app root directory. It
            // therefore depends on the ISQLitePlatform registered by
            // SetupSqliteForCurrentPlatform.
            CoreIoc.Provider.RegisterSingleton(p =>
                new Briteza.SenseModel.SenseModel(p.GetRequiredService<ISQLitePlatform>(),
                    p.GetRequiredService<IAppPaths>().AppRootDir, SQLiteOpenFlags.ReadOnly));

            // Snap Product Manager
            CoreIoc.Provider.RegisterSingleton(_ => new SnapAppStore(GetSnapAppStoreProductId));
            CoreIoc.Provider.RegisterSingleton<SnapAppStoreProductSource>();
            CoreIoc.Provider.RegisterSingleton<SnapLocaleProductSource>();
            CoreIoc.Provider.RegisterSingleton<SnapSideloadMigrationProductSource>();
            CoreIoc.Provider.RegisterSingleton<SnapBritezaDeviceProductSource>();
            // The four product sources are exposed under IProductSource, each forwarding to its
            // concrete singleton. UpdateQuadaDorPurchases resolves two of them directly by
            // concrete type.
            CoreIoc.Provider.RegisterSingleton<IProductSource>(p => p.GetRequiredService<SnapAppStoreProductSource>());
            CoreIoc.Provider.RegisterSingleton<IProductSource>(p => p.GetRequiredService<SnapLocaleProductSource>());
            CoreIoc.Provider.RegisterSingleton<IProductSource>(p => p.GetRequiredService<SnapBritezaDeviceProductSource>());
            CoreIoc.Provider.RegisterSingleton<IProductSource>(p => p.GetRequiredService<SnapSideloadMigrationProductSource>());
            CoreIoc.Provider.RegisterSingleton<ISnapProductManager, SnapQuadaDor>();

            // SymbolService
            CoreIoc.Provider.RegisterSingleton<SnapSymbolServiceExtensions>();
            // The symbol extensions and the symbol rights interface forward to one shared
            // instance.
            CoreIoc.Provider.RegisterSingleton<ISymbolServiceExtensions>(p => p.GetRequiredService<SnapSymbolServiceExtensions>());
            CoreIoc.Provider.RegisterSingleton<ISnapSymbolDrm>(p => p.GetRequiredService<SnapSymbolServiceExtensions>());

            CoreIoc.Provider.RegisterSingleton<ISecondaryDisplayRenderer, SecondaryDisplayRenderer>();
            CoreIoc.Provider.RegisterSingleton<ISecondaryDisplayController, SecondaryDisplayController>();

            CoreIoc.Provider.RegisterSingleton<IAccessItLogger, SnapAccessItLogger>();
            CoreIoc.Provider.RegisterSingleton<IAccessItPropertyStore, AccessItUserService>();
            CoreIoc.Provider.RegisterSingleton<AccessItService>();

            CoreIoc.Provider.RegisterSingleton<ISnapSymbolPeopleColorInfoProvider>(
                _ => new SnapSymbolPeopleColorInfoProvider(new SnapSymbolColorRepositoryProvider()));

            CoreIoc.Provider.RegisterSingleton<ICredentialsStore, SnapCredentialsStore>();
            CoreIoc.Provider.RegisterSingleton<IOffscreenButtonHandler, SnapOffscreenButtonHandler>();
            CoreIoc.Provider.RegisterSingleton<AtlasLibrary>();
            CoreIoc.Provider.RegisterSingleton<IBritezaAtlasPlayerFactory, BritezaAtlasPlayerFactory>();
            CoreIoc.Provider.RegisterSingleton<IAtlasServicesHttpClientProviderFactory, AtlasServicesHttpClientProviderFactory>();
            CoreIoc.Provider.RegisterSingleton<IMixPanelPlatformInfoProvider, MixPanelPlatformInfoProvider>();
            CoreIoc.Provider.RegisterSingleton<IMixPanelHttpClientFactory, MixPanelHttpClientFactory>();
            CoreIoc.Provider.RegisterSingleton<IMixPanelService, MixPanelService>();
            CoreIoc.Provider.RegisterSingleton<IHardwareAccessoryAnalyticsService, HardwareAccessoryAnalyticsService>();
            CoreIoc.Provider.RegisterSingleton<IRoyaltyRegistryService, RoyaltyRegistryService>();

            CoreIoc.Provider.RegisterSingleton<ButtonClipboard>();
            CoreIoc.Provider.RegisterSingleton<IMessageWindowClipboardHandler, MessageWindowClipboardHandler>();
        }

        /// <summary>
        /// Runs once: it unsubscribes on entry, so a second completion event does nothing. The work
        /// that needs resolved services lives here, not in Initialize, because it can only run
        /// after registration is complete.
        /// </summary>
        private void OnTypeRegistrationCompleted(object sender, EventArgs e)
        {
            CoreIoc.TypeRegistrationCompleted -= OnTypeRegistrationCompleted;

            _logger = CoreIoc.Provider.Resolve<ILogger<SnapModel>>();

            var platform = CoreIoc.Provider.Resolve<ISQLitePlatform>();
            try
            {
                // Shutdown first, so that the threading mode can be changed. SQLite accepts the
                // configuration call only while the library is not initialized.
                platform.SQLiteApi.Shutdown();
                // Configure SQLites threading mode, since we dont lock for it.
                //  HAS to be done right when app starts, because we want to do it BEFORE sqlite is used for the first time.
                //  though it hasnt technically been in use yet, since we didnt access it in due order, but instead in autofac container builder
                //  see http://system.data.sqlite.org/index.html/info/4c55b97b05
                //  and https://github.com/praeclarum/sqlite-net/blob/master/src/Interop/BuildBundleSqlite3/sqlite3.c#L100619
                platform.SQLiteApi.Config(ConfigOption.Serialized);
                platform.SQLiteApi.Initialize();
            }
            catch(Exception ex)
            {
                // On failure the warning is logged, and the serialized mode is requested again
                // without a re-initialize.
                _logger.LogWarning(ex, ex.Message);
                platform.SQLiteApi.Config(ConfigOption.Serialized);
            }

            // A null editor language leaves the localizer's current locale as it was.
            if (_globalSettings.Value.EditorLanguage != null)
            {
                Localizer.Instance.CurrentLocale = new System.Globalization.CultureInfo(_globalSettings.Value.EditorLanguage);
            }

            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            // The user data folder is created before any user is loaded, since user data lives
            // there.
            CoreIoc.Provider.Resolve<IFileStore>().EnsureFolderExists(appPaths.UserDataDir);

            if(CoreIoc.Provider.TryResolve<IReviewPromptService>(out var reviewPromptService))
            {
                _reviewPromptService = new ReviewPromptServiceWrapper(reviewPromptService);
            }

            _mwClipboardHandler = CoreIoc.Provider.Resolve<IMessageWindowClipboardHandler>();

            var userService = CoreIoc.Provider.Resolve<IUserService>();
            // The subscription is made before SetCurrentUser below. That way the initial selection
            // also flows through OnCurrentUserChanged into User.
            _currentUserSubscription = userService.SafeWeakSubscribe<IUser>(nameof(IUserService.CurrentUser), OnCurrentUserChanged);

            if (!IsPlatformDeprecated)
            {
                // The persisted user id is preferred. If no user matches it, the first user is
                // used. With no users at all, nothing is selected and User stays null.
                var newUser = userService.Users.FirstOrDefault(descriptor => descriptor.UniqueId == _globalSettings.Value.CurrentUserId)
                              ?? userService.Users.FirstOrDefault();

                if (newUser != null)
                {
                    userService.SetCurrentUser(newUser, PageSetMode.Use, false);
                }
            }
        }

        /// <summary>
        /// A platform-registered IHttpClientProviderService takes precedence. Only without one does
        /// the default provider get built from the logger, the settings and the token callback.
        /// </summary>
        public static IHttpClientProvider FactoryHttpClientProvider(
            Func<CancellationToken, Task<string>> getTokenAsync)
        {
            if (CoreIoc.Provider.TryResolve<IHttpClientProviderService>(out var httpClientProviderService))
            {
                return httpClientProviderService.FactoryHttpClientProvider(getTokenAsync);
            }

            var logger = CoreIoc.Provider.Resolve<ILogger<SnapHttpClientProvider>>();
            var globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            return new SnapHttpClientProvider(logger, globalSettings, getTokenAsync);
        }

        /// <summary>
        /// Public form of the cache load. The success flag is dropped, so callers that need it use
        /// GetStaticUri or GetHelpVideoUris instead.
        /// </summary>
        public Task MaybeCacheUris(CancellationToken token)
        {
            return InternalMaybeCacheUris(token);
        }

        /// <summary>
        /// After clearing, the next cache load fetches again, because InternalCacheUris only
        /// short-circuits when _staticUris is non-empty.
        /// </summary>
        public void ClearCachedUris()
        {
            _staticUris.Clear();
            _helpVideoUris.Clear();
        }

        /// <summary>
        /// Cancellation is checked only on entry. After that, the token reaches only the upload.
        /// </summary>
        public async Task UpdateQuadaDorPurchases(CancellationToken token = default(CancellationToken))
        {
            if (token.IsCancellationRequested)
            {
                return;
            }

            var storeProducts = await GetLegacyStorePurchasesForQuadaDor();
            var localeProducts = await CoreIoc.Provider.Resolve<SnapLocaleProductSource>().GetLocaleIncludedProductsAsync();
            var britezaDeviceProducts = await CoreIoc.Provider.Resolve<SnapBritezaDeviceProductSource>().GetIncludedPageSets();
            // Union removes duplicates. For example, store ["a","b"], locale ["b","c"] and device
            // ["c"] upload as a, b, c.
            var products = new List<string>(storeProducts.Union(localeProducts).Union(britezaDeviceProducts));
            await QuadaDorApi.UpdatePurchasesAsync(products, token);
        }

        /// <summary>
        /// Get a hash set of the help videos available in QuadaDor.
        /// </summary>
        /// <param name="token">An operation token</param>
        /// <returns>A hash set of the help videos, or <c>null</c> if something went wrong</returns>
        public async Task<HashSet<ApplicationUri>> GetHelpVideoUris(CancellationToken token = default(CancellationToken))
        {
            // On success this returns the cached set itself, not a copy. ClearCachedUris and later
            // fetches change what callers hold.
            return !await InternalMaybeCacheUris(token) ? null : _helpVideoUris;
        }

        /// <summary>
        /// Suspending records the current state and stops the method. Resuming restores that state
        /// and then resets the record to Unknown. For example, suspending a Paused method stores
        /// Paused and calls Stop. Resuming while Stopped then calls Pause.
        /// </summary>
        public Task SuspendAccessMethod(bool suspend)
        {
            // With no user there is no access method to change, and the suspended flag is left as
            // it was.
            if (User == null)
            {
                _logger.LogTrace("_accessMethodSuspended: No user (no need to touch the access method)");
                return Task.CompletedTask;
            }
            // A repeated request with the same flag returns here, so a second suspend cannot
            // overwrite the stored state with Stopped.
            if (_accessMethodSuspended == suspend)
            {
                _logger.LogTrace($"{nameof(_accessMethodSuspended)}: Already {suspend}");
                return Task.CompletedTask;
            }

            var accessMethodType = User?.AccessMethodType;
            if (accessMethodType == null)
            {
                return Task.CompletedTask;
            }
            
            if (suspend)
            {
                // Captured before Stop, because Stop changes AccessMethodState.
                _prevAccessMethodState[(AccessMethodType)accessMethodType] = User.AccessMethodState;
                _logger.LogTrace($"Previous State for {accessMethodType}: {_prevAccessMethodState[(AccessMethodType)accessMethodType]}");
                if (User.AccessMethodState != AccessMethodState.Stopped)
                {
                    User.AccessMethod?.Stop();
                }
            }
            else
            {
                if (_prevAccessMethodState[(AccessMethodType)accessMethodType] == AccessMethodState.Paused && User.AccessMethodState != AccessMethodState.Paused)
                {
                    _logger.LogTrace($"Pausing access method {accessMethodType}");
                    User.AccessMethod?.Pause();
                }
                else if (_prevAccessMethodState[(AccessMethodType)accessMethodType] == AccessMethodState.Started && User.AccessMethodState != AccessMethodState.Started)
                {
                    _logger.LogTrace($"Starting access method {accessMethodType}");
                    User.AccessMethod?.Start();
                }
                else if (_prevAccessMethodState[(AccessMethodType)accessMethodType] == AccessMethodState.Stopped && User.AccessMethodState != AccessMethodState.Started)
                {
                    _logger.LogTrace($"Starting access method {accessMethodType}");
                    User.AccessMethod?.Start();
                }

                // Reset so that a stale state cannot be restored by a later resume.
                _prevAccessMethodState[(AccessMethodType)accessMethodType] = AccessMethodState.Unknown;
            }

            _accessMethodSuspended = suspend;
            return Task.CompletedTask;
        }

        public void OnAppClosing()
        {
            AppClosing?.Invoke();
        }

        /// <summary>
        /// Releases the user subscription before the user, so that no change arrives mid-teardown.
        /// The container is disposed last, after the objects that came from it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _currentUserSubscription?.Dispose();
                _currentUserSubscription = null;
                _user?.DisposeIfDisposable();
                _user = null;

                _reviewPromptService?.Dispose();
                _reviewPromptService = null;

                // Checking IsValueCreated avoids building the settings just to dispose them.
                if (_globalSettings.IsValueCreated)
                {
                    _globalSettings.Value.Dispose();
                    _globalSettings = null;
                }

                CoreIoc.Provider.Dispose();
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void OnCurrentUserChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // A sender that is not the user service, or whose CurrentUser is null, yields null,
            // and the User setter ignores null.
            User = (sender as IUserService)?.CurrentUser;
        }

        /// <summary>
        /// Returns null when there is no user or no token result. The HTTP provider calls this for
        /// every request that needs the token.
        /// </summary>
        private async Task<string> GetCurrentUserTokenAsync(CancellationToken ct = default(CancellationToken))
        {
            return _user != null ? (await _user.GetQuadaDorTokenAsync(ct))?.LatestLoginInfo.AccessToken : null;
        }

        /// <summary>
        /// Returns true once the cache is usable. Concurrent callers share one running fetch
        /// through _uriCacheTcs. Because the TCS is cleared in finally, the next call starts a new
        /// load, and that load returns at once if static URIs are already cached.
        /// </summary>
        private async Task<bool> InternalMaybeCacheUris(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return false;
            }

            if (_uriCacheTcs != null)
            {
                // The shared result is the same success flag that the first caller gets.
                return await _uriCacheTcs.Task;
            }

            _uriCacheTcs = new TaskCompletionSource<bool>();

            var success = false;
            try
            {
                success = await InternalCacheUris();
            }
            finally
            {
                // Set in finally so that waiting callers are released even if the fetch throws. In
                // that case they receive false.
                _uriCacheTcs.SetResult(success);
                _uriCacheTcs = null;
            }

            return success;

            // Actually fetch from QuadaDor
            async Task<bool> InternalCacheUris()
            {
                // A non-empty static set counts as cached, so no request is made. The help-video
                // set is not checked here.
                if (_staticUris.Count != 0)
                {
                    return true;
                }

                // TryOperation wraps the API call and reports success in a result object instead
                // of the call's outcome being read directly.
                var refreshResult = await QuadaDor.TryOperation(() => CoreIoc.Provider.Resolve<QuadaDorApi>().GetApplicationUrisAsync(token));

                if (!refreshResult.Success)
                {
                    return false;
                }

                var appInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();

                foreach (var uri in refreshResult.Value)
                {
                    if (token.IsCancellationRequested)
                    {
                        return false;
                    }

                    // Entries deprecated at or below the running version are skipped. For example,
                    // DeprecatedVersion "3.0" is skipped on app 3.1 and kept on app 2.9. A string
                    // that Version cannot parse throws out of this loop.
                    if (!string.IsNullOrEmpty(uri.DeprecatedVersion))
                    {
                         var deprecatedVersion = new Version(uri.DeprecatedVersion);
                         if (appInfo.GetVersion() >= deprecatedVersion)
                         {
                             continue;
                         }
                    }

                    // The category is parsed ignoring case. Entries whose category does not parse
                    // are dropped.
                    if (!Enum.TryParse<SnapUriCategory>(uri.Category, true, out var category))
                    {
                        continue;
                    }

                    switch (category)
                    {
                        case SnapUriCategory.HelpVideo:
                            // Duplicates follow ApplicationUri equality, as the set defines it, so
                            // a repeated entry is kept once.
                            if (_helpVideoUris.Contains(uri))
                            {
                                continue;
                            }

                            _helpVideoUris.Add(uri);
                            break;

                        case SnapUriCategory.Static: // fallthrough
                        // Static and any other parsed category land in the static set that
                        // GetStaticUri searches.
                        default:
                            if (!_staticUris.Contains(uri))
                            {
                                _staticUris.Add(uri);
                            }
                            break;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Maps each store product type to the id supplied by the identities delegate. An enum
        /// value without a case throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetSnapAppStoreProductId(SnapAppStoreProductType snapAppStoreProduct)
        {
            switch (snapAppStoreProduct)
            {
                case SnapAppStoreProductType.SpeakingPerpetual:
                    return _appIdentitiesDelegate.SpeakingUpgradePerpetualStoreProductId;
                case SnapAppStoreProductType.WelderiaPerpetual:
                    return _appIdentitiesDelegate.WelderiaPerpetualStoreProductId;
                case SnapAppStoreProductType.NuancePerpetual:
                    return _appIdentitiesDelegate.NuancePerpetualStoreProductId;
                case SnapAppStoreProductType.PODDPerpetual:
                    return _appIdentitiesDelegate.PODDPerpetualStoreProductId;
                case SnapAppStoreProductType.GatewayPerpetual:
                    return _appIdentitiesDelegate.GatewayPerpetualStoreProductId;
                case SnapAppStoreProductType.MetacomPerpetual:
                    return _appIdentitiesDelegate.MetacomPerpetualStoreProductId;
                case SnapAppStoreProductType.WidgitPerpetual:
                    return _appIdentitiesDelegate.WidgitPerpetualStoreProductId;
                case SnapAppStoreProductType.TheVoiceKeeperPerpetual:
                    return _appIdentitiesDelegate.TheVoiceKeeperPerpetualStoreProductId;
                case SnapAppStoreProductType.SpeechSubscriptionMonthly:
                    return _appIdentitiesDelegate.SpeakingUpgradeSubscriptionMonthlyStoreProductId;
                case SnapAppStoreProductType.PODDSubscriptionMonthly:
                    return _appIdentitiesDelegate.PODDSubscriptionMonthlyStoreProductId;
                case SnapAppStoreProductType.GatewaySubscriptionMonthly:
                    return _appIdentitiesDelegate.GatewaySubscriptionMonthlyStoreProductId;
                case SnapAppStoreProductType.MetacomSubscriptionMonthly:
                    return _appIdentitiesDelegate.MetacomSubscriptionMonthlyStoreProductId;

                // Products the view models name that no store sells here: no id, so SnapAppStore
                // leaves them out of its lookups and the store answers them as invalid.
                case SnapAppStoreProductType.Unlock:
                case SnapAppStoreProductType.PageSetSubscription:
                case SnapAppStoreProductType.Premium15000Symbols:
                case SnapAppStoreProductType.PremiumUnlimitedSymbol:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// One Unknown entry per enum value. Every later indexer access in SuspendAccessMethod and
        /// RegisterAccessMethodStartWhileDeactivated therefore finds its key.
        /// </summary>
        private void InitializePrevAccessMethodStates()
        {
            _prevAccessMethodState = new Dictionary<AccessMethodType, AccessMethodState>();
            foreach (var accessMethodType in Enum.GetValues(typeof(AccessMethodType)))
            {
                _prevAccessMethodState.Add((AccessMethodType)accessMethodType, AccessMethodState.Unknown);
            }
        }

        /// <summary>
        /// Registers the platform and Unicode helpers for Windows or iOS. On any other runtime
        /// nothing is registered here, and ISQLitePlatform has to come from another registration.
        /// </summary>
        private static void SetupSqliteForCurrentPlatform()
        {
            if (RuntimeHelper.IsWindows())
            {
                var sqlitePlatform = new SqlitePlatformWin32();
                var sqliteUnicode = new SqliteUnicodeWin32();
                CoreIoc.Provider.RegisterSingleton<ISQLitePlatform>(sqlitePlatform);
                CoreIoc.Provider.RegisterSingleton<ISqliteUnicode>(sqliteUnicode);
            }

            if (RuntimeHelper.IsIOS())
            {
                var sqlitePlatform = new SqlitePlatformIos();
                var sqliteUnicode = new SqliteUnicodeIos();
                CoreIoc.Provider.RegisterSingleton<ISQLitePlatform>(sqlitePlatform);
                CoreIoc.Provider.RegisterSingleton<ISqliteUnicode>(sqliteUnicode);
            }
        }

        /// <summary>
        /// Converts only perpetual store purchases into product ids. Subscriptions and other types
        /// fall to default and are skipped. For example, purchases of SpeakingPerpetual and
        /// PODDSubscriptionMonthly yield only the Speaking id.
        /// </summary>
        private static async Task<List<string>> GetLegacyStorePurchasesForQuadaDor()
        {
            var snapProductHelper = CoreIoc.Provider.Resolve<Snap.Core.ProductManagement.Snap.SnapProductHelper>();
            var storeProducts = new List<string>();
            var purchasedStoreProducts = await CoreIoc.Provider.Resolve<SnapAppStore>().GetPurchasedProductsAsync();
            foreach (var purchasedStoreProduct in purchasedStoreProducts)
            {
                switch (purchasedStoreProduct)
                {
                    case SnapAppStoreProductType.SpeakingPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Speaking));
                        break;
                    case SnapAppStoreProductType.MetacomPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Metacom));
                        break;
                    case SnapAppStoreProductType.WelderiaPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Welderia));
                        break;
                    case SnapAppStoreProductType.NuancePerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Nuance));
                        break;
                    case SnapAppStoreProductType.PODDPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.PODD));
                        break;
                    case SnapAppStoreProductType.GatewayPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Gateway));
                        break;
                    case SnapAppStoreProductType.WidgitPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Widgit));
                        break;
                    case SnapAppStoreProductType.TheVoiceKeeperPerpetual:
                        storeProducts.Add(snapProductHelper.SnapProductToBritezaProductId(SnapProduct.TheVoiceKeeper));
                        break;
                    default:
                        continue;
                }
            }
            return storeProducts;
        }

        /// <summary>
        /// Builds the title that GetStaticUri matches against. Most types return their enum name.
        /// TdAppInstaller gets a suffix based on the current server: production servers and the
        /// override share the plain name, while staging and test servers add "_Staging", "_Test" or
        /// "_Test2".
        /// </summary>
        string StaticUriToString(SnapStaticUri type)
        {
            // Even on production, the server is backwards compatible with the old quadador
            // I.e. we don't need to distinguish between old and new production servers, since this is not a test url, but a real url to direct customers to.
            if (type == SnapStaticUri.TdAppInstaller)
            {
                var currentSnapServer = _globalSettings.Value.GetCurrentSnapServer();
                switch (currentSnapServer)
                {
                    case SnapServer.New_Production:
                    case SnapServer.Old_Production:
                    case SnapServer.AppInfoOverride:
                        return "TdAppInstaller";
                    case SnapServer.New_Staging:
                    case SnapServer.Old_Staging:
                        return "TdAppInstaller_Staging";
                    case SnapServer.New_Test:
                    case SnapServer.Old_Test:
                        return "TdAppInstaller_Test";
                    case SnapServer.New_Test2:
                    case SnapServer.Old_Test2:
                        return "TdAppInstaller_Test2";
                    default:
                        // An unlisted server is logged, when the logger exists, and its enum name
                        // becomes the suffix, so the lookup may simply find no title.
                        _logger?.LogError($"Unknown server {currentSnapServer}");
                        return $"TdAppInstaller_{currentSnapServer}";
                }
            }

            return type.ToString();
        }
    }
}
