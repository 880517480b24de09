// Stand-in for the reader of the vendor's lexicon files (their record layout is not in the first commit): a token cannot be read.
using System;
using System.Collections.Generic;
using System.IO;

namespace Charity
{
    /// <summary>
    /// Base of every lexicon entry (symbol, sense, lexeme, parteme): an ID, status flags and a tag
    /// list. Tokens sort by ID, which is what the bosses' binary searches rely on.
    /// </summary>
    public abstract class Token : IComparable
    {
        /// <summary>
        /// The bosses that links loaded from a file are resolved against; LanguageBoss points them
        /// at the global bosses, or at a library's local bosses while that library loads.
        /// </summary>
        public static SenseBoss LocalSenseBoss { get; set; }
        public static SymbolBoss LocalSymbolBoss { get; set; }
        public static LemmaBoss LocalLemmaBoss { get; set; }

        /// <summary>
        /// When set, the bosses save only flagged tokens.
        /// </summary>
        public static bool SaveFlaggedOnly { get; set; }

        public int ID { get; set; }
        public bool IsFlagged { get; set; }
        public bool IsMarked { get; set; }
        public bool IsOutdated { get; set; }
        public bool IsEditable { get; set; }
        public bool IsViable { get; set; }

        /// <summary>
        /// Whether the token passes the search's static filter (SearchBoss.FilterTokensStatically).
        /// </summary>
        public bool IsSearchable { get; set; } = true;

        /// <summary>
        /// A stand-in that holds only an ID until a boss swaps it for the real token.
        /// </summary>
        public bool IsPlaceholder { get; set; }

        /// <summary>
        /// The label shown when no language label is known.
        /// </summary>
        public string SafetyLabel { get; set; }

        public Tag[] Tags { get; set; }

        public int TagCount => Tags == null ? 0 : Tags.Length;

        public bool HasTags => TagCount > 0;

        protected Token(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Orders by ID.
        /// </summary>
        public int CompareTo(object obj)
        {
            return ID.CompareTo(((Token)obj).ID);
        }

        public void AddTag(Tag tag)
        {
            Tag[] tags = new Tag[TagCount + 1];
            if (Tags != null)
                Tags.CopyTo(tags, 0);
            tags[TagCount] = tag;
            Tags = tags;
        }

        public bool HasExactTag(Tag tag)
        {
            return GetTagFromExactTag(tag) != null;
        }

        public Tag GetTagFromExactTag(Tag tag)
        {
            if (Tags != null)
                foreach (Tag t in Tags)
                    if (t.IsExactMatch(tag))
                        return t;
            return null;
        }

        public bool HasTagCore(TagCore tagCore)
        {
            if (Tags != null)
                foreach (Tag t in Tags)
                    if (t.TagCore == tagCore)
                        return true;
            return false;
        }

        /// <summary>
        /// Removes the first tag that matches exactly.
        /// </summary>
        public void RemoveExactTag(Tag tag)
        {
            RemoveLiteralTag(GetTagFromExactTag(tag));
        }

        /// <summary>
        /// Removes this very tag object.
        /// </summary>
        public void RemoveLiteralTag(Tag tag)
        {
            if (tag == null || Tags == null)
                return;
            List<Tag> tags = new List<Tag>(Tags);
            if (tags.Remove(tag))
                Tags = tags.Count == 0 ? null : tags.ToArray();
        }

        /// <summary>
        /// The tags whose core lies in the given branch: the core itself or any core below it.
        /// </summary>
        public List<Tag> GetTagListFromTagClass(TagCore tagClass)
        {
            List<Tag> result = new List<Tag>();
            if (Tags != null && tagClass != null)
                foreach (Tag t in Tags)
                    if (t.TagCore != null && t.TagCore.IsWithin(tagClass))
                        result.Add(t);
            return result;
        }

        public List<Tag> GetTagListFromTagClass(string compositeName)
        {
            return GetTagListFromTagClass(TagBoss.Instance.GetTagCore(compositeName));
        }

        public Tag GetTagFromTagClass(string compositeName)
        {
            List<Tag> tags = GetTagListFromTagClass(compositeName);
            return tags.Count == 0 ? null : tags[0];
        }

        /// <summary>
        /// Registers this token with the core of each of its tags.
        /// </summary>
        public void AddReferences(TagReferenceType referenceType)
        {
            if (Tags != null)
                foreach (Tag t in Tags)
                    t.TagCore?.AddReference(referenceType, this, t, false);
        }

        public void CopyFromToken(Token model)
        {
            SafetyLabel = model.SafetyLabel;
            IsEditable = model.IsEditable;
            IsViable = model.IsViable;
        }

        public void CopyTagsFromToken(Token model)
        {
            if (model.Tags != null)
                foreach (Tag t in model.Tags)
                    AddTag(t);
        }

        /// <summary>
        /// The record layout of the lexicon files is not known here, so a token cannot be read.
        /// </summary>
        public void LoadFromBinary(BinaryReader reader, int version)
        {
            throw new NotSupportedException(GetType().Name + " records of the lexicon files cannot be read: their layout is unknown.");
        }

        public void SaveToBinary(BinaryWriter writer, int version)
        {
            throw new NotSupportedException(GetType().Name + " records of the lexicon files cannot be written: their layout is unknown.");
        }

        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            throw new NotSupportedException(GetType().Name + " records of the lexicon XML files cannot be written: their layout is unknown.");
        }
    }
}
