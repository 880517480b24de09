using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Atlas.Interfaces;
using Briteza.AudioOutputDevices;
using Briteza.Device;
using Briteza.HardwareInfo;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.MediaFramework;
using Briteza.SenseModel;
using Briteza.Tts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Snap.Core;
using Snap.Core.Atlas.Services;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Http;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Storage;
using Snap.Core.Sync;
using Snap.Core.Sync.Impl;
using Snap.Core.Tts;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Win32;
using Xunit;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// One container for all Snap.Core tests (CoreIoc is static): the core's own services, registered
    /// as the program registers them, over the few platform services a test stands in for.
    /// </summary>
    public sealed class SnapCoreFixture : IDisposable
    {
        public SnapCoreFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "snapcore-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Root);

            CoreIoc.Initialize();
            var p = CoreIoc.Provider;
            // What the platform registers (073 Setup), stood in for by the test.
            p.RegisterSingleton<IAppPaths>(new TempAppPaths(InstalledData.RootPath, Root));
            p.RegisterSingleton<ISQLitePlatform>(new SQLitePlatformWin32());
            // The native Unicode collations are Windows libraries; 053's stub registers none.
            p.RegisterSingleton<ISqliteUnicode>(new StubSqliteUnicode());
            p.RegisterSingleton<IHardwareInfoProvider>(new NoHardware());
            p.RegisterSingleton<IDevice>(new TestDevice());
            p.RegisterSingleton<ISnapAppIdentitiesDelegate>(new TestIdentities());
            p.RegisterSingleton<IMainThreadDispatcher>(new InlineDispatcher());
            p.RegisterSingleton<IApplicationInfo>(new TestAppInfo());
            p.RegisterSingleton<ILocaleProvider>(new EnglishLocale());
            // No eye tracker: the core's own inert wrapper.
            p.RegisterSingleton<IEyeControlWrapper>(new EmptyEyeTrackingWrapper());
            // 006's BritezaAtlasPlayer is not in the build yet; the user holds the factory, no job here calls it.
            p.RegisterSingleton<IBritezaAtlasPlayerFactory>(new NoAtlasPlayers());
            p.RegisterSingleton<ISecondaryDisplayService>(new NoSecondaryDisplay());
            p.RegisterSingleton<IApplicationEventService, ActiveApplication>();
            p.RegisterSingleton<IWebConnectionStatusService>(new Offline());
            p.RegisterSingleton<IAudioOutputDeviceCollection>(new EmptyAudioOutputDeviceCollection());
            p.RegisterSingleton<IAudioPlayerFactory>(new NoAudioPlayers());
            p.RegisterSingleton<IBritezaMediaFrameworkAudioOutputDeviceCollection, SnapMediaFrameworkAudioOutputDeviceCollection>();

            // As SnapModel.Initialize registers them.
            p.RegisterSingleton<IFileStore, FileStore>();
            p.RegisterSingleton<IGlobalSettings>(_ => GlobalSettings.Factory());
            p.RegisterSingleton<IHttpClientProvider>(sp => new SnapHttpClientProvider(
                sp.GetRequiredService<ILogger<SnapHttpClientProvider>>(), sp.GetRequiredService<IGlobalSettings>(), _ => Task.FromResult<string>(null)));
            p.RegisterSingleton<IAccessMethodTypeService, AccessMethodTypeService>();
            p.RegisterSingleton<IUserService, LocalUserService>();
            p.RegisterSingleton<IUserBackupRestoreService, UserBackupRestoreService>();
            p.TryRegisterSingleton<IZipFileService, ZipFileService>();
            p.RegisterSingleton<IResourceService, ResourceService>();
            RegisterInternal<IBundledPageSetService>("Snap.Core.Services.Impl.BundledPageSetService");
            p.RegisterSingleton<IWebFileDownloadService, WebFileDownloadService>();
            p.RegisterSingleton<SwitchService>();
            p.RegisterSingleton<ISwitchHandler>(sp => sp.GetRequiredService<SwitchService>());
            p.RegisterSingleton<ISwitchService>(sp => sp.GetRequiredService<SwitchService>());
            p.RegisterSingleton<QuadaDorApi>();
            p.RegisterSingleton<ISyncServer>(sp => new QuadaDorSyncServer(sp.GetRequiredService<IHttpClientProvider>()));
            p.RegisterSingleton<QuadaDorLoginHelper>();
            p.RegisterSingleton<SnapProductHelper>();
            p.RegisterSingleton<ISnapProductManager, SnapProductManager>();
            p.RegisterSingleton<IAtlasServicesHttpClientProviderFactory, AtlasServicesHttpClientProviderFactory>();
            p.RegisterSingleton<ILanguageService, LanguageService>();
            p.RegisterSingleton<ISymbolService, SymbolService>();
            p.RegisterSingleton<IKeyboardService, KeyboardService>();
            p.RegisterSingleton<IEditingContextService, EditingContextService>();
            p.RegisterSingleton<IUINotificationPublishingService, UINotificationPublishingService>();
            p.RegisterSingleton<IPackageImportExportService, PackageImportExportService>();
            p.RegisterSingleton<ISecondaryDisplayRenderer, SecondaryDisplayRenderer>();
            p.RegisterSingleton<ISecondaryDisplayController, SecondaryDisplayController>();
            p.RegisterSingleton<ISnapSas, SnapSas>();
            p.RegisterSingleton<ITtsMngr, TtsMngr>();
            p.RegisterSingleton<ITtsEngineRegistry, TtsEngineRegistry>();
            p.RegisterSingleton(sp => new SenseModel(sp.GetRequiredService<ISQLitePlatform>(),
                sp.GetRequiredService<IAppPaths>().AppRootDir, SQLiteOpenFlags.ReadOnly));
            CoreIoc.SetTypeRegistrationCompleted();
        }

        /// <summary>
        /// The user data and temp folder.
        /// </summary>
        public string Root { get; }

        public void Dispose() => Directory.Delete(Root, true);

        /// <summary>
        /// For the core's classes that are internal to Snap.Core: registered by name.
        /// </summary>
        private static void RegisterInternal<TService>(string implementation) where TService : class
        {
            var type = typeof(CoreIoc).Assembly.GetType(implementation, true);
            CoreIoc.Provider.RegisterSingleton(sp => (TService)ActivatorUtilities.CreateInstance(sp, type));
        }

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

        private sealed class NoAudioPlayers : IAudioPlayerFactory
        {
            public Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId)
                => throw new NotSupportedException("No audio output in tests.");
        }

        private sealed class TempAppPaths : IAppPaths
        {
            public TempAppPaths(string installed, string user)
            {
                AppRootDir = ReadonlyAppDataDir = installed;
                TempDir = UserDataDir = user;
            }

            public string ReadonlyAppDataDir { get; }
            public string TempDir { get; }
            public string UserDataDir { get; }
            public string AppRootDir { get; }
        }

        private sealed class NoHardware : IHardwareInfoProvider, IHardwareInfo
        {
            public HardwareType HardwareType => HardwareType.Undefined;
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

        private sealed class TestAppInfo : IApplicationInfo
        {
            public string GetLocalizedApplicationName() => "Snap";
            public string GetBundleIdentifier() => "snap";
            public Version GetVersion() => new Version(1, 0);
            public bool IsFirstRun() => false;
            public bool IsFirstRunAfterUpdate() => false;
            public Uri GetLogo() => null;
            public string GetEan() => "";
            public AppBuildProperties GetAppBuildProperties() => default;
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

        private sealed class NoAtlasPlayers : IBritezaAtlasPlayerFactory
        {
            public IBritezaAtlasPlayer Create(IBritezaAtlasPlayerDelegate playerDelegate, IBritezaAtlasRenderer renderer,
                IBritezaAtlasVideoPlayerService videoPlayerService, IBritezaAtlasPredictionService predictionService,
                IBritezaAtlasLanguageModel languageModel, IBritezaAtlasTranslationService translationService,
                IBritezaAtlasOnScreenKeyboardController onScreenKeyboardController, IBritezaAtlasTextCaretService textCaretService,
                IBritezaAtlasMousePointerService mousePointerService, IBritezaAtlasSoundManager soundManager,
                IBritezaAtlasSettings settings, IBritezaAtlasFontService fontService, IBritezaAtlasLauncherService launcherService,
                IBritezaAtlasNotificationService notificationService, IBritezaAtlasLogger logger)
                => throw new NotSupportedException("The Atlas player is not in the build.");
        }
    }

    [CollectionDefinition(Name)]
    public sealed class SnapCoreCollection : ICollectionFixture<SnapCoreFixture>
    {
        public const string Name = "SnapCore";
    }
}
