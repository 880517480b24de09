using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel
    {
        private partial class GermanInflectionPredictor
        {
            /// <summary>
            /// Fixed to the "de" culture, whatever culture the model was built with.
            /// </summary>
            private static readonly TextInfo GermanTextInfo = new CultureInfo("de").TextInfo;

            /// <summary>
            /// Lemmas of the modal verbs, which are followed by an infinitive.
            /// </summary>
            private static readonly IWordSet ModalVerbs = new WordSet { "dürfen", "können", "mögen", "müssen", "sollen", "wollen" };

            private static readonly IWordSet Conjunctions = new WordSet { "und", "oder", "aber", "denn", "sondern" };

            /// <summary>
            /// Dative pronouns, which the tagger tags like subject pronouns. "ihr" is left out as it
            /// is also the subject "ihr".
            /// </summary>
            private static readonly IWordSet IndirectObjectPronouns = new WordSet { "mir", "dir", "ihm", "uns", "euch", "ihnen" };

            /// <summary>
            /// The inseparable prefixes among GermanTokenizer.VerbPrefixes, typed as a word of their
            /// own before the verb they join.
            /// </summary>
            private static readonly IWordSet InseparablePrefixes = new WordSet { "be", "ent", "ver", "zer" };

            /// <summary>
            /// Two nouns, names or personal pronouns joined by "und" make a plural subject.
            /// </summary>
            private static readonly IReadOnlyList<TrailingContextMatcher> PluralSubjectMatchers = new List<TrailingContextMatcher>
            {
                new TrailingContextMatcher(GermanToLower)
                {
                    {"^(NN|NE|PPER)", null},
                    {null, "^und$"},
                    {"^(NN|NE|PPER)", null}
                }
            };

            private readonly GermanLanguageModel _germanLanguageModel;

            public GermanInflectionPredictor(GermanLanguageModel germanLanguageModel)
            {
                _germanLanguageModel = germanLanguageModel;
            }

            private static string GermanToLower(string s)
            {
                return GermanTextInfo.ToLower(s);
            }

            /// <summary>
            /// Looks the token up as TryFactoryLastWordSubjectVerbInflector does: the pronoun map by
            /// text, then the subject map by text, then the tag map.
            /// </summary>
            private static bool IsInSubjectMaps(ITaggedToken token, out string subject)
            {
                return PronounSubjectMap.TryGetValue(token.Text, out subject) ||
                       SubjectMap.TryGetValue(token.Text, out subject) ||
                       TagSubjectMap.TryGetValue(token.Tag, out subject);
            }

            private static bool IsInseparablePrefix(ITaggedToken token)
            {
                return InseparablePrefixes.Contains(GermanToLower(token.Text));
            }
        }
    }
}
