/*
 * Picks, from the tokens typed so far, the verb inflectors that suit the next German word.
 * GetPredictedInflectors runs a fixed series of TryFactory methods, chosen by the model key, and
 * yields one inflector from each factory whose pattern matches, so a single context can yield
 * several. Each factory tests the ends or the start of the token list against subject maps,
 * haben/sein form sets, modal verbs, verb tags (a tag starting with "V") or plural-subject
 * matchers. On a match it returns an InlineAnonymousInflector for "VERB" whose local Inflect
 * function calls DictionaryInflect with a fixed or derived subclass. Inflect returns the word on
 * success and null otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.German
{
    /// <summary>
    /// German language model.
    /// </summary>
    public partial class GermanLanguageModel : global::Briteza.LanguageModel.Core.Impl.LanguageModel
    {
        #region GermanInflectionPredictor
        /// <summary>
        /// Provides methods for obtaining sets of German-specific syntactic inflectors given an incomplete input.
        /// </summary>
        private partial class GermanInflectionPredictor
        {
            /// <summary>
            /// Scans the end of <paramref name="precedingContextTokens"/> and returns a corresponding <see cref="IEnumerable{T}"/> of <see cref="IInflector"/>.
            /// Depending on <paramref name="modelKey"/>, dynamically builds a list of predicted inflectors.
            /// </summary>
            /// <param name="precedingContextTokens">The incomplete token stream.</param>
            /// <param name="modelKey">A key for specifying which model version is in use.</param>
            /// <returns>An enumerable containing predicted inflectors for the provided <paramref name="precedingContextTokens"/>.</returns>
            public IEnumerable<IInflector> GetPredictedInflectors(IReadOnlyList<ITaggedToken> precedingContextTokens, int modelKey)
            {
                // The method is an iterator, so this check and every factory run only when the
                // caller enumerates the result. An empty context yields no inflectors, which also
                // keeps the factories from indexing Count - 1 on an empty list.
                if (precedingContextTokens.Count < 1)
                    yield break;

                // Only key 1 takes the LM1 factories. Any other value, including 0 or a negative
                // one, takes the second set, which has no modal-verb factory. Within each set the
                // factories run in the order written, so results appear in that order.
                if (modelKey == 1)
                {
                    // The out variable is reused by every later factory call. Each call assigns it
                    // before its yield, so a failed factory never leaks the previous inflector.
                    if (TryFactoryLM1LastWordModalVerbInflector(precedingContextTokens, out var inflector))
                        yield return inflector;

                    if (TryFactoryLM1PluralSubjectVerbInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLM1LastWordHabenInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLM1LastWordSeinInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLM1LastWordVerbInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLM1LastWordSubjectVerbInflector(precedingContextTokens, out inflector))
                        yield return inflector;
                }
                else
                {
                    // These factories use the same try pattern as the LM1 ones, but with the
                    // plural-subject check first and no modal-verb step.
                    if (TryFactoryPluralSubjectVerbInflector(precedingContextTokens, out var inflector))
                        yield return inflector;

                    if (TryFactoryLastWordHabenInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLastWordSeinInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLastWordVerbInflector(precedingContextTokens, out inflector))
                        yield return inflector;

                    if (TryFactoryLastWordSubjectVerbInflector(precedingContextTokens, out inflector))
                        yield return inflector;
                }
            }

            /// <summary>
            /// Matches contexts that start with a subject followed by a modal verb, with no
            /// verb-tagged token after them. For example, [subject, modal, object] yields an
            /// inflector that asks for subclass "VV".
            /// </summary>
            private bool TryFactoryLM1LastWordModalVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                // At least three tokens are required. The pattern reads only tokens 0 and 1, from
                // the start of the context rather than its end, and needs something typed after
                // them.
                if (precedingContextTokens.Count > 2)
                {
                    var token = precedingContextTokens[0];
                    // Lemmatize returns candidate pairs. Only the first candidate's Item1 (the
                    // lemma) is checked, and a word with no candidates gives null.
                    var lemma = _germanLanguageModel.Lexicon.Lemmatize(precedingContextTokens[1].Text).FirstOrDefault()?.Item1;

                    if (IsInSubjectMaps(token, out var _) && ModalVerbs.Contains(lemma))
                    {
                        // Skip(2) checks every token after the subject and modal. Any tag starting
                        // with "V" there means the sentence already has its verb, so no inflector
                        // is offered.
                        if (!precedingContextTokens.Skip(2).Any(t => t.Tag.StartsWith("V")))
                        {
                            WordToken Inflect(WordToken wordToken)
                            {
                                // The true argument is passed by every Inflect in this class. A
                                // failed DictionaryInflect makes the delegate return null instead
                                // of the unchanged word.
                                if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VV"), true))
                                {
                                    return wordToken;
                                }

                                return null;
                            }

                            // The inflector applies only to "VERB" candidates, and Inflect is run
                            // against each word the caller offers it.
                            inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                            return true;
                        }
                    }
                }

                inflector = null;
                return false;
            }

            /// <summary>
            /// Builds a subject-agreement inflector. The subject is the last token, or the token
            /// before it when the last token is an inseparable prefix. The subject key found by
            /// IsInSubjectMaps becomes part of the requested subclass.
            /// </summary>
            private bool TryFactoryLM1LastWordSubjectVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                string subject;
                var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];
                // This is null for a one-token context. The conditions below test it for null
                // before using it as a subject.
                var secondToLastToken = precedingContextTokens.Count > 1 ? precedingContextTokens[precedingContextTokens.Count - 2] : null;

                // This scans the whole context, lowercased with GermanToLower, against
                // Conjunctions. It only matters in the third alternative of the condition below.
                var precedingHasConjunction = precedingContextTokens.Any(t => Conjunctions.Contains(GermanToLower(t.Text)));
                var lastTokenIsSeparablePrefx = IsInseparablePrefix(lastToken);

                // Indirect-object pronouns in last position are excluded first. The &&
                // short-circuits stop at the first alternative that succeeds, so subject holds the
                // key from that successful IsInSubjectMaps call.
                if (!IndirectObjectPronouns.Contains(GermanToLower(lastToken.Text)) &&
                    (
                        (!lastTokenIsSeparablePrefx && IsInSubjectMaps(lastToken, out subject)) ||
                        (lastTokenIsSeparablePrefx && secondToLastToken != null && IsInSubjectMaps(secondToLastToken, out subject)) ||
                        (precedingHasConjunction && lastTokenIsSeparablePrefx && secondToLastToken != null && IsInSubjectMaps(secondToLastToken, out subject))
                    )
                )
                {
                    // The token before the last is tested both by tag and by lemma. With a single
                    // token, secondToLastToken is null and the ?. operator passes null to
                    // Lemmatize.
                    var lemma = _germanLanguageModel.Lexicon.Lemmatize(secondToLastToken?.Text).FirstOrDefault()?.Item1;
                    // The inflector is refused when the token before the last already has a tag
                    // starting with "V" or lemmatizes to a modal verb. In those cases the next
                    // word is not the finite verb that agrees with the subject.
                    if (!(secondToLastToken != null && secondToLastToken.Tag.StartsWith("V") || ModalVerbs.Contains(lemma)))
                    {
                        // Inflect captures subject. For the typed word "waren" the prefix is "VS",
                        // otherwise "VP", so subject key K gives "VSK" or "VPK". The check is on
                        // the word being inflected, not on the context.
                        WordToken Inflect(WordToken wordToken)
                        {
                            //special inflection case for 'waren' for plural agreement
                            var subclassApendix = wordToken.NormalizedKeyText.Equals("waren") ? "VS" : "VP";

                            if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subclassApendix + subject), true))
                            {
                                return wordToken;
                            }

                            return null;
                        }

                        // The returned inflector keeps the captured subject, so it reflects the
                        // context at the time the factory ran.
                        inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                        return true;
                    }
                }

                inflector = null;
                return false;
            }

            /// <summary>
            /// Offers subclass "VT" after a haben form in four shapes, tried in order with the
            /// first match returning. The shapes are: a haben form last; a haben form then a
            /// subject last; a subject then a haben form at the start; and a question-like opening
            /// of three or four tokens followed by a haben form and a subject.
            /// </summary>
            private bool TryFactoryLM1LastWordHabenInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];

                // The last token is lowercased with GermanToLower before the HabenForms lookup, so
                // a capitalised haben form at sentence start still matches.
                if (_germanLanguageModel.HabenForms.Contains(GermanToLower(lastToken.Text)))
                {
                    WordToken Inflect(WordToken wordToken)
                    {
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VT"), true))
                        {
                            return wordToken;
                        }

                        return null;
                    }

                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                    return true;
                }

                if (precedingContextTokens.Count >= 2)
                {
                    var precedingToken = precedingContextTokens[precedingContextTokens.Count - 2];

                    // This is the inverted order, a haben form followed by a subject as the last
                    // two tokens.
                    if (IsInSubjectMaps(lastToken, out var _) && _germanLanguageModel.HabenForms.Contains(GermanToLower(precedingToken.Text)))
                    {
                        // When Count is 2, Skip(2) is empty and the check always passes. With more
                        // tokens it looks at index 2 onward, which in this branch includes the
                        // final subject token.
                        if (!precedingContextTokens.Skip(2).Any(t => t.Tag.StartsWith("V")))
                        {
                            WordToken Inflect(WordToken wordToken)
                            {
                                if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VT"), true))
                                {
                                    return wordToken;
                                }

                                return null;
                            }

                            inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                            return true;
                        }
                    }

                    if (precedingContextTokens.Count > 2)
                    {
                        // This covers a subject and haben form at the start of a longer context,
                        // with later tokens free of verbs. It is reached only when the
                        // end-of-context shapes above did not match.
                        if (IsInSubjectMaps(precedingContextTokens[0], out _) && _germanLanguageModel.HabenForms.Contains(GermanToLower(precedingContextTokens[1].Text)))
                        {
                            if (!precedingContextTokens.Skip(2).Any(t => t.Tag.StartsWith("V")))
                            {
                                WordToken Inflect(WordToken wordToken)
                                {
                                    if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VT"), true))
                                    {
                                        return wordToken;
                                    }

                                    return null;
                                }

                                inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                                return true;
                            }
                        }

                        if (precedingContextTokens.Count > 3)
                        {
                            // && binds tighter than ||, so two shapes are accepted. The first is
                            // (allowed part of speech or interrogative pronoun) at 0, a haben form
                            // at 1 and a subject at 2. The second is an interrogative at 0, an
                            // allowed follower at 1, a haben form at 2 and a subject at 3. Item2
                            // of the first lemma candidate is what is compared with
                            // AllowedPosBeforeVerbSubjectAgreement.
                            if ((AllowedPosBeforeVerbSubjectAgreement.Contains(_germanLanguageModel.Lexicon.Lemmatize(precedingContextTokens[0].Text).FirstOrDefault()?.Item2) ||
                                InterrogativePronouns.Contains(GermanToLower(precedingContextTokens[0].Text))) && 
                                _germanLanguageModel.HabenForms.Contains(GermanToLower(precedingContextTokens[1].Text)) && 
                                IsInSubjectMaps(precedingContextTokens[2], out _) ||
                                InterrogativePronouns.Contains(GermanToLower(precedingContextTokens[0].Text)) && 
                                InterrogativePronounFollowers.Contains(GermanToLower(precedingContextTokens[1].Text)) && 
                                _germanLanguageModel.HabenForms.Contains(GermanToLower(precedingContextTokens[2].Text)) && 
                                IsInSubjectMaps(precedingContextTokens[3], out _))
                            {
                                // Skip(3) starts after the three-token shape. For the four-token
                                // shape it still includes the subject at index 3, so a verb tag
                                // there also blocks the inflector.
                                if (!precedingContextTokens.Skip(3).Any(t => t.Tag.StartsWith("V")))
                                {
                                    WordToken Inflect(WordToken wordToken)
                                    {
                                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VT"), true))
                                        {
                                            return wordToken;
                                        }

                                        return null;
                                    }

                                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                                    return true;
                                }
                            }
                        }
                    }
                }

                inflector = null;
                return false;
            }

            /// <summary>
            /// This mirrors the haben factory for sein forms, adding a check for a particle after
            /// the sein form. The subclass depends on the candidate verb: lemmas in
            /// LM1SpecialSeinFollowers get "VT" and others get "VV". When the matched sein form is
            /// "waren", "VV" is forced.
            /// </summary>
            private bool TryFactoryLM1LastWordSeinInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                // A new set is built on every call. Lookups against it use lastToken.Text without
                // GermanToLower, unlike the sein-form checks.
                IWordSet pastParticiplesToCheck = new WordSet
                {
                    "auf", "ab", "an", "aus", "hinter", "über", "um", "unter", "vor", "vorbei", "vorher", "zurück", "an",
                    "be", "ent", "ver", "zer"
                };
                var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];
                var secondToLastToken = precedingContextTokens.Count > 1 ? precedingContextTokens[precedingContextTokens.Count - 2] : null;

                // This is the simplest shape, with a sein form as the last token. The Inflect
                // below closes over lastToken to apply the "waren" override.
                if (_germanLanguageModel.SeinForms.Contains(GermanToLower(lastToken.Text)))
                {
                    WordToken Inflect(WordToken wordToken)
                    {
                        // The word must have a VERB lexeme. Otherwise there is no lemma to
                        // classify, and the delegate returns null without trying to inflect.
                        var verbLemma = wordToken.GetLexeme("VERB", true)?.Lemma;

                        if (verbLemma == null)
                            return null;

                        // For example, a candidate whose verb lemma is in LM1SpecialSeinFollowers
                        // gets "VT", unless the context sein form is "waren".
                        var subclass = _germanLanguageModel.LM1SpecialSeinFollowers.Contains(verbLemma) ? "VT" : "VV";

                        //special inflection case for 'waren'
                        if (GermanToLower(lastToken.Text) == "waren")
                        {
                            // This override comes after the lemma test, so "waren" yields "VV"
                            // even for lemmas in LM1SpecialSeinFollowers.
                            subclass = "VV";
                        }

                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subclass), true))
                        {
                            return wordToken;
                        }

                        return null;
                    }

                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                    return true;
                }

                // This matches a sein form followed by one of the particles above as the last
                // token. The "waren" test then reads the sein form at the second-to-last position.
                if (secondToLastToken != null && pastParticiplesToCheck.Contains(lastToken.Text) && _germanLanguageModel.SeinForms.Contains(GermanToLower(secondToLastToken.Text)))
                {
                    WordToken Inflect(WordToken wordToken)
                    {
                        var verbLemma = wordToken.GetLexeme("VERB", true)?.Lemma;

                        if (verbLemma == null)
                            return null;

                        var subclass = _germanLanguageModel.LM1SpecialSeinFollowers.Contains(verbLemma) ? "VT" : "VV";

                        //special inflection case for 'waren'
                        if (GermanToLower(secondToLastToken.Text) == "waren")
                        {
                            subclass = "VV";
                        }

                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subclass), true))
                        {
                            return wordToken;
                        }

                        return null;
                    }

                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                    return true;
                }

                // When Count is at least 2, secondToLastToken is non-null, so the lookups below
                // cannot receive a null token.
                if (precedingContextTokens.Count >= 2)
                {
                    // This matches a sein form followed by a subject as the final pair, the same
                    // inverted order used for haben.
                    if (IsInSubjectMaps(lastToken, out var _) && _germanLanguageModel.SeinForms.Contains(GermanToLower(secondToLastToken.Text)))
                    {
                        if (!precedingContextTokens.Skip(2).Any(t => t.Tag.StartsWith("V")))
                        {
                            WordToken Inflect(WordToken wordToken)
                            {
                                var verbLemma = wordToken.GetLexeme("VERB", true)?.Lemma;

                                if (verbLemma == null)
                                    return null;

                                var subclass = _germanLanguageModel.LM1SpecialSeinFollowers.Contains(verbLemma) ? "VT" : "VV";

                                //special inflection case for 'waren'
                                if (GermanToLower(secondToLastToken.Text) == "waren")
                                {
                                    subclass = "VV";
                                }

                                if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subclass), true))
                                {
                                    return wordToken;
                                }

                                return null;
                            }

                            inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                            return true;
                        }
                    }

                    if (precedingContextTokens.Count > 2)
                    {
                        // This matches a subject and sein form at the start, with no verb-tagged
                        // token from index 2 onward. Its Inflect reads token 1 for the "waren"
                        // override.
                        if (IsInSubjectMaps(precedingContextTokens[0], out _) && _germanLanguageModel.SeinForms.Contains(GermanToLower(precedingContextTokens[1].Text)))
                        {
                            if (!precedingContextTokens.Skip(2).Any(t => t.Tag.StartsWith("V")))
                            {
                                WordToken Inflect(WordToken wordToken)
                                {
                                    var verbLemma = wordToken.GetLexeme("VERB", true)?.Lemma;

                                    if (verbLemma == null)
                                        return null;

                                    var subclass = _germanLanguageModel.LM1SpecialSeinFollowers.Contains(verbLemma) ? "VT" : "VV";

                                    //special inflection case for 'waren'
                                    if (GermanToLower(precedingContextTokens[1].Text) == "waren")
                                    {
                                        subclass = "VV";
                                    }

                                    if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subclass), true))
                                    {
                                        return wordToken;
                                    }

                                    return null;
                                }

                                inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                                return true;
                            }
                        }

                        //Models the 'wer sind wir geworden' pattern
                        if (precedingContextTokens.Count > 3)
                        {
                            var firstToken = precedingContextTokens[0];
                            var secondToken = precedingContextTokens[1];

                            // The precedence here is the same as in the haben version, so there
                            // are two alternatives. Both lambdas capture secondToken, and that
                            // token is the one checked for "waren" below.
                            if ((AllowedPosBeforeVerbSubjectAgreement.Contains(_germanLanguageModel.Lexicon.Lemmatize(firstToken.Text).FirstOrDefault()?.Item2) ||
                                InterrogativePronouns.Contains(GermanToLower(firstToken.Text))) && 
                                _germanLanguageModel.SeinForms.Contains(GermanToLower(secondToken.Text)) && 
                                IsInSubjectMaps(precedingContextTokens[2], out var _) ||
                                InterrogativePronouns.Contains(GermanToLower(firstToken.Text)) && 
                                InterrogativePronounFollowers.Contains(GermanToLower(secondToken.Text)) && 
                                _germanLanguageModel.SeinForms.Contains(GermanToLower(precedingContextTokens[2].Text)) && 
                                IsInSubjectMaps(precedingContextTokens[3], out _))
                            {
                                if (!precedingContextTokens.Skip(3).Any(t => t.Tag.StartsWith("V")))
                                {
                                    WordToken Inflect(WordToken wordToken)
                                    {
                                        var verbLemma = wordToken.GetLexeme("VERB", true)?.Lemma;

                                        if (verbLemma == null)
                                            return null;

                                        var subclass = _germanLanguageModel.LM1SpecialSeinFollowers.Contains(verbLemma) ? "VT" : "VV";

                                        //special inflection case for 'waren'
                                        if (GermanToLower(secondToken.Text) == "waren")
                                        {
                                            subclass = "VV";
                                        }

                                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", subclass), true))
                                        {
                                            return wordToken;
                                        }

                                        return null;
                                    }

                                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                                    return true;
                                }
                            }
                        }
                    }
                }

                inflector = null;
                return false;
            }

            /// <summary>
            /// Follows a verb-tagged last token with a "VV" request. Last tokens that
            /// IsInseparablePrefix accepts are left to the subject-verb factory.
            /// </summary>
            private bool TryFactoryLM1LastWordVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                var lastToken = precedingContextTokens[precedingContextTokens.Count - 1];

                if (lastToken.Tag.StartsWith("V") && !IsInseparablePrefix(lastToken))
                {
                    WordToken Inflect(WordToken wordToken)
                    {
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VV"), true))
                        {
                            return wordToken;
                        }

                        return null;
                    }

                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                    return true;
                }

                inflector = null;
                return false;
            }

            /// <summary>
            /// Returns a "VP3P" inflector when any matcher in PluralSubjectMatchers accepts the
            /// whole context.
            /// </summary>
            private bool TryFactoryLM1PluralSubjectVerbInflector(IReadOnlyList<ITaggedToken> precedingContextTokens, out IInflector inflector)
            {
                // IsMatch binds the context so that it can be passed as a method group to Any. Any
                // stops at the first matcher that accepts.
                bool IsMatch(TrailingContextMatcher matcher) => matcher.IsMatch(precedingContextTokens);

                if (PluralSubjectMatchers.Any(IsMatch))
                {
                    WordToken Inflect(WordToken wordToken)
                    {
                        // The subclass is fixed and does not depend on which matcher succeeded or
                        // on the word being inflected.
                        if (wordToken.DictionaryInflect(new PosSubclassImpl("VERB", "VP3P"), true))
                        {
                            return wordToken;
                        }

                        return null;
                    }

                    inflector = new InlineAnonymousInflector(_germanLanguageModel, new[] { "VERB" }, Inflect);
                    return true;
                }

                inflector = null;
                return false;
            }
        }
        #endregion
    }
}
