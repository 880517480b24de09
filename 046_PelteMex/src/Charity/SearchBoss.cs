using System;
using System.Collections.Generic;
using PelteMex.LWData;

namespace Charity
{
    /// <summary>
    /// Finds symbols and words: by a search term (DoTokenSearch) or by tag (DoTokenBrowse). Hits
    /// go to ResultList, passed through the static filter (applied ahead by FilterTokensStatically)
    /// and the dynamic filter, and sorted by the sort last set.
    /// </summary>
    public class SearchBoss
    {
        private enum SortMode
        {
            Standard,
            Parteme,
            Sense
        }

        private SortMode _sortMode = SortMode.Standard;
        private List<string> _familyList = new List<string>();

        public TokenTypeEnum TokenType { get; }
        public SymbolBoss LocalSymbolBoss { get; set; }
        public SenseBoss LocalSenseBoss { get; set; }
        public LemmaBoss SearchLemmaBoss { get; set; }
        public Language SearchLanguage { get; set; }

        /// <summary>
        /// Composite names of tag cores ("Form:Person", ...) whose symbols sort first, earlier
        /// names weighing more.
        /// </summary>
        public List<string> TertiaryOrderList { get; set; } = new List<string>();

        public MediaFilter StaticMediaFilter { get; } = new MediaFilter();
        public MediaFilter DynamicMediaFilter { get; } = new MediaFilter();

        public SearchTypeEnum LiteralSearchType { get; set; }
        public string LiteralSearchTerm { get; set; }
        public bool UseLowercaseSearch { get; set; }
        public bool UseSymbolatePreferences { get; set; }

        public List<SearchResult> ResultList { get; } = new List<SearchResult>();

        public SearchBoss(TokenTypeEnum tokenType)
        {
            TokenType = tokenType;
        }

        /// <summary>
        /// The language's lemma boss, when it has one, becomes the one searched.
        /// </summary>
        public void SetSearchLanguage(Language language)
        {
            SearchLanguage = language;
            if (language?.LemmaBoss != null)
                SearchLemmaBoss = language.LemmaBoss;
        }

        /// <summary>
        /// Symbols sort by match score, then by the family of their library in the order given,
        /// then by the tertiary tags they carry, then by ID.
        /// </summary>
        public void SetStandardSort(List<string> familyList)
        {
            _familyList = familyList ?? new List<string>();
            _sortMode = SortMode.Standard;
        }

        /// <summary>
        /// Words sort by their text (ordinal), then by part of speech, so the same word in several
        /// parts of speech stands together.
        /// </summary>
        public void SetStandardPartemeSort()
        {
            _sortMode = SortMode.Parteme;
        }

        /// <summary>
        /// Hits sort by the ID of the sense they were found through, then by their text.
        /// </summary>
        public void SetStandardSenseSort()
        {
            _sortMode = SortMode.Sense;
        }

        /// <summary>
        /// Marks each symbol and sense as searchable or not by the static filter.
        /// </summary>
        public void FilterTokensStatically()
        {
            if (LocalSymbolBoss != null)
                foreach (Symbol symbol in LocalSymbolBoss)
                    symbol.IsSearchable = StaticMediaFilter.Passes(symbol, TokenTypeEnum.Symbol);
            if (LocalSenseBoss != null)
                foreach (Sense sense in LocalSenseBoss)
                    sense.IsSearchable = StaticMediaFilter.Passes(sense, TokenTypeEnum.Sense);
        }

