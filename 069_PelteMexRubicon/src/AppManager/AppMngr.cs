/*
 * Builds and holds the application-wide services. The constructor opens the data manager, then
 * creates the settings cache, templates, script engine, performance event manager, predictor,
 * built-in themes, HTTP media streamer and sound manager, in that order. It then attaches
 * settings-change tracking and registers itself with the input manager. Later calls reach these
 * objects through thin forwarding members; for example, the speech and sound methods hand straight
 * off to the sound manager. Hot keys live in one list owned here, and SetHotKey keeps at most one
 * entry per key-and-modifier pair.
 */
using Autofac;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Hardware;
using PelteMex.AtlasCore.NetStandard.LWData;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.Services.Logging;
using PelteMex.AtlasCore.Services.Logging.Perf;
using PelteMex.AtlasCore.Settings;
using PelteMex.AtlasUI.NetStandard.Container;
using PelteMex.AtlasUI.NetStandard.SystemDialogUI;
using PelteMex.Brevity;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Media;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.RubiconThemes;
using PelteMex.Rubicon.Settings;
using PelteMex.Rubicon.TTS;
using PelteMex.Themes;
using ProjectSys;
using System;
using System.Collections.Generic;

namespace PelteMex.Rubicon.AppManager
{
    public class AppMngr : IAppMngr
    {
        private readonly IFilePathService _filePathService;
        private readonly bool _isInDevDirectory;
        private readonly SettingsChangeTracker _settingsChangeTracker;
        /// <summary>
        /// Static, so every instance's MediaHostServiceURL reports the streamer created by the most
        /// recently constructed instance.
        /// </summary>
        private static HttpMediaStreamerDaemon _httpMediaStreamerDaemon;

        public AppManagerUI AppUI { get; }
        IAppManagerUI IAppMngr.AppUI => AppUI;
        public ISoundManager SoundManager { get; }
        public Atom.Predictor Predictor { get; }
        public AseAtom.AseAtomEngine ScriptEngine { get; private set; }
        public ISettingsCache SettingsCache { get; }

        public ITheme DefaultTheme { get; private set; }
        public Dictionary<Guid, ITheme> Themes { get; } = new Dictionary<Guid, ITheme>();

        /// <summary>
        /// Always reports RubiconPro, independent of the product type passed to the constructor and
        /// stored in Product.
        /// </summary>
        public ProductType HostProduct => ProductType.RubiconPro;
        public IPerfEventMngr PerfEventMngr { get; private set; }
        public ProductType Product { get; }

        public IHardwareInformationService HardwareInformationService => HardwareInformation.Service;
        public DesignManager DesignManager { get; private set; }

        public TemplateCache TemplateCache { get; set; }
        public bool IsDebuggerAttached { get; }

        /// <summary>
        /// Empty string until a constructor has created the streamer; after that, the streamer's
        /// listening URL.
        /// </summary>
        public string MediaHostServiceURL => _httpMediaStreamerDaemon == null ? string.Empty : _httpMediaStreamerDaemon.ListeningURL;
        public string BasePath => _filePathService.ApplicationPath;

