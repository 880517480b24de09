/*
 * Wraps one replaced text token as speech input and builds its SSML once, on first request. A mark
 * named 0 is added only when the text has at least one non-punctuation character, and any marker
 * maps back to the whole text.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Snap.Core.LanguageModel;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.DataModel.Impl
{
    public class SpeakableToken : ReplacedToken, ISpeakable, ISasSpeakable
    {
        private string _ssml;
        
        public SpeakableToken(string text, BritezaRange<int> contextRange, ILanguageModel languageModel, string voiceLocale) : base(text, contextRange)
        {
            // The key is the construction time in ticks, so two tokens built within the same tick
            // share it.
            Key = DateTime.Now.Ticks;
            LanguageModel = languageModel;
            VoiceLocale = voiceLocale;
        }

        public ILanguageModel LanguageModel { get; }
        private string VoiceLocale { get; }
        public long Key { get; }

        public string Ssml => _ssml ?? (_ssml = GenerateSsml());

        public Tuple<int, int> GetRangeInTextForSsmlMarker(string marker)
        {
            // The marker is ignored: the range is always the whole text, from 0 to its length.
            return new Tuple<int, int>(0, Text.Length);
        }

        string GenerateSsml()
        {
            var ns = (XNamespace)"http://www.w3.org/2001/10/synthesis";
            var speak = new XElement(ns + "speak");
            speak.Add(new XAttribute("version", "1.0"));
            // VoiceLocale is used when set; a null or empty locale falls back to the language
            // model's name.
            speak.Add(new XAttribute(XNamespace.Xml + "lang", string.IsNullOrEmpty(VoiceLocale)?LanguageModel.Name:VoiceLocale));
            var s = new XElement(ns + "s", Text);
            if (Text.Cast<char>().Any(c => !char.IsPunctuation(c)))
            {
                s.Add(new XElement(ns + "mark", new XAttribute("name", 0)));    
            }
            
            speak.Add(s);
            
            return speak.ToString();
        }
    }
}
