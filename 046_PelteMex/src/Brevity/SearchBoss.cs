using System.Collections.Generic;
using Charity;

namespace Brevity
{
    /// <summary>
    /// The engine's symbol search over a LanguageModel. Hits go to ResultList, kept by degree of
    /// match (highest first), then by the family of the symbol's library in FamilyList, then by
    /// the tertiary tags in TertiaryOrderList the symbol carries. Only symbols and senses the
    /// static filter lets through (as applied by FilterTokensStatically) are taken.
    /// </summary>
    internal class SearchBoss
    {
        public LanguageModel ParentModel { get; }
        public TokenTypeEnum TokenType { get; }
        public bool IsMultiThreaded { get; }
        public PelteMex.LWData.Language SearchLanguage { get; set; }

        public MediaFilter StaticMediaFilter { get; } = new MediaFilter();

        /// <summary>
        /// Library families, the first sorting first.
        /// </summary>
        public List<string> FamilyList { get; set; } = new List<string>();

        /// <summary>
        /// Composite names of tag cores whose symbols sort first, earlier names weighing more.
        /// </summary>
        public List<string> TertiaryOrderList { get; set; } = new List<string>();

        public List<SearchResult> ResultList { get; } = new List<SearchResult>();

        public SearchBoss(LanguageModel model, TokenTypeEnum tokenType, bool isMultiThreaded)
        {
            ParentModel = model;
            TokenType = tokenType;
            IsMultiThreaded = isMultiThreaded;
        }

        /// <summary>
        /// Marks each symbol and sense of the model as searchable or not by the static filter.
        /// </summary>
        public void FilterTokensStatically()
        {
            foreach (Symbol symbol in ParentModel.Symbols)
            {
                symbol.IsSearchable = StaticMediaFilter.Passes(symbol.Token, Charity.TokenTypeEnum.Symbol);
            }
            foreach (Sense sense in ParentModel.Senses)
            {
                sense.IsSearchable = StaticMediaFilter.Passes(sense.Token, Charity.TokenTypeEnum.Sense);
            }
        }

        /// <summary>
        /// Adds the symbols the symbolate preferences give for the entry's term. The engine holds
        /// no preferences of its own, so it adds nothing here; an override takes them from where
        /// they are kept.
        /// </summary>
        public virtual void AddSymbolateResults(SearchEntry searchEntry)
        {
        }

        /// <summary>
        /// Adds a hit for the symbol and returns it, or returns null when the symbol or sense is
        /// not searchable. Unless allowDuplicate is set a symbol stands once: a later hit replaces
        /// the earlier one only with a higher degree of match, and is null otherwise.
        /// </summary>
        public SearchResult AddSymbolResult(Symbol symbol, Sense sense, Tag tag, float degreeOfMatch, string bestString, bool allowDuplicate)
        {
            if (!symbol.IsSearchable || (sense != null && !sense.IsSearchable))
            {
                return null;
            }
            if (!allowDuplicate)
            {
                int index = ResultList.FindIndex(r => r.Symbol == symbol);
                if (index >= 0)
                {
                    if (ResultList[index].DegreeOfMatch >= degreeOfMatch)
                    {
                        return null;
                    }
                    ResultList.RemoveAt(index);
                }
            }

            SearchResult result = new SearchResult
            {
                Symbol = symbol,
                Sense = sense,
                Tag = tag,
                BestString = bestString,
                DegreeOfMatch = degreeOfMatch,
                ResultOrigin = ResultOriginEnum.ContentMatch
            };
            int position = ResultList.Count;
            while (position > 0 && Compare(ResultList[position - 1], result) > 0)
            {
                position--;
            }
            ResultList.Insert(position, result);
            return result;
        }

        private int Compare(SearchResult a, SearchResult b)
        {
            int result = b.DegreeOfMatch.CompareTo(a.DegreeOfMatch);
            if (result != 0)
            {
                return result;
            }
            result = FamilyRank(a.Symbol).CompareTo(FamilyRank(b.Symbol));
            if (result != 0)
            {
                return result;
            }
            return TertiaryRank(a.Symbol).CompareTo(TertiaryRank(b.Symbol));
        }

        /// <summary>
        /// The place of the symbol's library family in FamilyList; symbols of no listed family come
        /// after all listed ones.
        /// </summary>
        private int FamilyRank(Symbol symbol)
        {
            if (symbol?.Token.Tags != null)
            {
                foreach (Tag tag in symbol.Token.Tags)
                {
                    int index = tag.TagCore?.Style == null ? -1 : FamilyList.IndexOf(tag.TagCore.Style);
                    if (index >= 0)
                    {
                        return index;
                    }
                }
            }
            return FamilyList.Count;
        }

        /// <summary>
        /// Lower for symbols that carry the earlier tertiary tags: each listed tag the symbol
        /// carries takes off a weight that halves down the list.
        /// </summary>
        private int TertiaryRank(Symbol symbol)
        {
            int rank = 0;
            if (symbol == null)
            {
                return rank;
            }
            for (int i = 0; i < TertiaryOrderList.Count; i++)
            {
                TagCore core = TagBoss.Instance.GetTagCore(TertiaryOrderList[i]);
                if (core != null && symbol.Token.HasTagCore(core))
                {
                    rank -= 1 << (TertiaryOrderList.Count - i);
                }
            }
            return rank;
        }
    }
}
