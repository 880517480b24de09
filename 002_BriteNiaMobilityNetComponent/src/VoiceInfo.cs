/*
 * Holds one voice's properties as read by TTSEnumerator.Enumerate from its .inf file. DataPath
 * points at the voice's .ini file, and DemoText is loaded from the file named by its TXT entry.
 */
using System;

namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// Informations obtained for a specified voice (VOI)
    /// </summary>
    public class VoiceInfo
    {
        public VoiceAge Age { get; internal set; }
        public int CharSet { get; internal set; }
        public int CodePage { get; internal set; }
        public string DataVersion { get; internal set; } = "";
        /// <summary>
        /// In Hz, expanded from the kHz code in the file. It is 22050 when the code is not
        /// recognised and 0 when the file has no freq key.
        /// </summary>
        public int Frequency { get; internal set; }
        public VoiceGender Gender { get; internal set; }
        public string IsoCode { get; internal set; } = "";
        public string Language { get; internal set; } = "";
        public int LangUID { get; internal set; }
        public int SubLangUID { get; internal set; }
        /// <summary>
        /// Key in the enumerator's sorted list, filled from the lower-case name key. It is distinct
        /// from VoiceName, which comes from NAME.
        /// </summary>
        public string Name { get; internal set; } = "";
        public int Pitch { get; internal set; }
        public string Speaker { get; internal set; } = "";
        /// <summary>
        /// Stays 180 when the .inf has no speed key; a speed value that fails to parse gives 0.
        /// </summary>
        public int Speed { get; internal set; } = 180;
        public VoiceSynth Synth { get; internal set; }
        public int Type { get; internal set; }
        public string Version { get; internal set; } = "";
        public string VoiceName { get; internal set; } = "";
        public string VerName { get; internal set; } = "";
        public string DemoText { get; internal set; } = "";
        public string DataPath { get; set; } = "";
        internal uint licUID { get; set; }
        internal uint licPassword { get; set; }
        internal string licLicense { get; set; } = "";
    }
}
