namespace PelteMex.Rubicon.TTS
{
    /// <summary>
    /// The platform's text-to-speech. Speech and audio cues have each their own voice, rate and
    /// volume. The callback gets the utterance's events: Start, each Word with its offset in the
    /// spoken text, and End. Halt, Pause and Resume act on whatever is being spoken.
    /// </summary>
    public interface ITextToSpeechService
    {
        void Speak(string text, TextToSpeechCallback callback);
        void SpeakAudioCue(string text, TextToSpeechCallback callback);
        void Halt();
        void Pause();
        void Resume();

        string TextToSpeechVoice { get; set; }
        int TextToSpeechRate { get; set; }
        int TextToSpeechVolume { get; set; }
        string AudioCueVoice { get; set; }
        int AudioCueRate { get; set; }
        int AudioCueVolume { get; set; }
    }

    /// <summary>
    /// Receives one event of the utterance of speechText, with the service's tag.
    /// </summary>
    public delegate void TextToSpeechCallback(string speechText, ReadTextEvent readTextEvent, object tag);
}
