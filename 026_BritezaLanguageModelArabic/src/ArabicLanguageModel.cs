/*
 * Configures an Arabic language model on top of LiteLanguageModel and gives it fourteen
 * inflectors, each of which appends one fixed mark or letter group to the end of a word token.
 * LoadSpecialInflectorGroups returns them as a single group named SPECIAL. Each inflector keeps a
 * reference to this model so it can read DiacriticChars and ShaddahChar and get its output token
 * from GetWordToken. DiacriticsInflector will not stack a vowel mark onto another member of
 * DiacriticChars, though it lets the shaddah combine with one vowel in either order.
 * CombinedDiacriticsInflector drops those stacking checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SQLite.Net.Interop;

using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.EntityModel;
using Briteza.LanguageModel.Core.Impl;

using static Briteza.LanguageModel.Core.Utils;

namespace Briteza.LanguageModel.Arabic
{
    /// <summary>
    /// Arabic model with inflection switched on; its nested inflectors call back into it for
    /// DiacriticChars and GetWordToken.
    /// </summary>
    public class ArabicLanguageModel : LiteLanguageModel
    {
        /// <summary>
        /// The shaddah is the one mark TryInflect allows next to a vowel mark, and comparisons
        /// against this constant decide which rejection rule applies.
        /// </summary>
        public const string ShaddahChar = "ّ";

        /// <summary>
        /// A final element that matches an entry here counts as a mark in the stacking checks of
        /// DiacriticsInflector.TryInflect, and it also passes the letter test even when
        /// char.IsLetter is false. The set also holds the alif and lam-alif groups appended by the
        /// combined inflectors.
        /// </summary>
        public HashSet<string> DiacriticChars { get; } = new HashSet<string>
        {
            "ّ", "َ", "ً", "ُ", "ٌ", "ِ", "ٍ", "ْ", "آ", "أ", "إ", "لآ", "لإ", "لأ"
        };

        /// <summary>
        /// Passes the language code "ar" and a new ArabicTokenizer to the base model together with
        /// the caller's services and name.
        /// </summary>
        public ArabicLanguageModel(string rootPath, IWordPredictor wordPredictor, ISQLitePlatform sqlitePlatform,
            ISqliteUnicode sqliteUnicode, DeepInflectionPredictorModelFactory deepInflectionPredictorModelFactory, string name)
            : base(rootPath, wordPredictor, sqlitePlatform, sqliteUnicode, name, "ar", deepInflectionPredictorModelFactory,
                new ArabicTokenizer(), false)
        { }

        public override bool SupportsInflection => true;

        protected override string LanguageTagName => "Arabic";

        /// <summary>
        /// Overridden with no body, so this model makes no change to a word token that starts a
        /// sentence.
        /// </summary>
        public override void InflectWordTokenForStartOfSentence(IWordToken startWordToken)
        {
        }

        /// <summary>
        /// Runs as a lazy iterator, so the fourteen inflectors are built only when the caller
        /// enumerates the result, and each enumeration builds a new set. All of them go into one
        /// group keyed SPECIAL, in the order listed.
        /// </summary>
        protected override IEnumerable<KeyValuePair<string, IEnumerable<IInflector>>> LoadSpecialInflectorGroups()
        {
            var l = new List<IInflector>
            {
                new ShaddahInflector(this),

                new FathahInflector(this),
                new FathatanInflector(this),
                new DammaInflector(this),
                new DammatanInflector(this),
                new KasrahInflector(this),
                new KasratanInflector(this),
                new SukunInflector(this),
                new AlifMaddahInflector(this),
                new AlifHamzahAboveInflector(this),
                new AlifHamzahBelowInflector(this),
                new LamAlifMaddahInflector(this),
                new LamAlifHamzahBelowInflector(this),
                new LamAlifHamzahAboveInflector(this)
            };

            // The group is yielded only when the list holds inflectors, and with the list above it
            // always does, so exactly one pair is returned.
            if (l.Count != 0)
            {
                yield return new KeyValuePair<string, IEnumerable<IInflector>>("SPECIAL", l);
            }
        }

        #region Inflectors

        /// <summary>
        /// This is the only inflector whose DiacriticChar equals ShaddahChar, so it alone takes the
        /// shaddah branches of TryInflect. It is refused when either of the last two elements is
        /// already a shaddah, but it may follow a vowel mark.
        /// </summary>
        private class ShaddahInflector : DiacriticsInflector
        {
            public ShaddahInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ّ";
            public override string Name => "SPECIAL:SHADDAH";
            public override string Description => "SPECIAL:SHADDAH:INFLECTOR_DESCRIPTION";
        }

        private class FathahInflector : DiacriticsInflector
        {
            public FathahInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "َ";
            public override string Name => "SPECIAL:FATHAH";
            public override string Description => "SPECIAL:FATHAH:INFLECTOR_DESCRIPTION";
        }

        private class FathatanInflector : DiacriticsInflector
        {
            public FathatanInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ً";
            public override string Name => "SPECIAL:FATHATAN";
            public override string Description => "SPECIAL:FATHATAN:INFLECTOR_DESCRIPTION";
        }

        private class DammaInflector : DiacriticsInflector
        {
            public DammaInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ُ";
            public override string Name => "SPECIAL:DAMMA";
            public override string Description => "SPECIAL:DAMMA:INFLECTOR_DESCRIPTION";
        }

        private class DammatanInflector : DiacriticsInflector
        {
            public DammatanInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ٌ";
            public override string Name => "SPECIAL:DAMMATAN";
            public override string Description => "SPECIAL:DAMMATAN:INFLECTOR_DESCRIPTION";
        }

        private class KasrahInflector : DiacriticsInflector
        {
            public KasrahInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ِ";
            public override string Name => "SPECIAL:KASRAH";
            public override string Description => "SPECIAL:KASRAH:INFLECTOR_DESCRIPTION";
        }

        private class KasratanInflector : DiacriticsInflector
        {
            public KasratanInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ٍ";
            public override string Name => "SPECIAL:KASRATAN";
            public override string Description => "SPECIAL:KASRATAN:INFLECTOR_DESCRIPTION";
        }

        private class SukunInflector : DiacriticsInflector
        {
            public SukunInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "ْ";
            public override string Name => "SPECIAL:SUKUN";
            public override string Description => "SPECIAL:SUKUN:INFLECTOR_DESCRIPTION";
        }

        /// <summary>
        /// Derives from CombinedDiacriticsInflector, as do the five classes after it, so its group
        /// is appended after any letter or mark without the stacking checks.
        /// </summary>
        private class AlifMaddahInflector : CombinedDiacriticsInflector
        {
            public AlifMaddahInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "آ";
            public override string Name => "SPECIAL:ALIFMADDAH";
            public override string Description => "SPECIAL:ALIFMADDAH:INFLECTOR_DESCRIPTION";
        }

        private class AlifHamzahAboveInflector : CombinedDiacriticsInflector
        {
            public AlifHamzahAboveInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "أ";
            public override string Name => "SPECIAL:ALIFHAMZAHABOVE";
            public override string Description => "SPECIAL:ALIFHAMZAHABOVE:INFLECTOR_DESCRIPTION";
        }

        private class AlifHamzahBelowInflector : CombinedDiacriticsInflector
        {
            public AlifHamzahBelowInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "إ";
            public override string Name => "SPECIAL:ALIFHAMZAHBELOW";
            public override string Description => "SPECIAL:ALIFHAMZAHBELOW:INFLECTOR_DESCRIPTION";
        }

        private class LamAlifMaddahInflector : CombinedDiacriticsInflector
        {
            public LamAlifMaddahInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "لآ";
            public override string Name => "SPECIAL:LAMALIFMADDAH";
            public override string Description => "SPECIAL:LAMALIFMADDAH:INFLECTOR_DESCRIPTION";
        }

        private class LamAlifHamzahBelowInflector : CombinedDiacriticsInflector
        {
            public LamAlifHamzahBelowInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "لإ";
            public override string Name => "SPECIAL:LAMALIFHAMZAHBELOW";
            public override string Description => "SPECIAL:LAMALIFHAMZAHBELOW:INFLECTOR_DESCRIPTION";
        }

        private class LamAlifHamzahAboveInflector : CombinedDiacriticsInflector
        {
            public LamAlifHamzahAboveInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            protected override string DiacriticChar => "لأ";
            public override string Name => "SPECIAL:LAMALIFHAMZAHABOVE";
            public override string Description => "SPECIAL:LAMALIFHAMZAHABOVE:INFLECTOR_DESCRIPTION";
        }

        /// <summary>
        /// Base class for the single-mark inflectors. Subclasses override only DiacriticChar, Name
        /// and Description, so all of them share this TryInflect.
        /// </summary>
        private class DiacriticsInflector : IInflector
        {
            protected readonly ArabicLanguageModel _languageModel;
            /// <summary>
            /// Starts empty, and nothing in this file adds to it.
            /// </summary>
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();

            public DiacriticsInflector(ArabicLanguageModel arabicLanguageModel)
            {
                _languageModel = arabicLanguageModel;
            }

            /// <summary>
            /// Each subclass overrides this with the mark it appends.
            /// </summary>
            protected virtual string DiacriticChar => "";
            public ILanguageModel LanguageModel => _languageModel;
            public virtual string Name => "";
            public virtual string Description => "";

            /// <summary>
            /// Returns null when the mark may not be added; otherwise returns a token from the
            /// model whose text is the original elements followed by DiacriticChar. Example: for a
            /// letter followed by fathah, the fathah inflector finds a non-shaddah mark last and
            /// returns null, while the shaddah inflector appends its mark and produces three
            /// elements.
            /// </summary>
            public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                // Works on the string entries returned by GetUnicodeChars, which is why each entry
                // is compared as a string and tested with char.IsLetter(string, 0).
                var t = wordToken.Text.GetUnicodeChars().ToList();

                if (t.Count == 0)
                {
                    return null;
                }

                // The new mark will follow this element, which must be a letter or a member of
                // DiacriticChars; a final digit or punctuation sign makes the inflector decline.
                var charBeforeDiacritic = t[t.Count - 1];

                if (!char.IsLetter(charBeforeDiacritic, 0) && !_languageModel.DiacriticChars.Contains(charBeforeDiacritic))
                {
                    return null;
                }

                if (t.Count > 1)
                {
                    var charBeforeCharBeforeDiacritic = t[t.Count - 2];

                    // For any non-shaddah mark, refuse when either of the last two elements is a
                    // mark other than shaddah. This keeps vowels from stacking and blocks a mark
                    // after a vowel-plus-shaddah pair, while a letter followed by a shaddah still
                    // accepts a vowel because the shaddah is exempt here.
                    if (DiacriticChar != ShaddahChar && _languageModel.DiacriticChars.Contains(charBeforeDiacritic) && charBeforeDiacritic != ShaddahChar ||
                        DiacriticChar != ShaddahChar && _languageModel.DiacriticChars.Contains(charBeforeCharBeforeDiacritic) && charBeforeCharBeforeDiacritic != ShaddahChar)
                    {
                        return null;
                    }

                    // For the shaddah itself, refuse when either of the last two elements is
                    // already a shaddah; it may still follow a vowel, so a letter plus fathah
                    // becomes letter, fathah, shaddah.
                    if (DiacriticChar == ShaddahChar && charBeforeDiacritic == ShaddahChar ||
                        DiacriticChar == ShaddahChar && charBeforeCharBeforeDiacritic == ShaddahChar)
                    {
                        return null;
                    }
                }
                else if (DiacriticChar != ShaddahChar && _languageModel.DiacriticChars.Contains(charBeforeDiacritic) && charBeforeDiacritic != ShaddahChar ||
                    DiacriticChar == ShaddahChar && charBeforeDiacritic == ShaddahChar)
                {
                    // With a single element, the same two rules apply, checked against that
                    // element only.
                    return null;
                }

                // The mark becomes one more element, and the list is joined back into text below.
                t.Add(DiacriticChar);

                // The result token comes from the model with noInPlace passed through, and only
                // its Text is set here.
                var nWt = _languageModel.GetWordToken(wordToken, noInPlace);
                nWt.Text = string.Concat(t);

                return nWt;
            }
        }

        /// <summary>
        /// Used for the alif and lam-alif groups. It keeps the empty-text check and the final
        /// letter-or-mark check but skips every stacking rule, so a token that ends in a vowel mark
        /// still receives the group.
        /// </summary>
        private class CombinedDiacriticsInflector : DiacriticsInflector
        {
            public CombinedDiacriticsInflector(ArabicLanguageModel arabicLanguageModel) : base(arabicLanguageModel)
            { }

            public override IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false)
            {
                var t = wordToken.Text.GetUnicodeChars().ToList();

                if (t.Count == 0)
                {
                    return null;
                }

                var charBeforeDiacritic = t[t.Count - 1];

                if (!char.IsLetter(charBeforeDiacritic, 0) && !_languageModel.DiacriticChars.Contains(charBeforeDiacritic))
                {
                    return null;
                }

                // The whole group string is added as a single list entry; string.Concat then gives
                // the same text as adding its characters one by one.
                t.Add(DiacriticChar);

                var nWt = _languageModel.GetWordToken(wordToken, noInPlace);
                nWt.Text = string.Concat(t);

                return nWt;
            }
        }

        #endregion Inflectors
    }
}
