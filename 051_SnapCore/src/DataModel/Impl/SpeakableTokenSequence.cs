/*
 * Turns a sequence of sentence tokens into SSML with one sentence element per token. Each
 * speakable token carries a mark named by its index, and GetRangeInTextForSsmlMarker parses that
 * index back into the token's text range so speech progress can be mapped onto the text. The
 * Factory is the only way to build one, and it takes the language model from the first token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Snap.Core.LanguageModel;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.DataModel.Impl
{
    public class SpeakableTokenSequence : WordReplacementTokenSequence, ISpeakable, ISasSpeakable
    {
        private string _ssml;

        private SpeakableTokenSequence(ILanguageModel languageModel, IReadOnlyList<SentenceToken> sentenceTokens, Func<IWordReplacerContext, string> pronunciationReplaceFunc, string voiceLocale, int contextOffset) : base(languageModel, sentenceTokens, pronunciationReplaceFunc)
        {
            Key = DateTime.Now.Ticks;
            VoiceLocale = voiceLocale;
            // Stored as given and not used in SSML generation or marker lookup.
            VisibleTextContextOffset = contextOffset;
        }

        public int VisibleTextContextOffset { get; private set; }
        private string VoiceLocale { get; }
        public long Key { get; }
        public string Ssml => _ssml ?? (_ssml = GenerateSsml(this));

        public Tuple<int, int> GetRangeInTextForSsmlMarker(string marker)
        {
            // A marker that is not an integer, or that falls outside 0 to Count-1, gives the empty
            // range (0,0).
            if (int.TryParse(marker, out var result) && result >= 0 && result < Count)
            {
                var rangeForToken = GetRangeInTextForTokenAtIndex(result);
                return new Tuple<int, int>(rangeForToken.Location, rangeForToken.Length);
            }

            return new Tuple<int, int>(0, 0);
        }
        
        public static SpeakableTokenSequence Factory(IReadOnlyList<SentenceToken> sentenceTokens, int contextOffset, Func<IWordReplacerContext, string> pronunciationReplaceFunc, string voiceLocale)
        {
            // An empty token list yields null instead of a sequence, because there is no first
            // token to supply a language model.
            if (sentenceTokens.Count == 0)
            {
                return null;
            }
            return new SpeakableTokenSequence(sentenceTokens.First().LanguageModel, sentenceTokens, pronunciationReplaceFunc, voiceLocale, contextOffset);
        }

        static string GenerateSsml(SpeakableTokenSequence speakableTokenSequence)
        {
            var ns = (XNamespace)"http://www.w3.org/2001/10/synthesis";
            var speak = new XElement(ns + "speak");
            speak.Add(new XAttribute("version", "1.0"));
            speak.Add(new XAttribute(XNamespace.Xml + "lang", string.IsNullOrEmpty(speakableTokenSequence.VoiceLocale)?speakableTokenSequence.LanguageModel.Name:speakableTokenSequence.VoiceLocale));

            for (int i=0; i<speakableTokenSequence.Count; i++)
            {
                var token = speakableTokenSequence[i];
                var m = token.Text;
                var s = new XElement(ns + "s", token.Text);
                // Tokens that are empty or all punctuation get no mark, so their index never comes
                // back as a marker. For example, tokens "Hi", ",", "there" carry marks 0 and 2
                // only.
                if (m.Cast<char>().Any(c => !char.IsPunctuation(c)))
                {
                    s.Add(new XElement(ns + "mark", new XAttribute("name", i)));    
                }
                speak.Add(s);
            }
            return speak.ToString();
        }
    }
}
