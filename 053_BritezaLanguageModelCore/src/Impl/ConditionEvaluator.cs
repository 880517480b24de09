/*
 * Evaluates boolean conditions written as text, such as word[-1] is the and pos[0] in {NOUN,
 * VERB}, against a caller-supplied context that answers word, lemma, part-of-speech and word-set
 * queries by bracketed index. The expression is split into one CHAR token per code point, then the
 * staged Lexer folds these into typed tokens. SubstituteContextVariables replaces indexed
 * variables with context values, and ScanningParser reduces the tokens with EvaluatorProductions
 * until one BOOL token should remain. Char tokens and lexed tokens are cached in weak tables keyed
 * by the expression instance, so repeat calls with the same string redo only substitution and
 * reduction. Lexing and reduction errors travel as ParseException, which Evaluate catches and
 * turns into a false return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Briteza.LanguageModel.Core.Impl
{
    /// <summary>
    /// Every instance field is a cache, while the grammar, lexer and tag tables are static, so one
    /// evaluator can serve many contexts and expressions.
    /// </summary>
    public class ConditionEvaluator
    {
        /// <summary>
        /// Supplies the data that indexed variables read. Each AtIndex method receives the integer
        /// written inside the brackets, which ParseIndex accepts with a sign, so word[-1] asks for
        /// index -1.
        /// </summary>
        public interface IEvaluationContext
        {
            /// <summary>
            /// A non-null culture makes is comparisons and set-literal membership case-insensitive
            /// under that culture, and it drives lower(); null falls back to ordinal,
            /// case-sensitive matching.
            /// </summary>
            CultureInfo CultureInfo { get; }

            string GetWordAtIndex(int relativeIndex);

            /// <summary>
            /// Read by ppos[n]. The text becomes a STRING value, so it is tested with is or in,
            /// never treated as a set.
            /// </summary>
            string GetPredictedPosAtIndex(int relativeIndex);

            /// <summary>
            /// Read by lemmas[n], which builds a set from every item, and by lemma[n], which keeps
            /// only the first item, or the empty string when there is none.
            /// </summary>
            IEnumerable<string> GetLemmasAtIndex(int relativeIndex);

            /// <summary>
            /// Read by pos[n]. The items become a SET, so tests use in; there is no rule for a set
            /// with is.
            /// </summary>
            IEnumerable<string> GetPartsOfSpeechAtIndex(int relativeIndex);

            /// <summary>
            /// Looked up by the text written inside wset[...]; that text is taken as a name and is
            /// not parsed as a number.
            /// </summary>
            IWordSet GetNamedWordSet(string name);
        }

        /// <summary>
        /// A shared, stateless context for running an expression without real sentence data: words
        /// echo back as word[n], other lookups return empty results, each word set is a freshly
        /// constructed WordSet, and comparisons use the invariant culture.
        /// </summary>
        public static IEvaluationContext PreflightEvaluationContext { get; } = new PreFlightEvaluationContext();

        /// <summary>
        /// Bundles the evaluator and the per-call context so the static production lambdas can
        /// reach the instance caches and the context data through their second argument.
        /// </summary>
        private class EvaluationDelegate
        {
            public EvaluationDelegate(ConditionEvaluator conditionEvaluator, IEvaluationContext evaluationContext)
            {
                ConditionEvaluator = conditionEvaluator;
                EvaluationContext = evaluationContext;
            }

            public ConditionEvaluator ConditionEvaluator { get; }

            public IEvaluationContext EvaluationContext { get; }
        }

        /// <summary>
        /// Returns true when the expression reduces to exactly one BOOL token, and sets result from
        /// that token. Returns false, with result false, when a ParseException is raised during
        /// lexing, substitution or reduction. Other exception types propagate to the caller.
        /// </summary>
        public bool Evaluate(string expression, IEvaluationContext context, out bool result)
        {
            // The cache is keyed on the string instance, not its contents, so an equal expression
            // held in a different string object is split again. An unpaired surrogate makes
            // char.ConvertToUtf32 throw ArgumentException here, before the try block.
            var charTokens = _charTokens.GetValue(expression, s => GetCharTokens(expression));
            try
            {
                // ToList forces the lazy lexer stages, so lexing errors surface here inside the
                // try. A factory that throws adds no entry, so a malformed expression is lexed
                // again on every call.
                var lexedExpression = _lexedExpressions.GetValue(charTokens, t => Lexer.Parse(charTokens).ToList());

                // Substitution is neither cached nor applied to the cached list, because context
                // values differ per call. Its errors, such as a non-numeric index, are thrown only
                // when parsing enumerates the tokens.
                var substitutedTokens = SubstituteContextVariables(lexedExpression, context);

                var evaluationDelegate = new EvaluationDelegate(this, context);

                var parsedResult =
                    ScanningParser.ParseMore(substitutedTokens, EvaluatorProductions, evaluationDelegate, _ => "---", _ => "---");

                // A leftover operator or an unmatched value leaves more than one token, and a bare
                // string leaves one non-BOOL token; both cases fail. FirstOrDefault lets an empty
                // result raise with a null token.
                if (parsedResult.Count != 1 || !HasTag(parsedResult.First(), BoolTag))
                    throw new ParseException(parsedResult.FirstOrDefault(), "failed to evaluate");

                // BOOL tokens carry their value as the text TRUE or FALSE, so comparing against
                // True recovers the boolean.
                result = parsedResult.First().Text == True;

                return true;
            }
            catch (ParseException exception)
            {
                ParseException.LocateError(charTokens, exception, out var _);
            }

            // This point is reached only from the catch, so result is assigned on every path.
            result = false;
            return false;
        }

        /// <summary>
        /// Keys must stay lower-case: ParseKeywordsAndFunctions lower-cases each word before lookup, which makes
        /// keywords case-insensitive.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> KeywordsAndFunctions =
            new Dictionary<string, string>
            {
                [IsKeyword] = IsTag,
                [AndKeyword] = AndTag,
                [OrKeyword] = OrTag,
                [NotKeyword] = NotTag,
                [InKeyword] = InTag,
                [LowerFunc] = LowerFuncTag
            };

        /// <summary>
        /// Each of these single characters becomes its own token. They are split out before words
        /// form, so a bracket or comma ends a word, as in word[0] or {a,b}.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> SpecialChars =
            new Dictionary<string, string>
            {
                ["("] = OParenTag,
                [")"] = CParenTag,
                ["{"] = OCurlyTag,
                ["}"] = CCurlyTag,
                ["["] = OBrackTag,
                ["]"] = CBrackTag,
                [","] = CommaTag
            };

        /// <summary>
        /// Variable names are matched after ToLowerInvariant, so Word[0] and WORD[0] both work.
        /// Each name must be followed by [index], so these words cannot stand as bare strings.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> IndexedVariables =
            new Dictionary<string, string>
            {
                [WordVar] = WordVarTag,
                [LemmasVar] = LemmasVarTag,
                [LemmaVar] = LemmaVarTag,
                [PosVar] = PosVarTag,
                [PredPosVar] = PredPosVarTag,
                [WSetVar] = WSetVarTag
            };
        /// <summary>
        /// Lets SubstituteContextVariables tell variable tokens from all other tokens with one
        /// lookup.
        /// </summary>
        private static readonly HashSet<string> IndexedVariableTags = new HashSet<string>(IndexedVariables.Values);

        /// <summary>
        /// Reduction rules for ScanningParser. Each lambda checks the tags of a fixed-length token
        /// window and returns a BOOL or STRING token that holds the matched tokens as children, or
        /// null when the window does not match. Negated forms run the positive test and swap TRUE
        /// and FALSE. The word order differs between the two negations: is not, but not in. Example
        /// with an invariant-culture context: Dog in {dog, cat} builds a case-insensitive set,
        /// finds Dog and yields BOOL TRUE, while dog not in {cat} also yields TRUE.
        /// </summary>
        private static readonly IReadOnlyList<ScanningParser.IProduction<EvaluationDelegate>> EvaluatorProductions =
            new List<ScanningParser.IProduction<EvaluationDelegate>>
            {
                // ( booleanValue ) -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, _) =>
                    HasTag(tokens[0], OParenTag) && HasTag(tokens[1], BoolTag) && HasTag(tokens[2], CParenTag) ?
                        new TreeToken(BoolTag, tokens[1].Text, tokens) :
                        null),
                // not booleanValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 2, 0, false, (tokens, _) =>
                    HasTag(tokens[0], NotTag) && HasTag(tokens[1], BoolTag) ?
                        new TreeToken(BoolTag, tokens[1].Text.Equals(True) ? False : True, tokens) :
                        null),
                // stringValue is stringValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], StringTag) && HasTag(tokens[1], IsTag) && HasTag(tokens[2], StringTag) ?
                        new TreeToken(BoolTag,
                            delegates.ConditionEvaluator.StringIsString(tokens[0], tokens[2], delegates.EvaluationContext.CultureInfo) ? True : False, tokens) :
                        null),
                // stringValue is not stringValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 4, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], StringTag) && HasTag(tokens[1], IsTag) && HasTag(tokens[2], NotTag) && HasTag(tokens[3], StringTag) ?
                        new TreeToken(BoolTag,
                            delegates.ConditionEvaluator.StringIsString(tokens[0], tokens[3], delegates.EvaluationContext.CultureInfo) ? False : True, tokens) :
                        null),
                // stringValue in setValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], StringTag) && HasTag(tokens[1], InTag) && HasTag(tokens[2], SetTag) ?
                        new TreeToken(BoolTag,
                            delegates.ConditionEvaluator.StringInSet(tokens[0], tokens[2], delegates.EvaluationContext.CultureInfo) ? True : False, tokens) :
                        null),
                // stringValue not in setValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 4, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], StringTag) && HasTag(tokens[1], NotTag) && HasTag(tokens[2], InTag) && HasTag(tokens[3], SetTag) ?
                        new TreeToken(BoolTag,
                            delegates.ConditionEvaluator.StringInSet(tokens[0], tokens[3], delegates.EvaluationContext.CultureInfo) ? False : True, tokens) :
                        null),
                // stringValue in wordSetValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], StringTag) && HasTag(tokens[1], InTag) && HasTag(tokens[2], WSetTag) ?
                        new TreeToken(BoolTag, delegates.ConditionEvaluator.StringInWSet(tokens[0], tokens[2], delegates.EvaluationContext) ?
                            True : False, tokens) :
                        null),
                // stringValue not in wordSetValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 4, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], StringTag) && HasTag(tokens[1], NotTag) && HasTag(tokens[2], InTag) && HasTag(tokens[3], WSetTag) ?
                        new TreeToken(BoolTag, delegates.ConditionEvaluator.StringInWSet(tokens[0], tokens[3], delegates.EvaluationContext) ?
                            False : True, tokens) :
                        null),
                // setValue in setValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], SetTag) && HasTag(tokens[1], InTag) && HasTag(tokens[2], SetTag) ?
                        new TreeToken(BoolTag,
                            delegates.ConditionEvaluator.SetIntersectsSet(tokens[0], tokens[2], delegates.EvaluationContext.CultureInfo) ?
                                True : False, tokens) :
                        null),
                // setValue not in setValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 4, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], SetTag) && HasTag(tokens[1], NotTag) && HasTag(tokens[2], InTag) && HasTag(tokens[3], SetTag) ?
                        new TreeToken(BoolTag,
                            delegates.ConditionEvaluator.SetIntersectsSet(tokens[0], tokens[3], delegates.EvaluationContext.CultureInfo) ?
                                False : True, tokens) :
                        null),
                // setValue in wordSetValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], SetTag) && HasTag(tokens[1], InTag) && HasTag(tokens[2], WSetTag) ?
                        new TreeToken(BoolTag, delegates.ConditionEvaluator.SetInWordSet(tokens[0], tokens[2], delegates.EvaluationContext) ?
                            True : False, tokens) :
                        null),
                // setValue not in wordSetValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 4, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], SetTag) && HasTag(tokens[1], NotTag) && HasTag(tokens[2], InTag) && HasTag(tokens[3], WSetTag) ?
                        new TreeToken(BoolTag, delegates.ConditionEvaluator.SetInWordSet(tokens[0], tokens[3], delegates.EvaluationContext) ?
                            False : True, tokens) :
                        null),
                // booleanValue and booleanValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, _) =>
                    HasTag(tokens[0], BoolTag) && HasTag(tokens[1], AndTag) && HasTag(tokens[2], BoolTag) ?
                        new TreeToken(BoolTag, tokens[0].Text.Equals(True) && tokens[2].Text.Equals(True) ? True : False, tokens) :
                        null),
                // booleanValue or booleanValue -> booleanValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 3, 0, false, (tokens, _) =>
                    HasTag(tokens[0], BoolTag) && HasTag(tokens[1], OrTag) && HasTag(tokens[2], BoolTag) ?
                        new TreeToken(BoolTag, tokens[0].Text.Equals(True) || tokens[2].Text.Equals(True) ? True : False, tokens) :
                        null),
                // lower(stringValue) -> stringValue
                new ScanningParser.InlineProduction<EvaluationDelegate>(0, 4, 0, false, (tokens, delegates) =>
                    HasTag(tokens[0], LowerFuncTag) && HasTag(tokens[1], OParenTag) && HasTag(tokens[2], StringTag) && HasTag(tokens[3], CParenTag) ?
                        new TreeToken(StringTag, delegates.EvaluationContext.CultureInfo.TextInfo.ToLower(tokens[2].Text), tokens) :
                        null)
            };

        /// <summary>
        /// Membership follows the comparer of the set: culture-aware ignore-case when a culture is
        /// given, ordinal otherwise. A non-SET token gives an empty set, so the result is false.
        /// </summary>
        private bool StringInSet(TreeToken stringToken, TreeToken setToken, CultureInfo cultureInfo = null)
        {
            return GetSet(setToken, cultureInfo).Contains(stringToken.Text);
        }

        /// <summary>
        /// Between two sets, in means they share at least one element, not that the first is a
        /// subset: {a, x} in {a, b} is TRUE. Both sets are built with the same comparer, so
        /// Overlaps compares consistently.
        /// </summary>
        private bool SetIntersectsSet(TreeToken setToken1, TreeToken setToken2, CultureInfo cultureInfo = null)
        {
            var set1 = GetSet(setToken1, cultureInfo);
            var set2 = GetSet(setToken2, cultureInfo);

            return set1.Overlaps(set2);
        }

        private bool StringIsString(TreeToken stringToken1, TreeToken stringToken2, CultureInfo cultureInfo = null)
        {
            // With no culture, this uses exact ordinal equality, which matches the comparer that
            // GetSet uses in the same case.
            if (cultureInfo == null)
                return string.Equals(stringToken1.Text, stringToken2.Text, StringComparison.Ordinal);

            // Reuses the per-culture comparer instance that GetSet also uses as a key for its set
            // caches.
            var comparer = _ignoreCaseEqualityComparers.GetValue(cultureInfo, ci => new IgnoreCaseEqualityComparer(ci));
            return comparer.Equals(stringToken1.Text, stringToken2.Text);
        }

        /// <summary>
        /// Per-comparer caches of built sets. Comparers are cached per culture, so this gives one
        /// set cache per culture, keyed by the SET token instance.
        /// </summary>
        private readonly ConditionalWeakTable<
            ConditionEvaluator.IgnoreCaseEqualityComparer,
            ConditionalWeakTable<TreeToken, HashSet<string>>> _setTables =
            new ConditionalWeakTable<IgnoreCaseEqualityComparer, ConditionalWeakTable<TreeToken, HashSet<string>>>();

        /// <summary>
        /// Sets built with the default ordinal comparer. They are used when no culture is given,
        /// including every call from SetInWordSet.
        /// </summary>
        private readonly
            ConditionalWeakTable<TreeToken, HashSet<string>> _caseSensitiveSets =
            new ConditionalWeakTable<TreeToken, HashSet<string>>();

        /// <summary>
        /// Maps an expression string instance to its CHAR tokens. LocateError finds the failing
        /// position by matching these same instances.
        /// </summary>
        private readonly
            ConditionalWeakTable<string,
                IReadOnlyList<TreeToken>> _charTokens = new ConditionalWeakTable<string, IReadOnlyList<TreeToken>>();

        /// <summary>
        /// One ignore-case comparer per culture, shared by string comparisons and by the set
        /// caches.
        /// </summary>
        private readonly
            ConditionalWeakTable<CultureInfo, IgnoreCaseEqualityComparer> _ignoreCaseEqualityComparers =
            new ConditionalWeakTable<CultureInfo, IgnoreCaseEqualityComparer>();

        /// <summary>
        /// Maps a char-token list to its lexed tokens before context substitution, so the lexer
        /// runs once per expression instance.
        /// </summary>
        private readonly
            ConditionalWeakTable<IReadOnlyList<TreeToken>,
                IReadOnlyList<TreeToken>> _lexedExpressions =
            new ConditionalWeakTable<IReadOnlyList<TreeToken>, IReadOnlyList<TreeToken>>();

        /// <summary>
        /// Collects the STRING children of a SET and skips braces, commas and the variable token
        /// that SubstituteContextVariables puts first. Example: {a, b, a} has the children OCURLY,
        /// a, COMMA, b, COMMA, a, CCURLY and yields the set {a, b}.
        /// </summary>
        private HashSet<string> GetSet(TreeToken setToken, CultureInfo cultureInfo = null)
        {
            if (!HasTag(setToken, SetTag))
                return new HashSet<string>();

            if (cultureInfo == null)
            {
                return _caseSensitiveSets.GetValue(setToken, t => new HashSet<string>(
                    t.Children.Where(c => HasTag(c, StringTag)).Select(c => c.Text)));
            }

            var equalityComparer =
                _ignoreCaseEqualityComparers.GetValue(cultureInfo, ci => new IgnoreCaseEqualityComparer(ci));

            // The outer table picks the cache for this comparer, and the inner table holds the
            // built set per SET token. Lemma and pos sets from substitution are new tokens on each
            // call, so their entries last only as long as those tokens.
            var setTable = _setTables.GetValue(equalityComparer, ec => new ConditionalWeakTable<TreeToken, HashSet<string>>());
            return setTable.GetValue(setToken,
                t => new HashSet<string>(
                    t.Children.Where(c => HasTag(c, StringTag))
                        .Select(c => c.Text), equalityComparer));
        }

        /// <summary>
        /// Matching, including how case is treated, is decided by the IWordSet that the context
        /// returns; the culture is not consulted here.
        /// </summary>
        private bool StringInWSet(TreeToken stringToken, TreeToken wSetToken, IEvaluationContext evaluationContext)
        {
            // The WSET token's text is the name written between the brackets of wset[...].
            var wordSet = evaluationContext.GetNamedWordSet(wSetToken.Text);

            return wordSet.Contains(stringToken.Text);
        }

        private bool SetInWordSet(TreeToken setToken, TreeToken wSetToken, IEvaluationContext evaluationContext)
        {
            var wordSet = evaluationContext.GetNamedWordSet(wSetToken.Text);

            // The set literal is built without a culture, so duplicates are removed ordinally. The
            // result is true as soon as one element is in the word set, and false for a set with
            // no strings.
            return GetSet(setToken).Any(t => wordSet.Contains(t));
        }

        /// <summary>
        /// Compares strings by the culture's ignore-case rules. The hash is taken on the culture's
        /// lower-cased text so that strings differing only in case hash alike, as HashSet needs
        /// from an equality comparer.
        /// </summary>
        private class IgnoreCaseEqualityComparer : IEqualityComparer<string>
        {
            private readonly CultureInfo _cultureInfo;

            public IgnoreCaseEqualityComparer(CultureInfo cultureInfo)
            {
                _cultureInfo = cultureInfo;
            }

            public bool Equals(string x, string y)
            {
                return _cultureInfo.CompareInfo.Compare(x, y, CompareOptions.IgnoreCase) == 0;
            }

            public int GetHashCode(string obj)
            {
                return _cultureInfo.TextInfo.ToLower(obj).GetHashCode();
            }
        }

        /// <summary>
        /// Yields Unicode code points rather than UTF-16 chars, so a character outside the Basic
        /// Multilingual Plane becomes a single token.
        /// </summary>
        private static IEnumerable<int> GetCodePoints(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                // char.ConvertToUtf32 combines a surrogate pair starting at i, and it throws
                // ArgumentException on an unpaired surrogate.
                int codePoint = char.ConvertToUtf32(text, i);

                // A value above 0xFFFF came from two chars, so the low surrogate is skipped.
                // Example: a letter followed by such a pair is three chars and yields two code
                // points.
                if (codePoint > 0xFFFF)
                    i++;

                yield return codePoint;
            }
        }

        /// <summary>
        /// Later tokens keep these CHAR tokens as descendants, so this list is both the lexer's
        /// input and the reference that LocateError walks to find error positions.
        /// </summary>
        private static IReadOnlyList<TreeToken> GetCharTokens(string expression)
        {
            return GetCodePoints(expression)
                .Select(cp => new TreeToken(CharTag, char.ConvertFromUtf32(cp))).ToList();
        }

        /// <summary>
        /// Tags are compared with ==, which compares strings by value.
        /// </summary>
        private static bool HasTag(ITaggedToken token, string tag)
        {
            return token.Tag == tag;
        }

        /// <summary>
        /// Lazy helpers that build child sequences; they read their inputs only when the children
        /// are enumerated.
        /// </summary>
        private static IEnumerable<T> Concat<T>(IEnumerable<T> firstItems, T additionalItem)
        {
            foreach (var item in firstItems)
                yield return item;
            yield return additionalItem;
        }

        private static IEnumerable<T> Concat<T>(T firstItem, IEnumerable<T> additionalItems)
        {
            yield return firstItem;
            foreach (var item in additionalItems)
                yield return item;
        }

        /// <summary>
        /// Used for escape tokens, pairing the backslash with the escaped character.
        /// </summary>
        private static IEnumerable<T> Pair<T>(T item1, T item2)
        {
            yield return item1;
            yield return item2;
        }

        private static IEnumerable<T> Single<T>(T item)
        {
            yield return item;
        }

        /// <summary>
        /// Replaces each indexed-variable token with the value the context gives now and passes
        /// every other token through. This runs lazily on each Evaluate, which keeps context data
        /// out of the cached lexed list.
        /// </summary>
        private IEnumerable<TreeToken> SubstituteContextVariables(IEnumerable<TreeToken> tokens,
            IEvaluationContext context)
        {
            foreach (var token in tokens)
            {
                if (IndexedVariableTags.Contains(token.Tag))
                {
                    switch (token.Tag)
                    {
                        // The string and ppos cases keep the variable's children, so an error
                        // reported on the resulting value still points at the variable in the
                        // text.
                        case WordVarTag:
                            yield return new TreeToken(StringTag, context.GetWordAtIndex(ParseIndex(token)), token.Children);
                            break;
                        // The variable token goes first among the set's children so its characters
                        // stay reachable for error location. GetSet skips it because it is not a
                        // STRING.
                        case LemmasVarTag:
                            yield return new TreeToken(SetTag, Concat(token, context.GetLemmasAtIndex(ParseIndex(token))
                                .Select(l => new TreeToken(StringTag, l))));
                            break;
                        // Only the first lemma is used. With none, the empty string keeps the
                        // value a STRING so comparisons still reduce.
                        case LemmaVarTag:
                            yield return new TreeToken(StringTag, context.GetLemmasAtIndex(ParseIndex(token)).FirstOrDefault() ?? string.Empty, token.Children);
                            break;
                        case PosVarTag:
                            yield return new TreeToken(SetTag, Concat(token,
                                context.GetPartsOfSpeechAtIndex(ParseIndex(token)).Select(pos => new TreeToken(StringTag, pos))));
                            break;
                        case PredPosVarTag:
                            yield return new TreeToken(StringTag, context.GetPredictedPosAtIndex(ParseIndex(token)), token.Children);
                            break;
                        // The token text is the raw bracket content, so wset[nouns] names the set
                        // nouns without going through ParseIndex.
                        case WSetVarTag:
                            yield return new TreeToken(WSetTag, token.Text);
                            break;
                        default:
                            throw new ParseException(token,
                                $"failed to parse indexed variable {string.Concat(token.Leaves().Select(t => t.Text))}");
                    }
                }
                else
                    yield return token;
            }
        }

        /// <summary>
        /// Uses int.TryParse with its default options, which accept a leading sign: word[-1] gives
        /// -1, while word[x] throws.
        /// </summary>
        internal static int ParseIndex(TreeToken token)
        {
            if (!int.TryParse(token.Text, out var result))
                throw new ParseException(token, $"failed to parse index for {string.Concat(token.Leaves().Select(t => t.Text))}");

            return result;
        }

        /// <summary>
        /// Carries the token where lexing or evaluation failed so LocateError can map it back to
        /// the expression text.
        /// </summary>
        private class ParseException : Exception
        {
            public ParseException(TreeToken token, string message) : base(message)
            {
                Token = token;
            }

            public TreeToken Token { get; }

            /// <summary>
            /// Rebuilds the expression text up to and including the last CHAR among the failing
            /// token's Leaves(). It returns true with that prefix, or false with the whole text
            /// when the token is null or no such CHAR is found in the list.
            /// </summary>
            public static bool LocateError(IEnumerable<TreeToken> expressionCharTokens, ParseException exception,
                out string refString)
            {
                var sb = new StringBuilder();
                TreeToken lastChar = null;

                lastChar = exception.Token?.Leaves()?.LastOrDefault(l => l.Tag == CharTag);

                foreach (var textToken in expressionCharTokens)
                {
                    sb.Append(textToken.Text);
                    // The comparison is by reference, so the failing token must descend from this
                    // very list; Evaluate ensures that by lexing the cached char tokens.
                    if (ReferenceEquals(lastChar, textToken))
                    {
                        refString = sb.ToString();
                        return true;
                    }
                }

                refString = sb.ToString();
                return false;
            }
        }

        private class PreFlightEvaluationContext : IEvaluationContext
        {
            public CultureInfo CultureInfo => CultureInfo.InvariantCulture;

            public string GetWordAtIndex(int relativeIndex)
            {
                // Echoing the variable as written gives a non-empty STRING, so is and in tests
                // still reduce to a BOOL.
                return $"{WordVar}[{relativeIndex}]";
            }

            public string GetPredictedPosAtIndex(int relativeIndex)
            {
                return string.Empty;
            }

            public IEnumerable<string> GetPartsOfSpeechAtIndex(int relativeIndex)
            {
                return Enumerable.Empty<string>();
            }

            public IEnumerable<string> GetLemmasAtIndex(int relativeIndex)
            {
                return Enumerable.Empty<string>();
            }

            public IWordSet GetNamedWordSet(string name)
            {
                return new WordSet();
            }
        }

        /// <summary>
        /// Turns CHAR tokens into typed tokens through chained lazy stages. Each stage rewrites one
        /// kind of token, passes the rest through, and builds each new token with its source tokens
        /// as children.
        /// </summary>
        private static class Lexer
        {
            /// <summary>
            /// Stage order matters: escapes first so an escaped quote cannot close a string;
            /// strings before whitespace so spaces inside quotes survive; special characters before
            /// words so "word[0]" splits into four tokens; indexed variables before ParseBareWordsAsStrings turns
            /// remaining words into strings; sets last because they need STRING tokens.
            /// </summary>
            public static IEnumerable<TreeToken> Parse(IEnumerable<TreeToken> characterTokens)
            {
                // Example: word[0] is "big dog" comes out as WORDVAR with text 0, then IS, then
                // STRING with text big dog.
                return ParseSets(ParseBareWordsAsStrings(ParseIndexedVariables(ParseKeywordsAndFunctions(DropWhiteSpace(ParseWords(ParseSpecialChars(ParseWhiteSpace(ParseStrings(ParseEscapes(characterTokens))))))))));
            }

            /// <summary>
            /// A backslash turns the next token into an ECHAR that carries only that character.
            /// Later stages act only on CHAR tokens, so an escaped quote, space or bracket is never
            /// treated as syntax; two backslashes give a literal backslash. Outside a string, an
            /// ECHAR is not joined into a word.
            /// </summary>
            private static IEnumerable<TreeToken> ParseEscapes(IEnumerable<TreeToken> tokens)
            {
                TreeToken escapeChar = null;
                foreach (var token in tokens)
                {
                    if (escapeChar != null)
                    {
                        yield return new TreeToken(ECharTag, token.Text, Pair(escapeChar, token));
                        escapeChar = null;
                    }
                    else if (token.Text == "\\")
                    {
                        escapeChar = token;
                    }
                    else
                    {
                        yield return token;
                    }
                }
            }

            /// <summary>
            /// The text excludes both quotes while the children include them, so "a b" yields
            /// STRING a b with five children, and "" yields an empty STRING. Everything between the
            /// quotes is kept, including spaces and ECHARs. An unmatched opening quote raises
            /// unterminated string at that quote once the input ends.
            /// </summary>
            private static IEnumerable<TreeToken> ParseStrings(IEnumerable<TreeToken> tokens)
            {
                var buffer = new List<TreeToken>();

                foreach (var token in tokens)
                {
                    // Only a CHAR quote opens or closes a string, so an escaped quote, already an
                    // ECHAR, stays inside.
                    if (HasTag(token, CharTag) && token.Text.Equals("\""))
                    {
                        if (buffer.Count == 0)
                        {
                            buffer.Add(token);
                        }
                        else
                        {
                            yield return new TreeToken(StringTag, string.Concat(buffer.Skip(1).Select(t => t.Text)),
                                Concat(buffer, token));
                            buffer.Clear();
                        }
                    }
                    else if (buffer.Count == 0)
                    {
                        yield return token;
                    }
                    else
                    {
                        buffer.Add(token);
                    }
                }

                if (buffer.Count != 0)
                    throw new ParseException(buffer[0], "unterminated string");
            }

            /// <summary>
            /// Joins each run of whitespace characters into one WHITE token. A run at the very end
            /// is never emitted, which has the same effect as DropWhiteSpace discarding it, since
            /// no token follows it.
            /// </summary>
            private static IEnumerable<TreeToken> ParseWhiteSpace(IEnumerable<TreeToken> tokens)
            {
                var buffer = new List<TreeToken>();

                foreach (var token in tokens)
                {
                    if (HasTag(token, CharTag) && string.IsNullOrWhiteSpace(token.Text))
                    {
                        buffer.Add(token);
                    }
                    else
                    {
                        if (buffer.Count != 0)
                        {
                            yield return new TreeToken(WhiteSpaceTag, string.Concat(buffer.Select(t => t.Text)), buffer);
                            buffer.Clear();
                        }

                        yield return token;
                    }
                }
            }

            /// <summary>
            /// Each special character becomes a one-child token. Because it is no longer a CHAR, it
            /// ends any word that ParseWords is building.
            /// </summary>
            private static IEnumerable<TreeToken> ParseSpecialChars(IEnumerable<TreeToken> tokens)
            {
                foreach (var token in tokens)
                {
                    if (HasTag(token, CharTag) && SpecialChars.TryGetValue(token.Text, out var tag))
                    {
                        yield return new TreeToken(tag, token.Text, Single(token));
                    }
                    else
                    {
                        yield return token;
                    }
                }
            }

            /// <summary>
            /// Joins consecutive remaining CHAR tokens into WORD tokens. Any other token, including
            /// STRING, special, ECHAR and WHITE tokens, ends the current word.
            /// </summary>
            private static IEnumerable<TreeToken> ParseWords(IEnumerable<TreeToken> tokens)
            {
                var buffer = new List<TreeToken>();

                foreach (var token in tokens)
                {
                    if (HasTag(token, CharTag))
                    {
                        buffer.Add(token);
                    }
                    else
                    {
                        if (buffer.Count != 0)
                        {
                            yield return new TreeToken(WordTag, string.Concat(buffer.Select(t => t.Text)), buffer);
                            buffer.Clear();
                        }

                        yield return token;
                    }
                }

                // Flushes a word that runs to the end of the expression.
                if (buffer.Count != 0)
                {
                    yield return new TreeToken(WordTag, string.Concat(buffer.Select(t => t.Text)), buffer);
                }
            }

            /// <summary>
            /// Removes WHITE tokens but puts their characters in front of the next token's
            /// children, so that token's leaves still cover the gap and error prefixes include the
            /// spaces.
            /// </summary>
            private static IEnumerable<TreeToken> DropWhiteSpace(IEnumerable<TreeToken> tokens)
            {
                TreeToken previousWhitepaceToken = null;

                foreach (var token in tokens)
                {
                    if (HasTag(token, WhiteSpaceTag))
                    {
                        previousWhitepaceToken = token;
                    }
                    else if (previousWhitepaceToken == null)
                    {
                        yield return token;
                    }
                    else
                    {
                        yield return new TreeToken(token.Tag, token.Text,
                            previousWhitepaceToken.Children.Concat(token.Children));
                        previousWhitepaceToken = null;
                    }
                }
            }

            /// <summary>
            /// Turns words into keyword or function tokens by case-insensitive lookup and keeps the
            /// original spelling. Quoted text is already a STRING, so "and" stays a literal.
            /// </summary>
            private static IEnumerable<TreeToken> ParseKeywordsAndFunctions(IEnumerable<TreeToken> tokens)
            {
                foreach (var token in tokens)
                {
                    if (!HasTag(token, WordTag) || !KeywordsAndFunctions.TryGetValue(token.Text.ToLowerInvariant(), out var tag))
                    {
                        yield return token;
                    }
                    else
                    {
                        yield return new TreeToken(tag, token.Text, token.Children);
                    }
                }
            }

            /// <summary>
            /// A four-step state machine driven by how many tokens are buffered: name, [, index
            /// word, ]. The result takes the variable's tag and the index text, so pos[1] becomes
            /// POSVAR with text 1. Parsing the number is left to ParseIndex, which lets wset take a
            /// name.
            /// </summary>
            private static IEnumerable<TreeToken> ParseIndexedVariables(IEnumerable<TreeToken> tokens)
            {
                var buffer = new List<TreeToken>();

                string indexedVariableTag = null;
                foreach (var token in tokens)
                {
                    if (buffer.Count == 0)
                    {
                        // Because the lookup is lower-cased, a word equal to a variable name, such
                        // as pos, must be quoted to be used as a string.
                        if (HasTag(token, WordTag) && IndexedVariables.TryGetValue(token.Text.ToLowerInvariant(), out indexedVariableTag))
                            buffer.Add(token);
                        else
                            yield return token;
                    }
                    else if (buffer.Count == 1)
                    {
                        if (!HasTag(token, OBrackTag))
                            throw new ParseException(buffer.Last(), "expected open bracket");

                        buffer.Add(token);
                    }
                    else if (buffer.Count == 2)
                    {
                        // A quoted index is already a STRING and is rejected here, as is a nested
                        // bracket.
                        if (!HasTag(token, WordTag))
                            throw new ParseException(buffer.Last(), "expected index");

                        buffer.Add(token);
                    }
                    else if (buffer.Count == 3)
                    {
                        if (!HasTag(token, CBrackTag))
                            throw new ParseException(buffer.Last(), "expected close bracket");

                        buffer.Add(token);
                        yield return new TreeToken(indexedVariableTag, buffer[2].Text, buffer);
                        buffer.Clear();
                    }
                }

                // Input that ends part-way through a variable is an error. An empty buffer means
                // the last variable was complete, and a buffer of four never remains because it is
                // cleared on ].
                if (buffer.Count == 0)
                {
                }
                else if (buffer.Count == 1)
                {
                    throw new ParseException(buffer.Last(), "expected open bracket");
                }
                else if (buffer.Count == 2)
                {
                    throw new ParseException(buffer.Last(), "expected integer index");
                }
                else if (buffer.Count == 3)
                {
                    throw new ParseException(buffer.Last(), "expected close bracket");
                }
            }

            /// <summary>
            /// Words left over after keywords and variables become string literals, so word[0] is
            /// dog compares against dog without quotes.
            /// </summary>
            private static IEnumerable<TreeToken> ParseBareWordsAsStrings(IEnumerable<TreeToken> tokens)
            {
                foreach (var token in tokens)
                {
                    if (!HasTag(token, WordTag))
                    {
                        yield return token;
                    }
                    else
                    {
                        yield return new TreeToken(StringTag, token.Text, token.Children);
                    }
                }
            }

            /// <summary>
            /// Builds set literals from {, STRINGs separated by commas, and }; the whole sequence
            /// becomes the SET's children. Empty braces, a trailing comma, nested braces or a
            /// non-string element raise an error. Indexed variables are not STRING tokens yet at
            /// this stage, so {word[0]} is rejected.
            /// </summary>
            private static IEnumerable<TreeToken> ParseSets(IEnumerable<TreeToken> tokens)
            {
                var buffer = new List<TreeToken>();
                foreach (var token in tokens)
                {
                    if (buffer.Count == 0)
                    {
                        if (HasTag(token, OCurlyTag))
                            buffer.Add(token);
                        else
                            yield return token;
                    }
                    else
                    {
                        var lastToken = buffer.Last();
                        if (HasTag(lastToken, OCurlyTag) || HasTag(lastToken, CommaTag))
                        {
                            if (HasTag(token, StringTag))
                                buffer.Add(token);
                            else
                                throw new ParseException(token, "expected string");
                        }
                        else if (HasTag(lastToken, StringTag))
                        {
                            if (HasTag(token, CommaTag))
                                buffer.Add(token);
                            else if (HasTag(token, CCurlyTag))
                            {
                                buffer.Add(token);
                                yield return new TreeToken(SetTag, buffer);
                                buffer.Clear();
                            }
                            else
                                throw new ParseException(token, "expected comma or close curly bracket");
                        }
                    }
                }

                // Input that ends inside braces is an error reported at the last buffered token.
                var lastBufferedToken = buffer.LastOrDefault();
                if (lastBufferedToken == null)
                {

                }
                else if (HasTag(lastBufferedToken, StringTag))
                {
                    throw new ParseException(lastBufferedToken, "expected comma or close curly bracket");
                }
                else
                {
                    throw new ParseException(lastBufferedToken, "expected string");
                }
            }
        }

        /// <summary>
        /// Tags are compared by value, so each tag constant must be a distinct string.
        /// </summary>
        private const string CharTag = "CHAR";
        private const string ECharTag = "ECHAR";
        private const string WhiteSpaceTag = "WHITE";
        private const string StringTag = "STRING";
        private const string WordTag = "WORD";
        private const string SetTag = "SET";
        private const string BoolTag = "BOOL";
        private const string WSetTag = "WSET";

        // Basic Keywords
        private const string IsTag = "IS";
        /// <summary>
        /// KeywordsAndFunctions maps the lower-case keyword spellings below to these tags.
        /// </summary>
        private const string AndTag = "AND";
        private const string OrTag = "OR";
        private const string NotTag = "NOT";
        private const string InTag = "IN";

        private const string OParenTag = "OPAREN";
        private const string CParenTag = "CPAREN";
        private const string OCurlyTag = "OCURLY";
        private const string CCurlyTag = "CCURLY";
        private const string OBrackTag = "OBRACK";
        private const string CBrackTag = "CBRACK";
        private const string CommaTag = "COMMA";

        // Indexed variable tags
        private const string WordVarTag = "WORDVAR";
        /// <summary>
        /// Each of these tags has its own case in SubstituteContextVariables.
        /// </summary>
        private const string LemmasVarTag = "LEMMASVAR";
        private const string LemmaVarTag = "LEMMAVAR";
        private const string PosVarTag = "POSVAR";
        private const string PredPosVarTag = "PREDPOSVAR";
        private const string WSetVarTag = "WSETVAR";

        // Functions
        private const string LowerFuncTag = "LOWERFUNC";

        // Values
        private const string True = "TRUE";
        /// <summary>
        /// TRUE and FALSE are the only texts a BOOL token carries. Evaluate and the not, and and or
        /// rules compare against True alone.
        /// </summary>
        private const string False = "FALSE";

        // Basic Keywords
        private const string IsKeyword = "is";
        /// <summary>
        /// Negation is combined with is and in by the productions, not by the lexer, so is not and
        /// not in arrive as separate tokens.
        /// </summary>
        private const string AndKeyword = "and";
        private const string OrKeyword = "or";
        private const string NotKeyword = "not";
        private const string InKeyword = "in";

        // Indexed variables
        private const string WordVar = "word";
        /// <summary>
        /// Variable names are matched as whole words, so ppos and pos are distinct keys, and lemma
        /// does not match lemmas.
        /// </summary>
        private const string LemmasVar = "lemmas";
        private const string LemmaVar = "lemma";
        private const string PosVar = "pos";
        private const string PredPosVar = "ppos";
        private const string WSetVar = "wset";

        // Functions
        private const string LowerFunc = "lower";
    }
}
