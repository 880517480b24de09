/*
 * Supplies the application-manager object that the PelteMex runtime expects, assembled from
 * injected services. The constructor wraps each injected service in an adapter and opens the data
 * layer with this manager. It then builds the UI, script engine, predictor, sound manager,
 * performance manager and a fixed set of themes. Speech and sound calls are forwarded to the
 * sound-manager adapter, and hot keys live in one list looked up by key and modifiers. System
 * dialogs are served only in Play mode, from a lazily created factory, and several host-facing
 * properties return fixed values such as null or false.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.Commands;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.Extensions;

namespace Briteza.Atlas.Internal.DataModel
{
    class BritezaAtlasAppMngr : PelteMex.AppManager.IAppMngr
    {
        /// <summary>
        /// Registered themes keyed by their UniqueID; Themes hands out this same dictionary
        /// instance, so changes made through it affect GetTheme.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Guid, PelteMex.Themes.ITheme> _themes = new System.Collections.Generic.Dictionary<System.Guid, PelteMex.Themes.ITheme>();
        private readonly PelteMex.Rubicon.AppManager.AppManagerUI _appManagerUI;
        /// <summary>
        /// Created on first access only, which happens the first time a dialog is requested in Play
        /// mode.
        /// </summary>
        private readonly System.Lazy<PelteMex.Interfaces.ISystemDialogFactory> _playModeDialogFactory = new System.Lazy<PelteMex.Interfaces.ISystemDialogFactory>(() => new PelteMex.AtlasUI.SystemDialogFactory());
        /// <summary>
        /// May be null; GetSystemDialog calls it with a null check.
        /// </summary>
        private readonly IBritezaAtlasNotificationService _notificationService;

        public System.Collections.Generic.Dictionary<System.Guid, PelteMex.Themes.ITheme> Themes => _themes;
        public PelteMex.AppManager.HotKeyList HotKeyList { get; } = new PelteMex.AppManager.HotKeyList();

        public BritezaAtlasAppMngr(IBritezaAtlasSoundManager soundManager, IBritezaAtlasPredictionService predictionService,
            IBritezaAtlasLanguageModel languageModel, IBritezaAtlasSettings settings, IBritezaAtlasNotificationService notificationService,
            IBritezaAtlasLogger logger)
        {
            // One adapter instance serves both as the data layer's settings provider and as
            // SettingsCache.
            var userSettingsProvider = new BritezaAtlasSettings(settings, logger);
            PelteMex.LWData.LWDataManager.OpenLite(this, userSettingsProvider, new BritezaAtlasLanguageModel(languageModel));

            // Must be created before SoundManager, because AppUI returns this field and is passed
            // to the sound adapter; if the order were swapped, that adapter would receive null.
            _appManagerUI = new PelteMex.Rubicon.AppManager.AppManagerUI();

            SettingsCache = userSettingsProvider;
            ScriptEngine = new PelteMex.AseAtom.AseAtomEngine();
            Predictor = new PelteMex.Atom.Predictor();

            // Replaces the predictor's engine with an adapter over the injected prediction
            // service.
            Predictor.PredictionEngine = new BritezaAtlasPredictionService(predictionService);

            SoundManager = new BritezaAtlasSoundManager(soundManager, AppUI);
            PerfEventMngr = new PelteMex.Rubicon.AppManager.PerfEventMngr();

            // The first registered theme is the fallback default. Dictionary.Add throws
            // ArgumentException if two themes share a UniqueID, which would abort construction.
            PelteMex.Themes.ITheme theme = new PelteMex.Rubicon.RubiconThemes.BmsDfltTheme();
            _themes.Add(theme.UniqueID, theme);
            DefaultTheme = theme;

            theme = new PelteMex.Rubicon.RubiconThemes.BmsPrimaryTheme();
            _themes.Add(theme.UniqueID, theme);

            theme = new PelteMex.Rubicon.RubiconThemes.BmsBlackAndWhiteTheme();
            _themes.Add(theme.UniqueID, theme);

            theme = new PelteMex.Rubicon.RubiconThemes.VividTheme();
            _themes.Add(theme.UniqueID, theme);

            theme = new PelteMex.Rubicon.RubiconThemes.SystemPagesTheme();
            _themes.Add(theme.UniqueID, theme);

            theme = new PelteMex.Rubicon.RubiconThemes.CompassTheme();
            _themes.Add(theme.UniqueID, theme);

            theme = new PelteMex.Rubicon.RubiconThemes.FlatTheme();
            _themes.Add(theme.UniqueID, theme);

            _notificationService = notificationService;
        }

        public PelteMex.AppManager.IAppManagerUI AppUI => _appManagerUI;
        public PelteMex.AppManager.ISettingsCache SettingsCache { get; }
        public PelteMex.AseAtom.AseAtomEngine ScriptEngine { get; }
        public PelteMex.Atom.Predictor Predictor { get; }
        public PelteMex.Core.ISoundManager SoundManager { get; }
        /// <summary>
        /// Fixed answers: no hardware service, base path or media host URL, and the debugger is
        /// always reported as absent.
        /// </summary>
        public PelteMex.AtlasCore.NetStandard.Hardware.IHardwareInformationService HardwareInformationService => null;
        public PelteMex.Themes.ITheme DefaultTheme { get; }
        public PelteMex.Interfaces.ProductType HostProduct => PelteMex.Interfaces.ProductType.VisualAtlas;
        public PelteMex.Interfaces.ProductType Product => PelteMex.Interfaces.ProductType.VisualAtlas;
        public PelteMex.AppManager.IPerfEventMngr PerfEventMngr { get; }
        public string BasePath => null;
        public bool IsDebuggerAttached => false;
        public string MediaHostServiceURL => null;
        /// <summary>
        /// Never assigned here, so it reads 0.
        /// </summary>
        public float DPI { get; }
        public string CorrelationId { get; set; }
        public string ProjectDisplayName { get; set; }

        /// <summary>
        /// Unknown IDs, including Guid.Empty, fall back to DefaultTheme instead of returning null.
        /// </summary>
        public PelteMex.Themes.ITheme GetTheme(System.Guid themeID)
        {
            if (!_themes.TryGetValue(themeID, out var theme))
            {
                return DefaultTheme;
            }

            return theme;
        }

        /// <summary>
        /// The speech and sound methods forward unchanged to the sound-manager adapter.
        /// </summary>
        public void SpeakAudioCue(string text) { SoundManager.SpeakAudioCue(text); }
        public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text) { SoundManager.SpeakText(mngr, text); }
        public void SpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, PelteMex.Core.SoundFinishedCallback finishedCallback) { SoundManager.SpeakText(mngr, text, finishedCallback); }
        public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId) { return SoundManager.PlaySound(mngr, soundId); }
        public bool PlaySound(ProjectSys.MpsMediaCacheManager mngr, string soundId, bool queue, PelteMex.Core.SoundFinishedCallback finishedCallback) { return SoundManager.PlaySound(mngr, soundId, queue, finishedCallback); }
        public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots) { SoundManager.ProcessAndSpeakText(mngr, text, expandSlots); }
        public void ProcessAndSpeakText(ProjectSys.MpsMediaCacheManager mngr, string text, bool expandSlots, PelteMex.Core.TTSBookmarkInfo bookmarkInfo, PelteMex.Core.SoundFinishedCallback finishedCallback) { SoundManager.ProcessAndSpeakText(mngr, text, expandSlots, bookmarkInfo, finishedCallback); }
        public bool RemoveHotKey(PelteMex.AppManager.HotKey hotKey) => HotKeyList.Remove(hotKey);
        public PelteMex.AppManager.HotKey FindHotKey(PelteMex.Atom.SysButton btn) => HotKeyList.Find(btn);
        /// <summary>
        /// Only one hot key is kept per key and modifier pair. With overwrite true, the old entry
        /// is removed and the new one added, and the method returns true. With overwrite false, the
        /// list is left unchanged, hotKey is replaced by the existing entry, and the method returns
        /// false.
        /// </summary>
        public bool SetHotKey(Keys keyCode, Keys modifiers, PelteMex.Atom.SysButton sysBtn, bool overwrite, out PelteMex.AppManager.HotKey hotKey)
        {
            hotKey = new PelteMex.AppManager.HotKey(keyCode, modifiers, sysBtn);

            // Check for an existing hot key
            if (HotKeyList.Find(keyCode, modifiers) != null)
            {
                // We found an existing hot key, so see if we should
                // overwrite it, or if the caller wants us to return an
                // error.
                if (overwrite)
                    HotKeyList.Remove(HotKeyList.Find(keyCode, modifiers));
                else
                {
                    // Gives the caller the entry that blocked the request, not the new one built
                    // above.
                    hotKey = HotKeyList.Find(keyCode, modifiers);
                    return false;
                }
            }

            HotKeyList.Add(hotKey);
            return true;
        }

        /// <summary>
        /// Only Play mode is served; the factory is called with true. Otherwise, or when the
        /// factory returns null, a notification is shown if the service exists, and default(T) is
        /// returned, which is null for reference types.
        /// </summary>
        public T GetSystemDialog<T>(PelteMex.Atom.MainWindow mainWindow) where T : PelteMex.Interfaces.IAtomSystemDialog
        {
            if (mainWindow.Mode == ApplicationMode.Play)
            {
                var playModeDialog = _playModeDialogFactory.Value.GetSystemDialog<T>(mainWindow, true);
                if (playModeDialog != null)
                {
                    return playModeDialog;
                }
            }

            _notificationService?.ShowNotification("Atlas_notSupported");
            return default(T);
        }

        /// <summary>
        /// Reads and writes go straight to the UI manager's current window.
        /// </summary>
        public PelteMex.AppManager.IMainWindowHost CurrentWindow
        {
            get => _appManagerUI.CurrentWindow;
            set => _appManagerUI.CurrentWindow = value;
        }
    }
}
