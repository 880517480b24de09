/*
 * Voice description returned by CurrentVoice and GetVoiceDetail, filled by
 * TtsTypes.FactoryVoiceInfo from a native voice record. The setters are internal, so code outside
 * the assembly only reads values. Age, Gender and Synth are converted enums that hold Unknown for
 * unmatched native values; the other members are copied as the native record gives them.
 */
namespace DranoRix.Windows
{
    public class VoiceInfo
    {
        public string VoiceName { get; internal set; }
        
        public string IsoCode { get; internal set; }

        /// <summary>
        /// Filled from the native Age member.
        /// </summary>
        public VoiceAge VoiceAge { get; internal set; }

        public int CharSet { get; internal set; }
        
        public int CodePage { get; internal set; }
        
        public string DataVersion { get; internal set; }
        
        public string DataPath { get; internal set; }
        
        public int Frequency { get; internal set; }

        public VoiceGender Gender { get; internal set; }

        public string Language { get; internal set; }

        public int LangUid { get; internal set; }

        public int SubLangUid { get; internal set; }

        public string Name { get; internal set; }

        public int Pitch { get; internal set; }

        public string Speaker { get; internal set; }

        public int Speed { get; internal set; }

        public string Version { get; internal set; }

        public string VerName { get; internal set; }

        public VoiceSynth Synth { get; internal set; }

        public int Type { get; internal set; }

        public string DemoText { get; internal set; }
    }
}
