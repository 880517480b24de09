/*
 * Plain-text speakable item whose key is taken from the local clock's tick count at construction;
 * SSML text and SSML marker ranges are not supported and throw NotSupportedException.
 */
using System;
using Briteza.Tts;

namespace Snap.Windows.Adapter.Server.Utilities
{
    public class AppTtsSpeakable : ISpeakable
    {
        public AppTtsSpeakable()
        {
            Key = DateTime.Now.Ticks;
        }

        public string Ssml => throw new NotSupportedException();

        public Tuple<int, int> GetRangeInTextForSsmlMarker(string marker)
        {
            throw new NotSupportedException();
        }

        public string Text { get; set; }

        public long Key { get; }
    }
}
