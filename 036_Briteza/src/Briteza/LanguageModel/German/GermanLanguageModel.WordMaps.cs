using System.Collections.Generic;
using System.Globalization;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel
    {
        /// <summary>
        /// Personal pronouns as subjects, matched whatever their case, to the person and number a
        /// verb takes after them ("VP" + value is the present tense subclass). "sie" is read as
        /// "Sie" or the plural "sie", which take the same verb form, not as the singular "sie".
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> PronounSubjectMap = new Dictionary<string, string>(new BasicTokenizer.IgnoreCaseEqualityComparer(new CultureInfo("de")))
        {
            {"ich", "1S"},
            {"du", "2S"},
            {"er", "3S"},
            {"es", "3S"},
            {"wir", "1P"},
            {"ihr", "2P"},
            {"sie", "3P"}
        };

        /// <summary>
        /// Other words that stand as a subject, with the same values as PronounSubjectMap.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> SubjectMap = new Dictionary<string, string>(new BasicTokenizer.IgnoreCaseEqualityComparer(new CultureInfo("de")))
        {
            {"man", "3S"},
            {"jemand", "3S"},
            {"niemand", "3S"},
            {"alle", "3P"},
            {"beide", "3P"}
        };

        /// <summary>
        /// Tagger tags (the HDT tags of PosTaggerPosClassNameMap) of personal pronouns, nouns and
        /// names, with the same values as PronounSubjectMap.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> TagSubjectMap = new Dictionary<string, string>
        {
            {"PPER:1S", "1S"},
            {"PPER:2S", "2S"},
            {"PPER:3S", "3S"},
            {"PPER:1P", "1P"},
            {"PPER:2P", "2P"},
            {"PPER:3P", "3P"},
            {"NN:S", "3S"},
            {"NN:P", "3P"},
            {"NE:S", "3S"},
            {"NE:P", "3P"}
        };

        /// <summary>
        /// Verb lemmas that follow a form of "sein" as an infinitive ("ich bin einkaufen") rather
        /// than as a past participle.
        /// </summary>
        private static readonly IWordSet SpecialSeinFollowers = new WordSet
        {
            "arbeiten", "baden", "einkaufen", "essen", "schwimmen", "spazieren", "tanzen", "wandern"
        };

        /// <summary>
        /// Lexicon classes of a first word after which the verb comes before its subject ("heute
        /// gehen wir").
        /// </summary>
        private static readonly IWordSet AllowedPosBeforeVerbSubjectAgreement = new WordSet { "ADV" };

        /// <summary>
        /// Question words, lower case, after which the verb comes before its subject.
        /// </summary>
        private static readonly IWordSet InterrogativePronouns = new WordSet
        {
            "wer", "wen", "wem", "was", "wie", "wo", "wann", "warum", "wieso", "weshalb", "woher", "wohin", "welche", "welcher", "welches"
        };

        /// <summary>
        /// Words that complete a question word before the verb ("wie lange bist du").
        /// </summary>
        private static readonly IWordSet InterrogativePronounFollowers = new WordSet
        {
            "viel", "viele", "lange", "oft", "weit", "spät"
        };

        /// <summary>
        /// The first modifier key gives the umlauts and "ß".
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> Modifier1Map = new Dictionary<string, string>
        {
            {"a", "ä"},
            {"o", "ö"},
            {"u", "ü"},
            {"s", "ß"},
            {"A", "Ä"},
            {"O", "Ö"},
            {"U", "Ü"}
        };

        /// <summary>
        /// Words whose predicted part of speech is fixed here instead of taken from the lexicon.
        /// No word is fixed yet, so the lexicon decides for all of them.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> PredictedTagOverrideMap = new Dictionary<string, string>();
    }
}
