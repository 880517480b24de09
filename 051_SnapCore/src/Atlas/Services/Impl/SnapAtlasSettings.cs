/*
 * Settings the app's UserSettings carry are plain properties that read UserSettings live on every
 * get, and on every set write it and call Save right away. Changes reported by UserSettings come
 * in through a weak subscription, and OnUserSettingsChanged raises them again under the engine's
 * names. It uses the access-method case, the highlight helper's property names, and the
 * EngineNames table, in that order. Where the two sides use different enums, a ToEngine/ToApp pair
 * converts between them. The engine-only settings are auto-properties, and DoNotNotify keeps
 * PropertyChanged.Fody from adding notifications to them. Only user-setting changes ever raise
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.WeakSubscription;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Gives the player engine the user's settings. Those the app's user settings carry (access
    /// method, its highlight, switches, touch, dwell and scanning options, and three message window
    /// options) are read from and written to them, and their changes are raised here under the
    /// engine's names; the rest are the engine's own, kept here with the engine's defaults.
    /// </summary>
    [DoNotNotify]
    public sealed class SnapAtlasSettings : IBritezaAtlasSettings
    {
        /// <summary>
        /// The user setting each plainly mapped engine setting is read from. The access method and
        /// the highlight, which follow the access method, are raised in OnUserSettingsChanged.
        /// </summary>
        static readonly Dictionary<string, string> EngineNames = new Dictionary<string, string>
        {
            { nameof(UserSettings.SymbolateMessageWindow), nameof(MsgWndUseSymbols) },
            { nameof(UserSettings.AutocapitalizeMessageWindow), nameof(MsgWndAutoCapitalize) },
            { nameof(UserSettings.SpeakOnInsertToMessageWindow), nameof(MsgWndSpeakOnEntry) },
            { nameof(UserSettings.ScanningSwitch1Input), nameof(AccessSwitch1Key) },
            { nameof(UserSettings.ScanningSwitch2Input), nameof(AccessSwitch2Key) },
            { nameof(UserSettings.TouchEnterHoldTime), nameof(TouchEnterHoldTime) },
            { nameof(UserSettings.TouchEnterReleaseTime), nameof(TouchEnterReleaseTime) },
            { nameof(UserSettings.TouchExitHoldTime), nameof(TouchExitHoldTime) },
            { nameof(UserSettings.TouchExitReleaseTime), nameof(TouchExitReleaseTime) },
            { nameof(UserSettings.MouseDwellDwellTime), nameof(MousePauseDwellTime) },
            { nameof(UserSettings.MouseDwellSelectType), nameof(MousePauseSelectionType) },
            { nameof(UserSettings.ScanningHoldTime), nameof(ScanningHoldTime) },
            { nameof(UserSettings.ScanningReleaseTime), nameof(ScanningReleaseTime) },
            { nameof(UserSettings.ScanningScanType), nameof(ScanningScanType) },
            { nameof(UserSettings.ScanningScanPattern), nameof(ScanningScanPattern) },
            { nameof(UserSettings.ScanningAutoscanMoveTime), nameof(ScanningAutoScanSpeed) },
            { nameof(UserSettings.ScanningScanPasses), nameof(ScanningNumPasses) },
            { nameof(UserSettings.ScanningZoom), nameof(ScanningZoom) },
        };

        /// <summary>
        /// Nothing read from here is cached, so a getter always returns the current user value.
        /// </summary>
        readonly UserSettings _settings;

        /// <summary>
        /// Weak, so the user's settings do not keep the player alive.
        /// </summary>
        readonly IDisposable _settingsSubscription;

        /// <summary>
        /// The subscription is made in the constructor, so changes made elsewhere reach
        /// PropertyChanged for as long as this object lives.
        /// </summary>
        public SnapAtlasSettings(UserSettings settings)
        {
            _settings = settings;
            // The handle is kept in a field so the weak subscription is not lost while this object
            // is in use.
            _settingsSubscription = _settings.WeakSubscribe(OnUserSettingsChanged);
        }

        /// <summary>
        /// Raised only from RaisePropertyChanged, that is, only when a user setting changes;
        /// assigning an engine-only property raises nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each bodiless property is held only in this object: it starts at its type's default or
        /// the initializer shown, is never saved, and is lost with the object.
        /// </summary>
        public int LabelFontSize { get; set; }

        public string SpeechVoice { get; set; }

        public bool PredictEnabled { get; set; }

        public bool PredictSymbols { get; set; }

        public bool PredictOnlyOnce { get; set; }

        /// <summary>
        /// A change that UserSettings reports for SymbolateMessageWindow comes back here as
        /// MsgWndUseSymbols through EngineNames.
        /// </summary>
        public bool MsgWndUseSymbols
        {
            get => _settings.SymbolateMessageWindow;
            set
            {
                _settings.SymbolateMessageWindow = value;
                // Each engine write is saved at once; an engine that sets several values in a row
                // causes one Save per value.
                _settings.Save();
            }
        }

        public bool MsgWndAutoExpandAbbrs { get; set; }

        public bool MsgWndCheckSpelling { get; set; }

        public bool MsgWndSuggestSpelling { get; set; }

        public bool MsgWndAutoCapitalize
        {
            get => _settings.AutocapitalizeMessageWindow;
            set
            {
                _settings.AutocapitalizeMessageWindow = value;
                _settings.Save();
            }
        }

        public bool MsgWndAutoSpace { get; set; }

        public bool MsgWndClearAfterSpeech { get; set; }

        public bool MsgWndSpeakOnEntry
        {
            get => _settings.SpeakOnInsertToMessageWindow;
            set
            {
                _settings.SpeakOnInsertToMessageWindow = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// Engine-only; it starts at page id 0.
        /// </summary>
        public int SystemKeyboardPageId { get; set; }

        /// <summary>
        /// The three languages default as the engine's CultureBoss reads them.
        /// </summary>
        public string Line1Language { get; set; } = "en-US";

        /// <summary>
        /// The string "None" is a language value here, not a null; a null is not the default.
        /// </summary>
        public string Line2Language { get; set; } = "None";

        public string SearchLanguage { get; set; } = "en-US";

        /// <summary>
        /// Engine-only strings with no initializer start as null.
        /// </summary>
        public string DefaultHeritageSource { get; set; }

        /// <summary>
        /// The symbol order defaults are the engine's LanguageBoss ones.
        /// </summary>
        public string SymbolOrderFamilies { get; set; }

        /// <summary>
        /// These values have the form "Category:Value", as the engine reads them.
        /// </summary>
        public string SymbolOrderForm { get; set; } = "Form:Person";

        public string SymbolOrderGender { get; set; } = "Gender:Male";

        public string SymbolOrderSkin { get; set; } = "Skin:Light";

        public string SymbolOrderAge { get; set; } = "Age:Child";

        /// <summary>
        /// Engine-only and held as an opaque string; nothing here parses it.
        /// </summary>
        public string SymbolLibrarySettings { get; set; }

        public bool SymbolUseMono { get; set; }

        /// <summary>
        /// The only engine-only enum given a non-default start; the others start at their enum's
        /// zero value.
        /// </summary>
        public BritezaAtlasSymbolMaturityFilter SymbolMaturityFilter { get; set; } = BritezaAtlasSymbolMaturityFilter.HideWords;

        public bool SymbolateSaveDefaultOnly { get; set; }

        public bool SymbolateSupplementWithSearch { get; set; }

        public bool MsgWndPrintLandscape { get; set; }

        /// <summary>
        /// The margins default to the engine's PageMargins.Default.
        /// </summary>
        public int MsgWndPrintMarginTop { get; set; } = 50;

        public int MsgWndPrintMarginLeft { get; set; } = 50;

        public int MsgWndPrintMarginBottom { get; set; } = 50;

        public int MsgWndPrintMarginRight { get; set; } = 50;

        /// <summary>
        /// The engine's text-to-speech highlight options are not in the user's settings, so changes
        /// to them last only as long as this object.
        /// </summary>
        public BritezaAtlasTTSHighlightType TextHighlightType { get; set; }

        public BritezaAtlasTTSRangeHighlightType TextHighlightStyle1 { get; set; }

        public BritezaAtlasTTSRangeHighlightType TextHighlightStyle2 { get; set; }

        /// <summary>
        /// The two colours default as the engine's SettingsCache reads them.
        /// </summary>
        public BritezaAtlasColor TextHighlightColor1 { get; set; } = new BritezaAtlasColor(0xFFE50000);

        /// <summary>
        /// The constructor takes a packed ARGB value; 0xFF in the top byte makes both colours fully
        /// opaque.
        /// </summary>
        public BritezaAtlasColor TextHighlightColor2 { get; set; } = new BritezaAtlasColor(0xFF000000);

        /// <summary>
        /// The user's access method. Touch, auditory touch and the eye gaze methods other than
        /// gaze selection have no engine method and read as Null; writing Null leaves the user's
        /// method as it is.
        /// </summary>
        public BritezaAtlasInputMethodType InputMethodType
        {
            // For example, a user on MouseDwell reads as MousePause; any app method not in
            // ToEngine's switch reads as Null.
            get => ToEngine(_settings.AccessMethodType);
            set
            {
                // ToApp returns null for Null and for any engine type it does not list; in that
                // case nothing is written and nothing is saved.
                AccessMethodType? accessMethodType = ToApp(value);
                if (accessMethodType.HasValue)
                {
                    _settings.AccessMethodType = accessMethodType.Value;
                    _settings.Save();
                }
            }
        }

        /// <summary>
        /// The highlight colour of the user's access method; an access method without one reads as
        /// colour 0, as AtlasPlayerViewModel draws it.
        /// </summary>
        public BritezaAtlasColor AccessHighlightColor
        {
            // GetHighlightColor gives null when the current access method has no colour, and that
            // is read as ARGB 0.
            get => new BritezaAtlasColor(_settings.GetHighlightColor()?.ARGB ?? 0);
            // The helper is built from the settings on each write and decides which user setting
            // holds the colour; the engine's ARGB value is passed through unchanged.
            set => new AccessMethodHelper.HighlightPropertyHelper(_settings).HighlightColor = new BritezaColor(value.ARGB);
        }

        /// <summary>
        /// The highlight type of the user's access method. Fill reads as None, as AtlasPlayerViewModel
        /// draws it; the engine's Zoom is not written (the app's zoom is ScanningZoom).
        /// </summary>
        public BritezaAtlasHighlightStyle AccessHighlightStyle
        {
            // ToEngine turns Outline, Overlay and Invert into the engine's values, and any other
            // type, Fill among them, into None.
            get => ToEngine(_settings.GetHighlightType());
            set
            {
                // ToApp gives null for Zoom and any unlisted style; that value is dropped. The
                // engine's None does map to the app's None.
                AccessMethodHighlightType? highlightType = ToApp(value);
                if (highlightType.HasValue)
                {
                    // Written through the same helper as the colour, so the type goes to the
                    // setting of the current access method.
                    new AccessMethodHelper.HighlightPropertyHelper(_settings).HighlightType = highlightType.Value;
                }
            }
        }

        /// <summary>
        /// The scanning switches; SwitchHotKey has the engine's order.
        /// </summary>
        public BritezaAtlasSwitchHotKey AccessSwitch1Key
        {
            // A plain numeric cast both ways: it works only while the two enums give the same
            // number to the same key.
            get => (BritezaAtlasSwitchHotKey)_settings.ScanningSwitch1Input;
            set
            {
                _settings.ScanningSwitch1Input = (SwitchHotKey)value;
                _settings.Save();
            }
        }

        public BritezaAtlasSwitchHotKey AccessSwitch2Key
        {
            get => (BritezaAtlasSwitchHotKey)_settings.ScanningSwitch2Input;
            set
            {
                _settings.ScanningSwitch2Input = (SwitchHotKey)value;
                _settings.Save();
            }
        }

        /// <summary>
        /// Engine-only; this setting is not stored in the user's settings.
        /// </summary>
        public bool SpeakAudioCue { get; set; }

        public int TouchEnterHoldTime
        {
            get => _settings.TouchEnterHoldTime;
            set
            {
                _settings.TouchEnterHoldTime = value;
                _settings.Save();
            }
        }

        public int TouchEnterReleaseTime
        {
            get => _settings.TouchEnterReleaseTime;
            set
            {
                _settings.TouchEnterReleaseTime = value;
                _settings.Save();
            }
        }

        public int TouchExitHoldTime
        {
            get => _settings.TouchExitHoldTime;
            set
            {
                _settings.TouchExitHoldTime = value;
                _settings.Save();
            }
        }

        public int TouchExitReleaseTime
        {
            get => _settings.TouchExitReleaseTime;
            set
            {
                _settings.TouchExitReleaseTime = value;
                _settings.Save();
            }
        }

        public int MousePauseDwellTime
        {
            get => _settings.MouseDwellDwellTime;
            set
            {
                _settings.MouseDwellDwellTime = value;
                _settings.Save();
            }
        }

        public BritezaAtlasMousePauseSelectType MousePauseSelectionType
        {
            // Only the app's Switch reads as ExternalSwitch; Dwell and any other value read as
            // Pause.
            get => _settings.MouseDwellSelectType == MouseDwellSelectType.Switch ? BritezaAtlasMousePauseSelectType.ExternalSwitch : BritezaAtlasMousePauseSelectType.Pause;
            set
            {
                // Anything but ExternalSwitch, Pause included, is stored as Dwell.
                _settings.MouseDwellSelectType = value == BritezaAtlasMousePauseSelectType.ExternalSwitch ? MouseDwellSelectType.Switch : MouseDwellSelectType.Dwell;
                _settings.Save();
            }
        }

        public int ScanningHoldTime
        {
            get => _settings.ScanningHoldTime;
            set
            {
                _settings.ScanningHoldTime = value;
                _settings.Save();
            }
        }

        public int ScanningReleaseTime
        {
            get => _settings.ScanningReleaseTime;
            set
            {
                _settings.ScanningReleaseTime = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// The app's one-switch and inverse scans have no engine type and read as Autoscan, which is
        /// what the engine makes of a scan type it does not know.
        /// </summary>
        public BritezaAtlasScanType ScanningScanType
        {
            // For example, an app OneSwitch scan reads as Autoscan.
            get => _settings.ScanningScanType == ScanType.TwoSwitch ? BritezaAtlasScanType.TwoSwitch : BritezaAtlasScanType.Autoscan;
            set
            {
                // Anything but TwoSwitch is stored as AutoScan, so if the engine writes back the
                // Autoscan it read for a one-switch user, the user's scan type becomes AutoScan.
                _settings.ScanningScanType = value == BritezaAtlasScanType.TwoSwitch ? ScanType.TwoSwitch : ScanType.AutoScan;
                _settings.Save();
            }
        }

        public BritezaAtlasScanPattern ScanningScanPattern
        {
            // RowColumn is the fallback both ways, so any pattern not listed reads and writes as
            // RowColumn.
            get => ToEngine(_settings.ScanningScanPattern);
            set
            {
                _settings.ScanningScanPattern = ToApp(value);
                _settings.Save();
            }
        }

        /// <summary>
        /// Milliseconds on both sides.
        /// </summary>
        public int ScanningAutoScanSpeed
        {
            // Passed through unconverted, since both sides count the same unit.
            get => _settings.ScanningAutoscanMoveTime;
            set
            {
                _settings.ScanningAutoscanMoveTime = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// ScanPasses counts from Infinite (0), which the engine also reads as scanning on and on.
        /// </summary>
        public int ScanningNumPasses
        {
            // The enum's number is the pass count, for example 3 passes is 3. A cast of any int to
            // ScanPasses succeeds even when no member has that number.
            get => (int)_settings.ScanningScanPasses;
            set
            {
                _settings.ScanningScanPasses = (ScanPasses)value;
                _settings.Save();
            }
        }

        public bool ScanningZoom
        {
            get => _settings.ScanningZoom;
            set
            {
                _settings.ScanningZoom = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// The engine's InputMethodScanning defaults; the app's Stop after a pass has no engine
        /// counterpart.
        /// </summary>
        public BritezaAtlasScanMenuLayout ScanningMenuLayout { get; set; } = BritezaAtlasScanMenuLayout.Up;

        public BritezaAtlasScanAction ScanningPostPassAction { get; set; } = BritezaAtlasScanAction.Up;

        /// <summary>
        /// The order of the checks matters. The access method check comes first and returns,
        /// because a new method changes which user settings hold the highlight. The highlight names
        /// are read from a helper made for the current method, and EngineNames handles everything
        /// else.
        /// </summary>
        void OnUserSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UserSettings.AccessMethodType))
            {
                // Switching access method can change all three engine values at once, so all three
                // are raised even if the colour and type stay the same.
                RaisePropertyChanged(nameof(InputMethodType));
                RaisePropertyChanged(nameof(AccessHighlightColor));
                RaisePropertyChanged(nameof(AccessHighlightStyle));
                return;
            }

            // A new helper is made on each event so its property names follow whatever access
            // method is current now.
            var highlight = new AccessMethodHelper.HighlightPropertyHelper(_settings);
            if (e.PropertyName == highlight.HighlightColorProperty)
            {
                RaisePropertyChanged(nameof(AccessHighlightColor));
            }
            else if (e.PropertyName == highlight.HighlightTypeProperty)
            {
                RaisePropertyChanged(nameof(AccessHighlightStyle));
            }
            else if (e.PropertyName != null && EngineNames.TryGetValue(e.PropertyName, out string engineName))
            {
                // For example, a change to ScanningAutoscanMoveTime is raised as
                // ScanningAutoScanSpeed.
                RaisePropertyChanged(engineName);
            }
        }

        void RaisePropertyChanged(string propertyName)
        {
            // When no one is subscribed, nothing happens. Otherwise the handlers run on the same
            // call that delivered the user-setting change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This switch and ToApp below are exact inverses for their five listed pairs; any other
        /// app method has no engine counterpart.
        /// </summary>
        static BritezaAtlasInputMethodType ToEngine(AccessMethodType accessMethodType)
        {
            switch (accessMethodType)
            {
                case AccessMethodType.TouchEnter:
                    return BritezaAtlasInputMethodType.TouchEnter;
                case AccessMethodType.TouchExit:
                    return BritezaAtlasInputMethodType.TouchExit;
                case AccessMethodType.Scanning:
                    return BritezaAtlasInputMethodType.Scanning;
                case AccessMethodType.MouseDwell:
                    return BritezaAtlasInputMethodType.MousePause;
                case AccessMethodType.GazeSelection:
                    return BritezaAtlasInputMethodType.GazeInteraction;
                default:
                    return BritezaAtlasInputMethodType.Null;
            }
        }

        /// <summary>
        /// A null result tells the InputMethodType setter to leave the user's method unchanged.
        /// </summary>
        static AccessMethodType? ToApp(BritezaAtlasInputMethodType inputMethodType)
        {
            switch (inputMethodType)
            {
                case BritezaAtlasInputMethodType.TouchEnter:
                    return AccessMethodType.TouchEnter;
                case BritezaAtlasInputMethodType.TouchExit:
                    return AccessMethodType.TouchExit;
                case BritezaAtlasInputMethodType.Scanning:
                    return AccessMethodType.Scanning;
                case BritezaAtlasInputMethodType.MousePause:
                    return AccessMethodType.MouseDwell;
                case BritezaAtlasInputMethodType.GazeInteraction:
                    return AccessMethodType.GazeSelection;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Used only for reading; None and every unlisted app type fall to the engine's None.
        /// </summary>
        static BritezaAtlasHighlightStyle ToEngine(AccessMethodHighlightType highlightType)
        {
            switch (highlightType)
            {
                case AccessMethodHighlightType.Outline:
                    return BritezaAtlasHighlightStyle.Outline;
                case AccessMethodHighlightType.Overlay:
                    return BritezaAtlasHighlightStyle.Overlay;
                case AccessMethodHighlightType.Invert:
                    return BritezaAtlasHighlightStyle.Invert;
                default:
                    return BritezaAtlasHighlightStyle.None;
            }
        }

        /// <summary>
        /// Unlike the reverse conversion, None is listed explicitly, so choosing None in the engine
        /// clears the user's highlight type.
        /// </summary>
        static AccessMethodHighlightType? ToApp(BritezaAtlasHighlightStyle highlightStyle)
        {
            switch (highlightStyle)
            {
                case BritezaAtlasHighlightStyle.None:
                    return AccessMethodHighlightType.None;
                case BritezaAtlasHighlightStyle.Outline:
                    return AccessMethodHighlightType.Outline;
                case BritezaAtlasHighlightStyle.Overlay:
                    return AccessMethodHighlightType.Overlay;
                case BritezaAtlasHighlightStyle.Invert:
                    return AccessMethodHighlightType.Invert;
                default:
                    return null;
            }
        }

        /// <summary>
        /// ColumnRow and Linear map by name; every other value, RowColumn included, becomes
        /// RowColumn.
        /// </summary>
        static BritezaAtlasScanPattern ToEngine(ScanPattern scanPattern)
        {
            switch (scanPattern)
            {
                case ScanPattern.ColumnRow:
                    return BritezaAtlasScanPattern.ColumnRow;
                case ScanPattern.Linear:
                    return BritezaAtlasScanPattern.Linear;
                default:
                    return BritezaAtlasScanPattern.RowColumn;
            }
        }

        /// <summary>
        /// This mirrors ToEngine, so a round trip keeps ColumnRow, Linear and RowColumn and turns
        /// any other pattern into RowColumn.
        /// </summary>
        static ScanPattern ToApp(BritezaAtlasScanPattern scanPattern)
        {
            switch (scanPattern)
            {
                case BritezaAtlasScanPattern.ColumnRow:
                    return ScanPattern.ColumnRow;
                case BritezaAtlasScanPattern.Linear:
                    return ScanPattern.Linear;
                default:
                    return ScanPattern.RowColumn;
            }
        }
    }
}
