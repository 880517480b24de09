using System.Collections.Generic;

namespace Charity
{
    /// <summary>
    /// The tags a search lets through. For each token type that has entries, a token must carry
    /// a tag that one of them matches (an exact entry matches its own core, a family entry also
    /// every core below it). Entries of the "Warning" class work the other way round: a token
    /// carrying one is hidden. An inverted entry swaps the two; a disabled entry is ignored.
    /// </summary>
    public class MediaFilter
    {
        public const string HidingTagClassName = "Warning";

        private class Entry
        {
            public TagCore TagCore;
            public FilterTypeEnum FilterType;
            public TokenTypeEnum TokenType;
            public bool Hides;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public void ClearAll()
        {
            _entries.Clear();
        }

        public void AddFamilyTag(TagCore tagCore)
        {
            Add(tagCore, FilterTypeEnum.FamilyTag, TokenTypeEnum.Symbol, false);
        }

        public void AddFamilyTag(string compositeName)
        {
            AddTag(compositeName, FilterTypeEnum.FamilyTag, FilterGrabEnum.Existing, TokenTypeEnum.Symbol, true, false);
        }

        public void AddExactTag(TagCore tagCore)
        {
            Add(tagCore, FilterTypeEnum.ExactTag, TokenTypeEnum.Symbol, false);
        }

        /// <summary>
        /// FilterGrabEnum.New creates the core when it does not exist yet; Existing skips a name
        /// that is not known.
        /// </summary>
        public void AddTag(string compositeName, FilterTypeEnum filterType, FilterGrabEnum grab, TokenTypeEnum tokenType, bool enabled, bool inverted)
        {
            if (!enabled)
                return;
            TagCore tagCore = grab == FilterGrabEnum.New ? TagBoss.Instance.CreateTagCore(compositeName) : TagBoss.Instance.GetTagCore(compositeName);
            if (tagCore != null)
                Add(tagCore, filterType, tokenType, inverted);
        }

        private void Add(TagCore tagCore, FilterTypeEnum filterType, TokenTypeEnum tokenType, bool inverted)
        {
            bool hides = tagCore.TagClass != null && tagCore.TagClass.Name == HidingTagClassName;
            _entries.Add(new Entry { TagCore = tagCore, FilterType = filterType, TokenType = tokenType, Hides = hides != inverted });
        }

        /// <summary>
        /// Whether a token of the given type passes the filter.
        /// </summary>
        public bool Passes(Token token, TokenTypeEnum tokenType)
        {
            bool hasAdmitting = false;
            bool admitted = false;
            foreach (Entry entry in _entries)
            {
                if (entry.TokenType != tokenType)
                    continue;
                bool matches = Matches(token, entry);
                if (entry.Hides)
                {
                    if (matches)
                        return false;
                }
                else
                {
                    hasAdmitting = true;
                    admitted |= matches;
                }
            }
            return !hasAdmitting || admitted;
        }

        private static bool Matches(Token token, Entry entry)
        {
            if (token.Tags == null)
                return false;
            foreach (Tag tag in token.Tags)
            {
                if (tag.TagCore == null)
                    continue;
                if (entry.FilterType == FilterTypeEnum.ExactTag ? tag.TagCore == entry.TagCore : tag.TagCore.IsWithin(entry.TagCore))
                    return true;
            }
            return false;
        }
    }
}
