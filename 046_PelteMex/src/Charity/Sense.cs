// Stand-in for the reader of the vendor's sense data files (their record layout is not in the first commit): a sense record cannot be read.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Charity
{
    /// <summary>
    /// One meaning: the symbols that picture it and the lexemes (words) that say it.
    /// </summary>
    public class Sense : Token
    {
        public Symbol[] Symbols { get; set; }

        public Lexeme[] Lexemes { get; set; }

        public int SymbolCount => Symbols == null ? 0 : Symbols.Length;

        public int LexemeCount => Lexemes == null ? 0 : Lexemes.Length;

        public Symbol DefaultSymbol => SymbolCount == 0 ? null : Symbols[0];

        public Lexeme DefaultLexeme => LexemeCount == 0 ? null : Lexemes[0];

        public const string LabelTagClassName = "Label";

        public Sense(int id) : base(id)
        {
        }

        public bool HasSymbolByID(int symbolID)
        {
            if (Symbols != null)
                foreach (Symbol symbol in Symbols)
                    if (symbol.ID == symbolID)
                        return true;
            return false;
        }

        public bool HasLexemeByID(int lexemeID)
        {
            if (Lexemes != null)
                foreach (Lexeme lexeme in Lexemes)
                    if (lexeme.ID == lexemeID)
                        return true;
            return false;
        }

        public bool HasParteme(Parteme parteme)
        {
            if (Lexemes != null)
                foreach (Lexeme lexeme in Lexemes)
                    if (lexeme.ParentParteme == parteme)
                        return true;
            return false;
        }

        /// <summary>
        /// Links the symbol once. Unless noReciprocation is set, the symbol links back to this sense.
        /// </summary>
        public void AddSymbol(Symbol symbol, bool noReciprocation)
        {
            if (!HasSymbolByID(symbol.ID))
                Symbols = Symbol.Append(Symbols, symbol);
            if (!noReciprocation)
                symbol.AddSense(this, true);
        }

        /// <summary>
        /// Links the lexeme once. Unless noReciprocation is set, the lexeme links back to this sense.
        /// </summary>
        public void AddLexeme(Lexeme lexeme, bool noReciprocation)
        {
            if (!HasLexemeByID(lexeme.ID))
                Lexemes = Symbol.Append(Lexemes, lexeme);
            if (!noReciprocation)
                lexeme.AddSense(this, true);
        }

        public void RemoveLexemeReference(Lexeme lexeme)
        {
            if (Lexemes == null)
                return;
            List<Lexeme> lexemes = new List<Lexeme>(Lexemes);
            lexemes.Remove(lexeme);
            Lexemes = lexemes.Count == 0 ? null : lexemes.ToArray();
        }

        /// <summary>
        /// The values of the sense's "Label" class tags, joined by the separator.
        /// </summary>
        public string GetLabels(string separator)
        {
            List<string> labels = new List<string>();
            foreach (Tag tag in GetTagListFromTagClass(TagBoss.Instance.GetTagClass(LabelTagClassName)))
                if (!string.IsNullOrEmpty(tag.Value))
                    labels.Add(tag.Value);
            return string.Join(separator, labels);
        }

        /// <summary>
        /// Adds each tab-separated label the sense does not have yet as a "Label" tag.
        /// </summary>
        public void AddLabels(string labels)
        {
            if (string.IsNullOrEmpty(labels))
                return;
            List<string> existing = new List<string>(GetLabels("\t").Split('\t'));
            foreach (string label in labels.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (existing.Contains(label))
                    continue;
                AddTag(new ValueTag(TagBoss.Instance.CreateTagCore(LabelTagClassName), label));
                existing.Add(label);
            }
        }

        /// <summary>
        /// Takes over the model's tags that this sense lacks, leaving out tags whose core is on
        /// the exclusion list and, when an inclusion list is given, tags whose core is not on it.
        /// </summary>
        public void ImportNewSenseInfo(Sense modelSense, List<Tag> tagExclusionList, List<Tag> tagInclusionList)
        {
            if (modelSense.Tags == null)
                return;
            foreach (Tag tag in modelSense.Tags)
            {
                if (tagExclusionList != null && tagExclusionList.Exists(t => t.TagCore == tag.TagCore))
                    continue;
                if (tagInclusionList != null && !tagInclusionList.Exists(t => t.TagCore == tag.TagCore))
                    continue;
                if (!HasExactTag(tag))
                    AddTag(tag);
            }
        }

        /// <summary>
        /// Unlinks this sense from its symbols and lexemes; they are linked to the proxy instead
        /// when one is given.
        /// </summary>
        public void Isolate(Sense proxySense)
        {
            if (Symbols != null)
                foreach (Symbol symbol in Symbols)
                {
                    List<Sense> senses = new List<Sense>(symbol.Senses);
                    senses.Remove(this);
                    symbol.Senses = senses.Count == 0 ? null : senses.ToArray();
                    if (proxySense != null)
                        proxySense.AddSymbol(symbol, false);
                }
            if (Lexemes != null)
                foreach (Lexeme lexeme in Lexemes)
                {
                    List<Sense> senses = new List<Sense>(lexeme.Senses);
                    senses.Remove(this);
                    lexeme.Senses = senses.Count == 0 ? null : senses.ToArray();
                    if (proxySense != null)
                        proxySense.AddLexeme(lexeme, false);
                }
            Symbols = null;
            Lexemes = null;
        }

        /// <summary>
        /// The record layout of the sense XML files is not known here.
        /// </summary>
        public static Sense LoadFromXML(XmlReader reader)
        {
            throw new NotSupportedException("Sense records of the sense XML files cannot be read: their layout is unknown.");
        }
    }
}