        public AppMngr(AppManagerUI appManagerUi, IFilePathService filePathService, IUserSettingsProvider userSettingsProvider,
            Action<string> reportProgress, IAudioPlaybackService audioService, IAudioRecordingService recordingService,
            ITextToSpeechService textToSpeechService, ProductType productType, IPerfEventHandler[] perfEventHandlers,
            bool isInDevDirectory, bool isDebuggerAttached, bool isTestBuild)
        {
            _filePathService = filePathService;
            _isInDevDirectory = isInDevDirectory;
            IsDebuggerAttached = isDebuggerAttached;

            AppUI = appManagerUi;
            Product = productType;

            // Adapts the data manager's two-argument progress event to the single-message reporter
            // by dropping the second argument.
            LWDataManager.ProgressEventHandler pgHandler = (message, _) => reportProgress?.Invoke(message);

            reportProgress("Initializing data engine...");
            // The handler stays attached only while Open runs and is detached in the finally
            // block, so a failed open does not leave this instance subscribed to the static event.
            LWDataManager.ProgressHandler += pgHandler;

            try
            {
                // A false result aborts construction with an exception. The out value is
                // discarded.
                if (!LWDataManager.Open(this, filePathService, userSettingsProvider, out var _, null, isTestBuild))
                    throw new Exception("Could not initialize the data manager");
            }
            finally
            {
                LWDataManager.ProgressHandler -= pgHandler;
            }

            // Created only after the data manager has opened successfully, because the cache is
            // built from this instance.
            SettingsCache = new SettingsCache(this);

            // Templates are skipped for RubiconFA, so TemplateCache stays null unless something
            // assigns it later through its public setter.
            if (productType != ProductType.RubiconFA)
            {
                reportProgress("Initializing Templates...");
                // Initialize the templates manager
                TemplateCache = new TemplateCache(
                    new[] {
                        AppUI.AppStrings[AppStringIdEnum.LogInTemplateName],
                        AppUI.AppStrings[AppStringIdEnum.EnableSymbolsTemplateName]
                    }, true, true);

            }

            reportProgress("Initializing TTS engine...");

            reportProgress("Initializing printing...");

            reportProgress("Initializing actions...");
            // The power-user flag comes from the data manager, so this call must follow a
            // successful Open.
            CreateScriptingEngine(LWDataManager.IsPowerUser);

            CreatePerfEventMngr(perfEventHandlers);

            reportProgress("Initializing prediction...");
            Predictor = new Atom.Predictor();

            reportProgress("Initializing Themes...");
            // The first theme added also becomes the default that GetTheme falls back to.
            // Dictionary.Add throws if two themes share a UniqueID.
            ITheme theme = new BmsDfltTheme(null);
            Themes.Add(theme.UniqueID, theme);
            DefaultTheme = theme;

            theme = new BmsPrimaryTheme(null);
            Themes.Add(theme.UniqueID, theme);

            theme = new BmsBlackAndWhiteTheme(null);
            Themes.Add(theme.UniqueID, theme);

            theme = new VividTheme(null);
            Themes.Add(theme.UniqueID, theme);

            theme = new SystemPagesTheme(null);
            Themes.Add(theme.UniqueID, theme);

            theme = new CompassTheme(null);
            Themes.Add(theme.UniqueID, theme);

            theme = new FlatTheme(null);
            Themes.Add(theme.UniqueID, theme);

            reportProgress("Initializing media streamer...");
            _httpMediaStreamerDaemon = new HttpMediaStreamerDaemon();
            // The media source is looked up per request through the current window's project
            // manager. If there is no current window or no project manager, the lambda yields
            // null.
            _httpMediaStreamerDaemon.MediaSource = fileName => AppUI.CurrentWindow?.ProjectManager?.MediaManager.GetMediaData(fileName);
            // MediaSource is assigned before listening starts.
            _httpMediaStreamerDaemon.StartListening();

            reportProgress("Initializing sound engine...");
            SoundManager = new SoundManager(this, audioService, recordingService, textToSpeechService);

            // DesignManager must exist before the tracker, which receives it. Tracking is attached
            // last, so settings changes reach objects that are already built.
            DesignManager = new DesignManager(this);
            _settingsChangeTracker = new SettingsChangeTracker(this, DesignManager);
            _settingsChangeTracker.TrackSettingsChanges(userSettingsProvider);

            // Registers this instance in a static slot on InputManager; a later AppMngr replaces
            // it.
            InputManager.AppMngr = this;
        }

        public ITheme GetTheme(Guid themeID)
        {
            // Unknown IDs fall back to DefaultTheme rather than returning null.
            return Themes.TryGetValue(themeID, out var retval) ? retval : DefaultTheme;
        }

        /// <summary>
        /// Returns true when the new key was stored. If the key-and-modifier pair is already bound
        /// and overwrite is false, the out parameter is replaced by the existing binding, the list
        /// is left unchanged and false is returned. With overwrite set, the old binding is removed
        /// before the new one is added.
        /// </summary>
        public bool SetHotKey(Keys keyCode, Keys modifiers, SysButton sysBtn, bool overwrite, out HotKey hotKey)
        {
            hotKey = new HotKey(keyCode, modifiers, sysBtn);

            if (HotKeyList.Find(keyCode, modifiers) != null)
            {
                if (overwrite)
                    HotKeyList.Remove(HotKeyList.Find(keyCode, modifiers));
                else
                {
                    hotKey = HotKeyList.Find(keyCode, modifiers);
                    return false;
                }
            }
            HotKeyList.Add(hotKey);
            return true;
        }

        public bool RemoveHotKey(HotKey hotKey) => HotKeyList.Remove(hotKey);

        public T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog => AppUI.GetSystemDialog<T>(mainWindow);
        public float DPI { get; }
        public HotKey FindHotKey(SysButton btn) { return HotKeyList.Find(btn); }

        public string CorrelationId { get; set; }
        public string ProjectDisplayName { get; set; }

        public HotKeyList HotKeyList { get; } = new HotKeyList();
        public void SpeakAudioCue(string text)
        {
            SoundManager.SpeakAudioCue(text);
        }

        public void SpeakText(MpsMediaCacheManager mngr, string text) { SoundManager.SpeakText(mngr, text); }
        public void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback) { SoundManager.SpeakText(mngr, text, finishedCallback); }
        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots) { SoundManager.ProcessAndSpeakText(mngr, text, expandSlots); }
        public void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback) { SoundManager.ProcessAndSpeakText(mngr, text, expandSlots, bookmarkInfo, finishedCallback); }

        public bool PlaySound(MpsMediaCacheManager mngr, string soundId)
        {
            return SoundManager.PlaySound(mngr, soundId);
        }

        public bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback)
        {
            return SoundManager.PlaySound(mngr, soundId, queue, finishedCallback);
        }

        private void CreateScriptingEngine(bool isPowerUser)
        {
            ScriptEngine = new AseAtom.AseAtomEngine(null);
        }

        /// <summary>
        /// Handlers are registered in array order; a null array throws in the foreach.
        /// </summary>
        private void CreatePerfEventMngr(IPerfEventHandler[] handlers)
        {
            PerfEventMngr = new PerfEventMngr();
            foreach (var handler in handlers)
                PerfEventMngr.AddHandler(handler);

        }

    }
}
