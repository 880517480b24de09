/*
 * Describes a voice: display name, language, version, tag array, and enum age and gender. In
 * AdapterVoiceAge, Unknown sits at 4, so Twenties through SixtyPlus are 5 to 7.
 */
using System;

namespace Snap.Windows.Adapter.Contracts.Tts
{
    public enum AdapterVoiceAge
    {
        Child,
        Teen,
        Adult,
        Senior,
        Unknown,
        Twenties,
        Thirties,
        SixtyPlus,
    }

    public enum AdapterVoiceGender
    {
        Female,
        Male,
        Unknown
    }

    public struct AdapterTtsVoiceInfo
    {
        public string DisplayName { get; set; }
        public string Language { get; set; }
        public AdapterVoiceAge Age { get; set; }
        public AdapterVoiceGender Gender { get; set; }
        public string Version { get; set; }
        public string[] Tag { get; set; }
    }
}
