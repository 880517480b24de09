// Stand-in for the reader of the vendor's symbol data files (their record layout is not in the first commit): a symbol record cannot be read.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Charity
{
    /// <summary>
    /// One picture of the symbol database: its senses, tags and the labels it is found by.
    /// Labels are held per language as the value of a "Legacy:Label\iso" tag, several labels
    /// joined by "@@@".
    /// </summary>
    public class Symbol : Token
    {
        public const string LabelSeparator = "@@@";

        public Sense[] Senses { get; set; }

        public int SenseCount => Senses == null ? 0 : Senses.Length;

        public Sense DefaultSense => SenseCount == 0 ? null : Senses[0];

        /// <summary>
        /// The labels of the search language, set by SetSearchLabels; null when there are none.
        /// </summary>
        public List<string> SearchLabels { get; set; }

        /// <summary>
        /// True when a search label holds a capital letter.
        /// </summary>
        public bool HasCapital { get; set; }

        public Symbol(int id) : base(id)
        {
        }

        public bool HasSenseByID(int senseID)
        {
            if (Senses != null)
                foreach (Sense sense in Senses)
                    if (sense.ID == senseID)
                        return true;
            return false;
        }

        /// <summary>
        /// Links the sense once. Unless noReciprocation is set, the sense links back to this symbol.
        /// </summary>
        public void AddSense(Sense sense, bool noReciprocation)
        {
            if (!HasSenseByID(sense.ID))
                Senses = Append(Senses, sense);
            if (!noReciprocation)
                sense.AddSymbol(this, true);
        }

        /// <summary>
        /// Stores the labels ("@@@"-separated) of one language.
        /// </summary>
        public void SetLabels(string labels, string isoLanguageName)
        {
            TagCore labelCore = TagBoss.Instance.CreateTagCore(LabelCompositeName(isoLanguageName));
            foreach (Tag tag in GetTagListFromTagClass(labelCore))
            {
                if (tag.TagCore == labelCore)
                {
                    tag.Value = labels;
                    return;
                }
            }
            AddTag(new ValueTag(labelCore, labels));
        }

        /// <summary>
        /// Fills SearchLabels from the labels of the language, lowered when makeLower is set.
        /// </summary>
        public void SetSearchLabels(string isoLanguageName, bool makeLower)
        {
            SearchLabels = null;
            HasCapital = false;
            TagCore labelCore = TagBoss.Instance.GetTagCore(LabelCompositeName(isoLanguageName));
            if (labelCore == null)
                return;
            foreach (Tag tag in GetTagListFromTagClass(labelCore))
            {
                if (tag.TagCore != labelCore || string.IsNullOrEmpty(tag.Value))
                    continue;
                foreach (string label in tag.Value.Split(new[] { LabelSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (SearchLabels == null)
                        SearchLabels = new List<string>();
                    if (!makeLower && label != label.ToLower())
                        HasCapital = true;
                    SearchLabels.Add(makeLower ? label.ToLower() : label);
                }
            }
        }

        /// <summary>
        /// Of the symbol's labels in the language, the one that is a lemma of the sense (ignoring
        /// case), else the first; null when it has none there. Lowered when makeLower is set, as
        /// in SetSearchLabels (what the flag means is shown nowhere).
        /// </summary>
        public string GetBestLabel(Sense sense, string isoLanguageName, bool makeLower)
        {
            TagCore labelCore = TagBoss.Instance.GetTagCore(LabelCompositeName(isoLanguageName));
            if (labelCore == null)
                return null;
            List<string> labels = new List<string>();
            foreach (Tag tag in GetTagListFromTagClass(labelCore))
                if (tag.TagCore == labelCore && !string.IsNullOrEmpty(tag.Value))
                    labels.AddRange(tag.Value.Split(new[] { LabelSeparator }, StringSplitOptions.RemoveEmptyEntries));
            if (labels.Count == 0)
                return null;
            string best = labels.Find(label => sense?.Lexemes != null && Array.Exists(sense.Lexemes, l => string.Equals(l.Lemma, label, StringComparison.OrdinalIgnoreCase))) ?? labels[0];
            return makeLower ? best.ToLower() : best;
        }

        public static string LabelCompositeName(string isoLanguageName)
        {
            return "Legacy:Label\\" + isoLanguageName;
        }

        /// <summary>
        /// The record layout of the symbol XML files is not known here.
        /// </summary>
        public static Symbol LoadFromXML(XmlReader reader)
        {
            throw new NotSupportedException("Symbol records of the symbol XML files cannot be read: their layout is unknown.");
        }

        internal static T[] Append<T>(T[] items, T item)
        {
            T[] result = new T[items == null ? 1 : items.Length + 1];
            if (items != null)
                items.CopyTo(result, 0);
            result[result.Length - 1] = item;
            return result;
        }
    }
}
