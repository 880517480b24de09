using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The user settings the engine reads while it runs: the input method, the audio cue and how
    /// spoken text is highlighted. LoadSettings reads them in again.
    /// </summary>
    public interface ISettingsCache
    {
        InputMethodType InputMethodType { get; set; }
        bool SpeakAudioCue { get; set; }
        TTSHighlightType TextHighlightType { get; set; }
        TTSRangeHighlightType TextHighlightStyle1 { get; set; }
        TTSRangeHighlightType TextHighlightStyle2 { get; set; }
        Color TextHighlightColor1 { get; set; }
        Color TextHighlightColor2 { get; set; }

        /// <summary>
        /// The unit design mode shows positions and sizes in.
        /// </summary>
        UnitType UnitType { get; }

        void LoadSettings();
    }
}
