namespace Briteza.Tts
{
    /// <summary>
    /// Binds a speakable, its delegate and tag, so an engine can raise events with the event alone.
    /// A null delegate makes Invoke do nothing.
    /// </summary>
    public class SpeechCallback
    {
        private readonly ISpeakable _speakable;
        private readonly SpeechDelegate _speechDelegate;
        private readonly object _tag;

        public SpeechCallback(ISpeakable speakable, SpeechDelegate speechDelegate, object tag)
        {
            _speakable = speakable;
            _speechDelegate = speechDelegate;
            _tag = tag;
        }

        public ISpeakable Speakable => _speakable;

        public void Invoke(ReadTextEvent readTextEvent)
        {
            _speechDelegate?.Invoke(_speakable, readTextEvent, _tag);
        }
    }
}
