/*
 * Simplified Chinese language model that hands the base model the "zh_Hans" code, the
 * character-level tokenizer and the name "Chinese", which the symbol search uses in its tag
 * filters. Start-of-sentence inflection does nothing. Symbol search ranks matching senses and
 * yields each symbol once per enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SQLite.Net.Interop;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Briteza.LanguageModel.SimplifiedChinese
{
    public class SimplifiedChineseLanguageModel : LiteLanguageModel
    {
        public SimplifiedChineseLanguageModel(
            string rootPath,
            IWordPredictor wordPredictor,
            ISQLitePlatform sqlitePlatform,
            Core.EntityModel.ISqliteUnicode sqliteUnicode,
            DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory,
            string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, 
                  "zh_Hans", deepInflectionPredictorModelFactory, new SimplifiedChineseTokenizer(), false)
        {
        }

        protected override string LanguageTagName => "Chinese";

        /// <summary>
        /// Leaves the token unchanged at the start of a sentence.
        /// </summary>
        public override void InflectWordTokenForStartOfSentence(IWordToken startWordToken) { }

        public override IEnumerable<TSymbol> SymbolSearch<TSymbol>(string searchTerm, Func<int, IEnumerable<int>> symbolIdsFromSenseIdProvider, Func<int, string, TSymbol> symbolFromSymbolIdProvider, Func<InflectionSenseFlags, bool> flagsPredicate = null, Func<string, IEnumerable<int>> fallbackSymbolIdFromTextProvider = null, int maxSymbolSearchTokens = 0)
        {
            var matchOptions = MatchOptions.MatchComplete;
            // The negative lookahead matches any "Language:" tag not followed by "Chinese", so
            // "Language:English" matches and "Language:Chinese" does not.
            var excludeTagsRegexSingleChar = @"Language:(?!" + LanguageTagName + ")";
            // Extends the pattern to also match any "Alphabet:" tag.
            var excludeTagsRegex = $@"(?:({excludeTagsRegexSingleChar})|(Alphabet:.*))";
            // Shared by every sense in one enumeration, so a symbol reached through two senses is
            // yielded only once.
            var seenSymbolIds = new HashSet<int>();
            Func<int, string, TSymbol> uniqueSymbolFromSymbolIdProvider = (symboldId, symbolTagFilter) =>
            {
                // only allow the 1st occurrence of each symbol when performing symbol search
                return seenSymbolIds.Add(symboldId) ? symbolFromSymbolIdProvider(symboldId, symbolTagFilter) : default(TSymbol);
            };
            // Trimming before the length check lets " 猫 " count as a single character; Length
            // counts UTF-16 units, so a character outside the BMP has length 2.
            searchTerm = searchTerm.Trim();

            // Single-character terms get only the language pattern; longer terms also get the
            // alphabet pattern.
            var tagFilter = searchTerm.Length == 1 ? excludeTagsRegexSingleChar : excludeTagsRegex;

            // ensure exact match symbols first
            foreach (var r in Lexicon.SenseSearch(searchTerm, matchOptions).OrderByDescending(r => r.Item2.StartsWith(searchTerm)))
            {
                var senseId = r.Item1;

                // search results
                foreach (var symbol in symbolIdsFromSenseIdProvider(senseId).Select(symbolId => uniqueSymbolFromSymbolIdProvider(symbolId, tagFilter)).Where(symbol => symbol != null))
                {
                    yield return symbol;
                }
            }
        }
    }
}
