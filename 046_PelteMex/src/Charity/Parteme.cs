using System.Collections.Generic;
using PelteMex.LWData;

namespace Charity
{
    /// <summary>
    /// A word with one part of speech ("run", verb) and the lexemes it has in its meanings. The
    /// first lexeme is its default.
    /// </summary>
    public class Parteme : Lexeme
    {
        public PartOfSpeech POS { get; set; }

        /// <summary>
        /// The word itself; another name for Lemma.
        /// </summary>
        public string Word
        {
            get { return Lemma; }
            set { Lemma = value; }
        }

        public Lexeme[] Lexemes { get; set; }

        public int LexemeCount => Lexemes == null ? 0 : Lexemes.Length;

        public Lexeme DefaultLexeme => LexemeCount == 0 ? null : Lexemes[0];

        public Parteme(int id) : base(id)
        {
        }

        public bool HasLexemeByID(int lexemeID)
        {
            if (Lexemes != null)
                foreach (Lexeme lexeme in Lexemes)
                    if (lexeme.ID == lexemeID)
                        return true;
            return false;
        }

        public void AddLexeme(Lexeme lexeme)
        {
            lexeme.ParentParteme = this;
            if (!HasLexemeByID(lexeme.ID))
                Lexemes = Symbol.Append(Lexemes, lexeme);
        }

        /// <summary>
        /// Orders the lexemes by ID, so the stock lexeme stays the default.
        /// </summary>
        public void SortLexemes()
        {
            if (Lexemes != null)
                System.Array.Sort(Lexemes);
        }
    }
}