        /// <summary>
        /// Searches LiteralSearchTerm. With includeTags, tag cores whose name matches come first.
        /// TermThenSentence searches each word of the term when the whole term finds nothing.
        /// </summary>
        public void DoTokenSearch(SearchMethodEnum searchMethod, bool includeTags, SearchSequenceEnum searchSequence)
        {
            ResultList.Clear();
            if (string.IsNullOrEmpty(LiteralSearchTerm))
                return;

            List<SearchResult> tokenResults = new List<SearchResult>();
            SearchTerm(LiteralSearchTerm, searchMethod, tokenResults);
            if (tokenResults.Count == 0 && searchSequence == SearchSequenceEnum.TermThenSentence)
            {
                string[] words = LiteralSearchTerm.Split(new[] { ' ', '\t', ',', '.', '?', '!', ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1)
                    foreach (string word in words)
                        SearchTerm(word, searchMethod, tokenResults);
            }

            if (includeTags)
            {
                List<TagCore> cores = TagBoss.Instance.CategoryTagClass.GetTagCoreList();
                foreach (TagCore core in cores)
                {
                    int score = Score(core.Name, LiteralSearchTerm);
                    if (score > 0)
                        ResultList.Add(new SearchResult { LocalTag = core, BestString = core.Name, MatchScore = score, ResultOrigin = ResultOriginEnum.CurrentTagMatch });
                }
            }

            tokenResults.Sort(Compare);
            ResultList.AddRange(tokenResults);
        }

        /// <summary>
        /// Lists what lies under a tag core: with includeSubTags its child cores (as folders when
        /// they have children of their own), and with getReferences the symbols (or partemes)
        /// that carry the core, themselves or through a sense, or any core below it when
        /// recurseReferences is set.
        /// </summary>
        public void DoTokenBrowse(TagCore parentTagCore, TokenTypeEnum tokenType, bool getReferences, bool includeSubTags, bool recurseReferences)
        {
            ResultList.Clear();
            if (parentTagCore == null)
                return;

            if (includeSubTags)
                foreach (TagCore child in parentTagCore.Children)
                    ResultList.Add(new SearchResult
                    {
                        LocalTag = child,
                        BestString = child.Name,
                        ResultOrigin = child.HasChildren ? ResultOriginEnum.CurrentCategoryMatch : ResultOriginEnum.CurrentTagMatch
                    });

            if (!getReferences)
                return;

            List<TagCore> cores = new List<TagCore> { parentTagCore };
            if (recurseReferences)
                cores.AddRange(parentTagCore.GetTagCoreList());

            List<SearchResult> tokenResults = new List<SearchResult>();
            if (tokenType == TokenTypeEnum.Parteme || tokenType == TokenTypeEnum.Lexeme)
            {
                if (SearchLemmaBoss != null)
                    foreach (Parteme parteme in SearchLemmaBoss.GetPartemeList())
                    {
                        Sense sense = FirstSense(parteme);
                        if (IsTagged(parteme, cores) || (parteme.Lexemes != null && Array.Exists(parteme.Lexemes, l => l.Senses != null && Array.Exists(l.Senses, s => IsTagged(s, cores)))))
                            AddPartemeResult(tokenResults, parteme, sense, 0);
                    }
            }
            else if (LocalSymbolBoss != null)
            {
                foreach (Symbol symbol in LocalSymbolBoss)
                {
                    Sense taggedSense = symbol.Senses == null ? null : Array.Find(symbol.Senses, s => IsTagged(s, cores));
                    if (taggedSense != null || IsTagged(symbol, cores))
                        AddSymbolResult(tokenResults, symbol, taggedSense ?? symbol.DefaultSense, null, symbol.SafetyLabel, 0);
                }
            }
            tokenResults.Sort(Compare);
            ResultList.AddRange(tokenResults);
        }

        /// <summary>
        /// Symbols are matched through the lemmas of their senses' lexemes when the search
        /// language has senses, else through their search labels; partemes through their words.
        /// </summary>
        private void SearchTerm(string term, SearchMethodEnum searchMethod, List<SearchResult> results)
        {
            if (searchMethod == SearchMethodEnum.PartemesViaLemmas)
            {
                if (SearchLemmaBoss != null)
                    foreach (Parteme parteme in SearchLemmaBoss.GetPartemeList())
                    {
                        int score = Score(parteme.Word, term);
                        if (score > 0)
                            AddPartemeResult(results, parteme, FirstSense(parteme), score);
                    }
                return;
            }

            if (LocalSymbolBoss == null)
                return;
            bool viaLemmas = SearchLanguage == null || SearchLanguage.HasSenses;
            foreach (Symbol symbol in LocalSymbolBoss)
            {
                if (viaLemmas)
                {
                    if (symbol.Senses == null)
                        continue;
                    foreach (Sense sense in symbol.Senses)
                    {
                        if (sense.Lexemes == null || !Passes(sense, TokenTypeEnum.Sense))
                            continue;
                        foreach (Lexeme lexeme in sense.Lexemes)
                        {
                            int score = Score(lexeme.Lemma, term);
                            if (score > 0)
                                AddSymbolResult(results, symbol, sense, lexeme, lexeme.Lemma, score);
                        }
                    }
                }
                else if (symbol.SearchLabels != null)
                {
                    foreach (string label in symbol.SearchLabels)
                    {
                        int score = Score(label, term);
                        if (score > 0)
                            AddSymbolResult(results, symbol, symbol.DefaultSense, null, label, score);
                    }
                }
            }
        }

        private static Sense FirstSense(Parteme parteme)
        {
            Lexeme lexeme = parteme.DefaultLexeme;
            return lexeme == null || lexeme.SenseCount == 0 ? null : lexeme.Senses[0];
        }

        private static bool IsTagged(Token token, List<TagCore> cores)
        {
            if (token.Tags != null)
                foreach (Tag tag in token.Tags)
                    if (cores.Contains(tag.TagCore))
                        return true;
            return false;
        }

        private void AddPartemeResult(List<SearchResult> results, Parteme parteme, Sense sense, int score)
        {
            if (sense != null && !Passes(sense, TokenTypeEnum.Sense))
                return;
            results.Add(new SearchResult { LocalLexeme = parteme, LocalSense = sense, LocalSymbol = sense?.DefaultSymbol, BestString = parteme.Word, MatchScore = score, ResultOrigin = ResultOriginEnum.ContentMatch });
        }

        /// <summary>
        /// One hit per symbol: a later hit replaces an earlier one only with a higher score.
        /// </summary>
        private void AddSymbolResult(List<SearchResult> results, Symbol symbol, Sense sense, Lexeme lexeme, string bestString, int score)
        {
            if (!Passes(symbol, TokenTypeEnum.Symbol))
                return;
            int index = results.FindIndex(r => r.LocalSymbol == symbol);
            if (index >= 0 && results[index].MatchScore >= score)
                return;
            SearchResult result = new SearchResult { LocalSymbol = symbol, LocalSense = sense, LocalLexeme = lexeme, BestString = bestString, MatchScore = score, ResultOrigin = ResultOriginEnum.ContentMatch };
            if (index >= 0)
                results[index] = result;
            else
                results.Add(result);
        }

        private bool Passes(Token token, TokenTypeEnum tokenType)
        {
            return token.IsSearchable && DynamicMediaFilter.Passes(token, tokenType);
        }

        /// <summary>
        /// 0 when the text does not match the term by LiteralSearchType; else 3 for the whole
        /// text, 2 for a whole word of it, 1 for a part. LabelExact (and the types that name no
        /// other rule) takes the whole text only, WordExact a whole word, Beginning the start of
        /// the text, LabelAnywhere any part. Case counts unless UseLowercaseSearch is set.
        /// </summary>
        private int Score(string text, string term)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            if (UseLowercaseSearch)
            {
                text = text.ToLowerInvariant();
                term = term.ToLowerInvariant();
            }
            if (string.Equals(text, term, StringComparison.Ordinal))
                return 3;
            switch (LiteralSearchType)
            {
                case SearchTypeEnum.WordExact:
                    return Array.IndexOf(text.Split(' '), term) >= 0 ? 2 : 0;
                case SearchTypeEnum.Beginning:
                    return text.StartsWith(term, StringComparison.Ordinal) ? 1 : 0;
                case SearchTypeEnum.LabelAnywhere:
                    return text.IndexOf(term, StringComparison.Ordinal) >= 0 ? 1 : 0;
                default:
                    return 0;
            }
        }

