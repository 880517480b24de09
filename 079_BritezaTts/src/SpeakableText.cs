using System;
using System.Security;

namespace Briteza.Tts
{
    /// <summary>
    /// A plain text in one language. Without a key the creation time in ticks is used.
    /// </summary>
    public class SpeakableText : ISpeakable
    {
        private readonly string _locale;

        public SpeakableText(string text, string locale, long? key = null)
        {
            Text = text;
            _locale = locale;
            Key = key ?? DateTime.Now.Ticks;
        }

        public string Text { get; }

        public long Key { get; }

        /// <summary>
        /// The text escaped in one speak element, e.g. "a&lt;b" in en-US gives
        /// &lt;speak version="1.0" xmlns="http://www.w3.org/2001/10/synthesis" xml:lang="en-US"&gt;a&amp;lt;b&lt;/speak&gt;.
        /// </summary>
        public string Ssml => $"<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"{SecurityElement.Escape(_locale ?? string.Empty)}\">{SecurityElement.Escape(Text ?? string.Empty)}</speak>";

        /// <summary>
        /// The SSML holds no marks, so every marker stands for the whole text.
        /// </summary>
        public Tuple<int, int> GetRangeInTextForSsmlMarker(string marker)
        {
            return new Tuple<int, int>(0, Text?.Length ?? 0);
        }
    }
}
