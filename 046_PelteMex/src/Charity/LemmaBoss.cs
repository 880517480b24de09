// Stand-in for the reader of the vendor's lemma and inflector files (their layout is not in the first commit): they cannot be read.
using System;
using System.Collections.Generic;
using System.IO;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;

namespace Charity
{
    /// <summary>
    /// The words of one language: its partemes (word + part of speech) and their lexemes. The
    /// lexeme list is kept sorted by ID for GetLexeme; code that adds through AddExistingLexeme
    /// sorts LexemeList afterwards.
    /// </summary>
    public class LemmaBoss
    {
        /// <summary>
        /// IDs at or above this value are custom, as in SymbolBoss and SenseBoss.
        /// </summary>
        public const int LowestCustomID = 10000000;

        private readonly List<Parteme> _partemeList = new List<Parteme>();

        public string ISOLanguageName { get; }

        public List<Lexeme> LexemeList { get; } = new List<Lexeme>();

        public SymbolBoss LocalSymbolBoss { get; set; }

        public SenseBoss LocalSenseBoss { get; set; }

        public bool HasPlaceholders { get; set; }

        public int LexemeCount => LexemeList.Count;

        public LemmaBoss(string isoLanguageName, ILanguageFileProvider languageFileProvider)
        {
            ISOLanguageName = isoLanguageName;
        }

        public List<Parteme> GetPartemeList()
        {
            return _partemeList;
        }

        /// <summary>
        /// Returns null when no lexeme has the ID.
        /// </summary>
        public Lexeme GetLexeme(int lexemeID)
        {
            int index = LexemeList.BinarySearch(new Lexeme(lexemeID));
            return index < 0 ? null : LexemeList[index];
        }

        /// <summary>
        /// The parteme of exactly this word (case counts) and part of speech, or null.
        /// </summary>
        public Parteme GetExactParteme(string lemma, PartOfSpeech pos)
        {
            return _partemeList.Find(p => p.POS == pos && string.CompareOrdinal(p.Word, lemma) == 0);
        }

        public Parteme GetExactParteme(Parteme modelParteme)
        {
            return GetExactParteme(modelParteme.Word, modelParteme.POS);
        }

        /// <summary>
        /// The partemes of the word in any part of speech. No inflector data is loaded here, so
        /// only the word as written is looked up; ignoreCase compares without case.
        /// </summary>
        public List<Parteme> GetRootPartemeList(string word, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return _partemeList.FindAll(p => string.Equals(p.Word, word, comparison));
        }

        /// <summary>
        /// The inflected forms of a word come from the language's inflector file, whose layout is
        /// unknown; without it there are none, which the callers take as null.
        /// </summary>
        public List<string> GetAllInflectedForms(string word)
        {
            return null;
        }

        public void AddParteme(Parteme parteme)
        {
            _partemeList.Add(parteme);
        }

        /// <summary>
        /// Adds a lexeme that already has its ID; LexemeList is sorted by the caller.
        /// </summary>
        public void AddExistingLexeme(Lexeme lexeme)
        {
            LexemeList.Add(lexeme);
        }

        /// <summary>
        /// A new lexeme of the word: under its parteme when there is one, else under a new
        /// parteme made for it.
        /// </summary>
        public Lexeme AddLexeme(string lemma, PartOfSpeech pos)
        {
            Parteme parteme = GetExactParteme(lemma, pos);
            if (parteme == null)
            {
                parteme = new Parteme(NextID()) { Word = lemma, POS = pos };
                AddParteme(parteme);
            }
            Lexeme lexeme = new Lexeme(NextID()) { Lemma = lemma };
            parteme.AddLexeme(lexeme);
            LexemeList.Add(lexeme);
            return lexeme;
        }

        /// <summary>
        /// A new parteme with the model's word, part of speech, frequency and tags, and one
        /// default lexeme.
        /// </summary>
        public Parteme AddPartemeFromModel(Parteme modelParteme)
        {
            Parteme parteme = new Parteme(NextID())
            {
                Word = modelParteme.Word,
                POS = modelParteme.POS,
                Frequency = modelParteme.Frequency,
            };
            parteme.CopyTagsFromToken(modelParteme);
            AddParteme(parteme);
            Lexeme lexeme = new Lexeme(NextID()) { Lemma = parteme.Word, Frequency = modelParteme.Frequency };
            parteme.AddLexeme(lexeme);
            LexemeList.Add(lexeme);
            return parteme;
        }

        /// <summary>
        /// Links back every sense a lexeme names.
        /// </summary>
        public void ReciprocateLexemeToSenseLinks()
        {
            foreach (Lexeme lexeme in LexemeList)
                if (lexeme.Senses != null)
                    foreach (Sense sense in lexeme.Senses)
                        sense.AddLexeme(lexeme, true);
        }

        /// <summary>
        /// Replaces placeholder senses by LocalSenseBoss's sense of the same ID, dropping those
        /// it does not know; IsMarked is cleared on each lexeme processed.
        /// </summary>
        public void ResolvePlaceholders(bool checkMarkedOnly)
        {
            foreach (Lexeme lexeme in LexemeList)
            {
                if (checkMarkedOnly && !lexeme.IsMarked)
                    continue;
                lexeme.IsMarked = false;
                if (lexeme.SenseCount == 0)
                    continue;
                List<Sense> senses = new List<Sense>();
                foreach (Sense sense in lexeme.Senses)
                {
                    Sense resolved = sense.IsPlaceholder ? LocalSenseBoss.GetSense(sense.ID) : sense;
                    if (resolved != null)
                        senses.Add(resolved);
                }
                lexeme.Senses = senses.Count == 0 ? null : senses.ToArray();
            }
            HasPlaceholders = false;
        }

        /// <summary>
        /// The lemma files' record layout is unknown, so they cannot be read.
        /// </summary>
        public void LoadLemmas(string lemmaFile, ILanguageFileProvider provider)
        {
            throw new NotSupportedException("The lemma file " + lemmaFile + " cannot be read: its layout is unknown.");
        }

        public void LoadLemmasFromBinary(BinaryReader reader, int minimumVersion)
        {
            throw new NotSupportedException("Lemma records cannot be read: their layout is unknown.");
        }

        public void SaveLemmasToBinary(BinaryWriter writer, int version)
        {
            throw new NotSupportedException("Lemma records cannot be written: their layout is unknown.");
        }

        private int NextID()
        {
            int highest = LowestCustomID - 1;
            foreach (Lexeme lexeme in LexemeList)
                highest = Math.Max(highest, lexeme.ID);
            foreach (Parteme parteme in _partemeList)
                highest = Math.Max(highest, parteme.ID);
            return highest + 1;
        }
    }
}
