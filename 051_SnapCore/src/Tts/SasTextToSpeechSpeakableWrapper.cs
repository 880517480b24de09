/*
 * Adapts an ISpeakable to ISasSpeakable by forwarding Ssml, Text, Key and marker-range lookups
 * unchanged to the wrapped instance. Because the wrapper also implements ISpeakable, code that
 * receives it as ISasSpeakable can cast it back and read Text.
 */
using System;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SasTextToSpeechSpeakableWrapper : ISpeakable, ISasSpeakable
    {
        private readonly ISpeakable _wrappedSpeakable;

        public SasTextToSpeechSpeakableWrapper(ISpeakable wrappedSpeakable)
        {
            _wrappedSpeakable = wrappedSpeakable;
        }

        public string Ssml => _wrappedSpeakable.Ssml;

        public string Text => _wrappedSpeakable.Text;

        public long Key => _wrappedSpeakable.Key;

        public Tuple<int, int> GetRangeInTextForSsmlMarker(string marker)
        {
            return _wrappedSpeakable.GetRangeInTextForSsmlMarker(marker);
        }
    }
}
