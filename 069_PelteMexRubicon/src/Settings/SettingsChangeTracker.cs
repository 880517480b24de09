/*
 * Reacts to user-setting change messages by pushing the new values into live application objects.
 * After construction, TrackSettingsChanges subscribes the tracker to a provider's SettingChanged
 * source. Each message reloads the settings cache and then checks the changed keys group by group.
 * Language keys re-resolve the display and search languages, symbol keys refresh symbol
 * preferences, and OS-prefixed audio and speech keys go to the sound manager. Highlight keys go to
 * the settings cache, and the input method goes to both the cache and the input manager. Scanning
 * keys reload input settings, and grid and ruler keys reload design preferences and repaint. The
 * groups are checked independently, so one message can trigger several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.Hardware;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using Common.NetStandard;

namespace PelteMex.Rubicon.Settings
{
    public class SettingsChangeTracker : IWeakMessageHandler<UserSettingsChangedMessage>
    {
        private readonly IAppMngr _appMngr;
        private readonly DesignManager _designManager;

        private readonly InputManager _inputManager;
        /// <summary>
        /// Keys whose change makes the input manager reload its settings. Only their presence is
        /// checked; their values are not read here.
        /// </summary>
        private string[] ScanningSettings = new[] { "HighlightColor", "HighlightStyle", "TouchEnterHoldTime", "TouchEnterReleaseTime", "TouchExitHoldTime", 
            "ScanningZoom", "ScanningUpALevel", "ScanningPattern", "ScanningNumPasses", "ScanningSpeedMSec", "MousePauseSelectType", "MousePauseHoldTime",
            "ScanType", "ScanningMenuLayout", "ScanningPostPassAction", "ScanMsgWnd", "ScanButtonNoAction", "ScanButtonNoLabel",
            "ScanningDelayMSec", "ScanAfterSel", "ScanAfterPage", "ScanAfterSpeak", "ScanFromLast", "Switch1Key", "Switch2Key" };
        public SettingsChangeTracker(IAppMngr appMngr, DesignManager designManager)
        {
            _appMngr = appMngr;
            _designManager = designManager;
            // Taken from the factory once at construction rather than passed in, so this tracker
            // keeps whichever instance was returned then.
            _inputManager = InputManagerFactory.Instance();
        }

        public void TrackSettingsChanges(IUserSettingsProvider settingsProvider)
        {
            // Must be called before any change is handled; Handle is an explicit interface member
            // and runs only through this source.
            settingsProvider.SettingChanged.Subscribe(this);
        }

        void IWeakMessageHandler<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            // Reloads first, so the cache holds the stored values before the fields below are
            // overwritten from the message.
            _appMngr.SettingsCache.LoadSettings();
            var changes = message.Changes;

            if (changes.ContainsAnyKey("SearchLanguage", "Line1Language", "Line2Language"))
            {
                UpdateSearchLanguages();
            }

            if (changes.ContainsAnyKey("SymbolLibrarySettings", "SymbolOrderFamilies", "SymbolOrderForm",
                "SymbolOrderGender", "SymbolOrderSkin", "SymbolOrderAge", "SymbolMaturityFilter"))
            {
                LWDataManager.LanguageManager.UpdateSymbolPreferences();
            }

            // Maturity starts as Child and is passed by ref, so MaturityFilter is assigned only
            // when TryGetEnum reports success. SymbolMaturityFilter also matched the block above,
            // so UpdateSymbolPreferences runs before the new filter is assigned.
            var maturity = MaturityFilterEnum.Child;
            if (changes.TryGetEnum("SymbolMaturityFilter", MaturityFilterEnum.Child, ref maturity))
            {
                LWDataManager.LanguageManager.MaturityFilter = maturity;
            }

            bool monoFlag;
            if (changes.TryGetBoolean("SymbolUseMono", false, out monoFlag))
            {
                LWDataManager.LanguageManager.UseMonoFlag = monoFlag;
            }

            bool speakAudioCue;
            if (changes.TryGetBoolean("SpeakAudioCue", false, out speakAudioCue))
            {
                _appMngr.SettingsCache.SpeakAudioCue = speakAudioCue;
            }

            int newAudioCueVolume;
            // Audio and speech keys are stored per OS. The key read is the current OS value's
            // ToString() followed directly by AudioCueVolume, with no separator.
            if (changes.TryGetInteger(GetOSSettingKey("AudioCueVolume"), 100, out newAudioCueVolume))
            {
                _appMngr.SoundManager.AudioCueVolume = newAudioCueVolume;
            }

            int newAudioCueRate;
            if (changes.TryGetInteger(GetOSSettingKey("AudioCueRate"), 0, out newAudioCueRate))
            {
                _appMngr.SoundManager.AudioCueRate = newAudioCueRate;
            }

            string newAudioCueVoice;
            if (changes.TryGetString(GetOSSettingKey("AudioCueVoice"), null, out newAudioCueVoice))
            {
                _appMngr.SoundManager.AudioCueVoice = newAudioCueVoice;
            }
            
            int newSpeechRate;
            if (changes.TryGetInteger(GetOSSettingKey("SpeechRate"), 0, out newSpeechRate))
            {
                _appMngr.SoundManager.TTSRate = newSpeechRate;
            }

            string newSpeechVoice;
            if (changes.TryGetString(GetOSSettingKey("SpeechVoice"), null, out newSpeechVoice))
            {
                _appMngr.SoundManager.TTSVoice = newSpeechVoice;
            }

            int newSpeechVolume;
            if (changes.TryGetInteger(GetOSSettingKey("SpeechVolume"), 100, out newSpeechVolume))
            {
                _appMngr.SoundManager.TTSVolume = newSpeechVolume;
            }           

            // New values for text highlighting on message window
            string newTextHighlightType;
            // Enum.Parse throws ArgumentException when the string names no TTSHighlightType
            // member. The exception leaves this handler, so the settings after it in this method
            // are not applied for that message, unlike InputMethod below, which falls back
            // instead.
            if (changes.TryGetString("TextHighlightType", TTSHighlightType.ParagraphYellow.ToString(), out newTextHighlightType))
            {
                _appMngr.SettingsCache.TextHighlightType = (TTSHighlightType)Enum.Parse(typeof(TTSHighlightType), newTextHighlightType);
            }

            string newTextHighlightStyle1;
            if (changes.TryGetString("TextHighlightStyle1", PelteMex.Core.TTSRangeHighlightType.YellowWord.ToString(), out newTextHighlightStyle1))
            {
                _appMngr.SettingsCache.TextHighlightStyle1 = (TTSRangeHighlightType)Enum.Parse(typeof(TTSRangeHighlightType), newTextHighlightStyle1);
            }

            string newTextHighlightColor1;
            string newTextHighlightStyle2;
            string newTextHighlightColor2;
            // When FromColorString yields null, color 1 falls back to Red; color 2 below falls
            // back to White.
            if (changes.TryGetString("TextHighlightColor1", "#FFE50000", out newTextHighlightColor1))
            {
                var hightlightColor1 = ColorConverter.FromColorString(newTextHighlightColor1);
                _appMngr.SettingsCache.TextHighlightColor1 = hightlightColor1 ?? System.Drawing.Color.Red;
            }

            if (changes.TryGetString("TextHighlightStyle2", PelteMex.Core.TTSRangeHighlightType.NoWordHighilght.ToString(), out newTextHighlightStyle2))
            {
                _appMngr.SettingsCache.TextHighlightStyle2 = (TTSRangeHighlightType)Enum.Parse(typeof(TTSRangeHighlightType), newTextHighlightStyle2);
            }

            if (changes.TryGetString("TextHighlightColor2", "#FF000000", out newTextHighlightColor2))
            {
                var hightlightColor2 = ColorConverter.FromColorString(newTextHighlightColor2);
                _appMngr.SettingsCache.TextHighlightColor2 = hightlightColor2 ?? System.Drawing.Color.White;

            }

            string newInputMethodString;
            if (changes.TryGetString("InputMethod", null, out newInputMethodString))
            {
                InputMethodType newInputMethod;
                // An unparsable value falls back to Touch instead of throwing. That fallback is
                // both stored in the cache and applied to the input manager.
                if (!Enum.TryParse(newInputMethodString, out newInputMethod))
                {
                    newInputMethod = InputMethodType.Touch;
                }

                _appMngr.SettingsCache.InputMethodType = newInputMethod;

                TryUpdateInputMethod(newInputMethod);
            }

            // Scanning keys only trigger a reload; any InputMethod change in the same message has
            // already been applied above.
            if (changes.ContainsAnyKey(ScanningSettings))
            {
                ReloadInputMethodSettings();
            }

            if (changes.ContainsAnyKey("GridVisible", "GridSpacing", "SnapToGrid", "SpraySpacing", "ShowRulers", "DisplayUnits"))
            {
                // Preferences are reloaded before invalidating, so the repaint that follows sees
                // the new grid and ruler values.
                _designManager.LoadPrefsFromSettings();
                _designManager.InvalidateOpenWindows();
            }
        }

        private void UpdateSearchLanguages()
        {
            // Reads stored values from LWDataManager.Settings rather than from the message, so all
            // three are resolved even if only one changed.
            var line1Language = CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line1Language"));
            var line2Language = CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line2Language"));
            var searchLanguage = CultureBoss.GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("SearchLanguage"));

            // BR24976 - The check box settings for language display should be listening to CultureBoss.Line1Language/CultureBoss.Line2Language.
            //           The logic that is displayed in that dialog is checking Line1Language and Line2Language in the settings manager (if Line1Language
            //           is null, but Line2Language is a valid language, Line2Language will be picked up as Line1Language). Since this dialog resides in
            //           the application manager which can not reference CultureBoss directly the settings manager logic was duplicated here.
            if (line1Language == null)
            {
                // Example: with Line1Language unset and Line2Language set, the Line2 language
                // moves to Line1 and Line2 becomes null. If both are unset, both stay null.
                if (line2Language != null)
                {
                    line1Language = line2Language;
                    line2Language = null;
                }
            }
            
            if (searchLanguage == null)
            {
                // Falls back to the Line1 language after that promotion, else to
                // CultureBoss.CurrentLanguage.
                searchLanguage = (line1Language == null) ? CultureBoss.CurrentLanguage : line1Language;
            }

            // Only when at least one of the three differs are they assigned and UpdateLanguage
            // called, so a message that changes nothing effective causes no language reload.
            if (line1Language != CultureBoss.Line1Language
                || line2Language != CultureBoss.Line2Language
                || searchLanguage != CultureBoss.SearchLanguage)
            {
                //Update
                CultureBoss.Line1Language = line1Language;
                CultureBoss.Line2Language = line2Language;
                CultureBoss.SearchLanguage = searchLanguage;
                LWDataManager.LanguageManager.UpdateLanguage();
            }
        }

        private void TryUpdateInputMethod(InputMethodType newInputMethod)
        {
            // Applies to the virtual window in every case; the steps below touch the current
            // window only when it is in Player mode.
            _inputManager.SetVirtualWindowInputMethod(newInputMethod);

            //Make sure the current window is updated immediately, because we might not get an InputModeChanged event if the active player window is fixed-input.
            //  This should only apply if it is a player window
            var curWindow = _appMngr.AppUI.CurrentWindow;

            if (curWindow == null || curWindow.Mode != ApplicationMode.Player)
            {
                return;
            }

            // If the type differs it is assigned. If it already matches, ReloadInputMethod and
            // then ResetInputMethod run instead, in that order.
            if (curWindow.InputType != newInputMethod)
            {
                curWindow.InputType = newInputMethod;
            }
            else
            {
                // updating minidock
                curWindow.ReloadInputMethod();
                curWindow.ResetInputMethod();
            }
        }


        private void ReloadInputMethodSettings()
        {
            _inputManager.ReloadSettings();
        }

        /// <summary>
        /// True when the dictionary holds at least one of the keys. Any stops at the first match,
        /// and an empty key list gives false.
        /// </summary>
        private static bool ContainsAnyKey(IDictionary<string, string> changes, params string[] keys)
        {
            return keys.Any(changes.ContainsKey);
        }

        private string GetOSSettingKey(string settingKey)
        {
            // Joins the current OS value's name and the key with no separator between them.
            return string.Format("{0}{1}", HardwareInformation.Service.CurrentOS.ToString(), settingKey);
        }
    }
}
