namespace Briteza.Tts
{
    /// <summary>
    /// Receives the events of an utterance, with the tag given to ITtsVoice.Speak.
    /// </summary>
    public delegate void SpeechDelegate(ISpeakable speakable, ReadTextEvent readTextEvent, object tag);
}
