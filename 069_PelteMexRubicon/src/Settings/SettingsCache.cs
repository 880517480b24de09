/*
 * Holds the engine's user settings in memory, copied from the shared LWDataManager.Settings store.
 * LoadSettings overwrites every property at once, so changes made through the public setters last
 * only until the next load.
 */
using System;
using System.Drawing;
using ColorConverter = Common.NetStandard.ColorConverter;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Settings
{
    /// <summary>
    /// The user settings the engine reads while it runs, read from LWDataManager.Settings when
    /// the cache is made and again on LoadSettings. A missing or unreadable value takes the same
    /// default SettingsChangeTracker applies for it.
    /// </summary>
    public class SettingsCache : ISettingsCache
    {
        public SettingsCache(IAppMngr appMngr)
        {
            // The cache is filled before the constructor returns, so its properties hold stored
            // values from the first read onward.
            LoadSettings();
        }

        public InputMethodType InputMethodType { get; set; }
        public bool SpeakAudioCue { get; set; }
        public TTSHighlightType TextHighlightType { get; set; }
        public TTSRangeHighlightType TextHighlightStyle1 { get; set; }
        public TTSRangeHighlightType TextHighlightStyle2 { get; set; }
        public Color TextHighlightColor1 { get; set; }
        public Color TextHighlightColor2 { get; set; }
        /// <summary>
        /// Only LoadSettings sets UnitType, and it reads the "DisplayUnits" key rather than a key
        /// named after the property.
        /// </summary>
        public UnitType UnitType { get; private set; }

        public void LoadSettings()
        {
            var settings = LWDataManager.Settings;

            InputMethodType = settings.GetEnum("InputMethod", InputMethodType.Touch);
            SpeakAudioCue = settings.GetBoolean("SpeakAudioCue", false);
            TextHighlightType = settings.GetEnum("TextHighlightType", TTSHighlightType.ParagraphYellow);
            TextHighlightStyle1 = settings.GetEnum("TextHighlightStyle1", TTSRangeHighlightType.YellowWord);
            // A stored string that ColorConverter cannot parse gives null, and the colour then
            // falls back to Color.Red. The second colour falls back to Color.White the same way.
            TextHighlightColor1 = ColorConverter.FromColorString(settings.GetString("TextHighlightColor1", "#FFE50000")) ?? Color.Red;
            TextHighlightStyle2 = settings.GetEnum("TextHighlightStyle2", TTSRangeHighlightType.NoWordHighilght);
            TextHighlightColor2 = ColorConverter.FromColorString(settings.GetString("TextHighlightColor2", "#FF000000")) ?? Color.White;
            UnitType = settings.GetEnum("DisplayUnits", UnitType.Inches);
        }
    }
}
