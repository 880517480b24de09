/*
 * Builds verb inflectors and a grammar check for German that both depend on the words around a
 * verb. Each TryFactory method of the predictor inspects the tokens before the word being
 * predicted, mostly just the last one. When its condition holds, it returns an inflector for the
 * "VERB" part of speech. That inflector's delegate dictionary-inflects a candidate token into one
 * verb subclass code and returns null when inflection fails. The grammar processor looks at short
 * sentences that end in a subject pronoun and proposes a copy of the preceding verb inflected to
 * agree with it. Every method reads the last element of its list, so each needs at least one
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.German
{
    public partial class GermanLanguageModel : Core.Impl.LanguageModel
    {
        private partial class GermanInflectionPredictor
        {
            /// <summary>
            /// The lookups run in order: the exact text in the pronoun map, then in the general
            /// subject map, then the token's tag. A word-level match therefore wins over a
            /// tag-level one. The subject code found is appended to the verb code, as in "VP" plus
            /// code.
            /// </summary>
            private bool TryFactoryLastWordSubjectVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens,
                out IInflector inflector)
            {
                if (GermanLanguageModel.PronounSubjectMap.TryGetValue(precedingContextTokens[precedingContextTokens.Count - 1].Text, out var subject) ||
                    GermanLanguageModel.SubjectMap.TryGetValue(precedingContextTokens[precedingContextTokens.Count - 1].Text, out subject) ||
                    GermanLanguageModel.TagSubjectMap.TryGetValue(precedingContextTokens[precedingContextTokens.Count - 1].Tag, out subject))
                {
                    Func<WordToken, WordToken> inflectionFunc = wordToken =>
                    {
                        // The lambda captures the subject from the enclosing lookup, and the word
                        // "waren" switches the prefix from "VP" to "VS".
                        var pastPrefix = wordToken.NormalizedKeyText.Equals("waren")
                            ? "VS"
                            : "VP";
                        // The delegate returns the same token it received when DictionaryInflect
                        // succeeds and null otherwise, so null means no inflection applies.
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", pastPrefix + subject), true))
                            return wordToken;
                        return null;
                    };
                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" },
                        inflectionFunc);
                    return true;
                }

                inflector = null;
                return false;
            }

            private bool TryFactoryLastWordHabenInflector(IReadOnlyList<ITaggedToken> precedingContextTokens,
                out IInflector inflector)
            {
                var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];
                // Text is lowered with GermanToLower before the HabenForms lookup, so a
                // capitalised form, such as one at the start of a sentence, still matches.
                if (_germanLanguageModel.HabenForms.Contains(GermanToLower(lastToken.Text)))
                {
                    Func<WordToken, WordToken> inflectionFunc = wordToken =>
                    {
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VT"), true))
                            return wordToken;
                        return null;
                    };
                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" },
                        inflectionFunc);
                    return true;
                }
                inflector = null;
                return false;
            }

            private bool TryFactoryLastWordSeinInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];
                if (_germanLanguageModel.SeinForms.Contains(GermanToLower(lastToken.Text)))
                {
                    Func<WordToken, WordToken> inflectionFunc = wordToken =>
                    {
                        // Without a verb lexeme there is no lemma, and the delegate yields null
                        // before any code is chosen.
                        var lemma = wordToken.GetLexeme("VERB", true)?.Lemma;
                        if (lemma == null)
                            return null;
                        // Lemmas listed in SpecialSeinFollowers get "VV". All others get "VT", the
                        // same code the haben path uses.
                        var pastPrefix = GermanLanguageModel.SpecialSeinFollowers.Contains(lemma)
                            ? "VV"
                            : "VT";
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", pastPrefix), true))
                            return wordToken;
                        return null;
                    };
                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" },
                        inflectionFunc);
                    return true;
                }

                inflector = null;
                return false;
            }

            private bool TryFactoryLastWordVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens,
                out IInflector inflector)
            {
                // Any tag beginning with "V" qualifies, whatever the subject, and the candidate is
                // inflected to "VV".
                if (precedingContextTokens[precedingContextTokens.Count - 1].Tag.StartsWith("V"))
                {
                    Func<WordToken, WordToken> inflectionFunc = wordToken =>
                    {
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VV"), true))
                            return wordToken;
                        return null;
                    };
                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" },
                        inflectionFunc);
                    return true;
                }

                inflector = null;
                return false;
            }

            private bool TryFactoryPluralSubjectVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens,
                out IInflector inflector)
            {
                // Unlike the other factories, the matchers receive the whole context rather than
                // only the last token. One matching matcher is enough, and the verb is inflected
                // to "VP3P".
                if (PluralSubjectMatchers.Any(m => m.IsMatch(precedingContextTokens)))
                {
                    Func<WordToken, WordToken> inflectionFunc = wordToken =>
                    {
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VP3P"), true))
                            return wordToken;
                        return null;
                    };
                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" },
                        inflectionFunc);
                    return true;
                }
                inflector = null;
                return false;
            }
        }

        private partial class GermanGrammarProcessors
        {
            private readonly GermanLanguageModel _germanLanguageModel;

            public GermanGrammarProcessors(GermanLanguageModel germanLanguageModel)
            {
                _germanLanguageModel = germanLanguageModel;
            }

            public IEnumerable<GrammarProcessor> GetGrammarProcessors()
            {
                // Yields exactly one processor, the verb-before-subject check.
                yield return VerbBeforeSubjectGrammarProcessor;
            }

            private IReadOnlyDictionary<WordToken, IReadOnlyList<WordToken>> VerbBeforeSubjectGrammarProcessor(IReadOnlyList<WordToken> sentence)
            {
                // The first word is read before any length check, so the sentence must be
                // non-empty.
                var firstWord = sentence[0].NormalizedText;
                // Accepted shapes are any two words, or three words whose first word has an
                // allowed part of speech or is an interrogative pronoun. A four-word sentence also
                // qualifies when it opens with an interrogative pronoun followed by an allowed
                // follower. Anything else returns null.
                if (sentence.Count != 2)
                {
                    // Only the part of speech of the first lemmatisation is tested, and a word
                    // with no lemmas yields null for that check.
                    if (sentence.Count != 3 || 
                        (!AllowedPosBeforeVerbSubjectAgreement.Contains(_germanLanguageModel.Lexicon.Lemmatize(firstWord).FirstOrDefault()?.Item2) &&
                         !InterrogativePronouns.Contains(firstWord)))
                    {
                        if (sentence.Count != 4 ||
                            !InterrogativePronouns.Contains(firstWord) ||
                            !InterrogativePronounFollowers.Contains(sentence[1].NormalizedText))
                        {
                            return null;
                        }
                    }
                }
                
                // The last word must be a subject pronoun matched by its exact text, and its code
                // picks the agreement form.
                if (!PronounSubjectMap.TryGetValue(sentence[sentence.Count - 1].Text, out var subject))
                    return null;
                var verbToken = sentence[sentence.Count - 2];
                // The verb is always the second-to-last word. It normally must be a verb lemma
                // form, but in four-word sentences any lemmatisation with a tag starting with "V"
                // is also accepted.
                if (!verbToken.IsLemmaForm("VERB", false))
                {
                    if (sentence.Count != 4 ||
                        !_germanLanguageModel.Lexicon.Lemmatize(verbToken.NormalizedText).Select(t => t.Item2)
                            .Distinct().Any(t => t.ToString().StartsWith("V")))
                    {
                        return null;
                    }
                }
                
                // The verb is copied so the original token stays unchanged as the dictionary key.
                // The result of DictionaryInflect is not checked, so the copy may keep its
                // original form.
                var newWe = new WordToken(verbToken);
                newWe.DictionaryInflect(new PosSubclassImpl("VERB", "VP" + subject), true);
                // The copy's first letter is cased to match the original verb, which keeps a
                // sentence-initial capital in two-word sentences.
                newWe.Text = _germanLanguageModel.Tokenizer.MatchFirstCharUpper(newWe.Text, verbToken.Text);
                // The result maps the original verb token to a single-element list holding its
                // proposed replacement.
                return new Dictionary<WordToken, IReadOnlyList<WordToken>>
                {
                    {verbToken, new List<WordToken> {newWe}}
                };
            }
        }
    }
}
