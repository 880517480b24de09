using System;
using System.Collections.Generic;
using System.Threading;

namespace Briteza.Tts.Welderia
{
    /// <summary>
    /// Credentials handed to IWelderiaSdkMethods.Initialize when the engine is built.
    /// </summary>
    public struct WelderiaLicense
    {
        public uint UserId { get; set; }
        public uint Password { get; set; }
        public string? License { get; set; }
    }

    /// <summary>
    /// The Welderia engine, registered under its own type so it can be told from the other
    /// engines.
    /// </summary>
    public interface IWelderiaEngine : ITtsEngine
    {
    }

    public interface IWelderiaSdkVoice: ITtsAudioFormatProvider, IDisposable
    {
        bool Synthesize(string text, float speed, float pitch, float volume, CancellationToken cancellationToken);
        /// <summary>
        /// Returns false when synthesis has no more audio. The engine converts marker sample
        /// indexes to time with AudioFormat.SampleRate.
        /// </summary>
        bool TryGetAudioData(out byte[] data, out IReadOnlyList<(int sampleIndex, int textOffset, int textLength)>? markers);
    }

    /// <summary>
    /// Interface that welderia sdk exposes
    /// </summary>
    public interface IWelderiaSdkMethods
    {
        string Version { get; }

        void Initialize(uint userId, uint password, string? license);
        IEnumerable<string> EnumerateVoices(string directory);
        string GetVoiceLanguage(string uid);
        string GetVoiceFriendlyName(string uid);
        string GetVoiceVersion(string uid);
        string GetVoicePreviewText(string uid);
        /// <summary>
        /// The engine treats the directory of this path as the voice's data folder.
        /// </summary>
        string GetVoiceDataLocation(string uid);
        VoiceGender GetVoiceGender(string uid);
        VoiceAge GetVoiceAge(string uid);
        VoiceQuality GetVoiceQuality(string uid);
        IWelderiaSdkVoice? LoadVoice(string uid);
    }
}