        private int Compare(SearchResult a, SearchResult b)
        {
            int result;
            switch (_sortMode)
            {
                case SortMode.Parteme:
                    result = string.CompareOrdinal(a.BestString, b.BestString);
                    if (result == 0 && a.LocalLexeme is Parteme pa && b.LocalLexeme is Parteme pb)
                        result = pa.POS.CompareTo(pb.POS);
                    return result;
                case SortMode.Sense:
                    result = (a.LocalSense?.ID ?? 0).CompareTo(b.LocalSense?.ID ?? 0);
                    return result != 0 ? result : string.CompareOrdinal(a.BestString, b.BestString);
            }

            result = b.MatchScore.CompareTo(a.MatchScore);
            if (result != 0)
                return result;
            result = FamilyRank(a.LocalSymbol).CompareTo(FamilyRank(b.LocalSymbol));
            if (result != 0)
                return result;
            result = TertiaryRank(a.LocalSymbol).CompareTo(TertiaryRank(b.LocalSymbol));
            if (result != 0)
                return result;
            return (a.LocalSymbol?.ID ?? 0).CompareTo(b.LocalSymbol?.ID ?? 0);
        }

        /// <summary>
        /// The place of the symbol's library family in the family list; symbols of no listed
        /// family come after all listed ones.
        /// </summary>
        private int FamilyRank(Symbol symbol)
        {
            if (symbol?.Tags != null)
                foreach (Tag tag in symbol.Tags)
                {
                    int index = tag.TagCore?.Style == null ? -1 : _familyList.IndexOf(tag.TagCore.Style);
                    if (index >= 0)
                        return index;
                }
            return _familyList.Count;
        }

        /// <summary>
        /// Lower for symbols that carry the earlier tertiary tags: each listed tag the symbol (or
        /// its default sense) carries takes off a weight that halves down the list.
        /// </summary>
        private int TertiaryRank(Symbol symbol)
        {
            int rank = 0;
            if (symbol == null || TertiaryOrderList == null)
                return rank;
            for (int i = 0; i < TertiaryOrderList.Count; i++)
            {
                TagCore core = TagBoss.Instance.GetTagCore(TertiaryOrderList[i]);
                if (core != null && (symbol.HasTagCore(core) || (symbol.DefaultSense?.HasTagCore(core) ?? false)))
                    rank -= 1 << (TertiaryOrderList.Count - i);
            }
            return rank;
        }
    }
}
