// Plain stand-in for the SAPI COM interop assembly (Interop.SpeechLib): declarations the callers use; the COM objects exist only on Windows.
namespace Interop.SpeechLib
{
    public interface SpVoice
    {
        SpObjectToken Voice { get; set; }

        SpeechVoiceEvents EventInterests { get; set; }

        int Rate { get; set; }

        int Speak(string text, SpeechVoiceSpeakFlags flags);
    }
}
