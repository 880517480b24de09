/*
 * Private inflector types for the German model, built around the model's IInflector interface.
 * Three wrappers hold a base inflector and change when its result is kept or what is tried after
 * it fails: one filters by the ending, one retries on the root of a split compound, and one
 * appends a fixed suffix. PrefixInflector and its subclasses put a fixed prefix in front of the
 * word instead. The wrappers pass the base inflector a token made by the model's GetWordToken with
 * the caller's noInPlace flag, not the caller's token itself.
 */
namespace Briteza.LanguageModel.German {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Briteza.LanguageModel.Core;
    using Briteza.LanguageModel.Core.EntityModel;
    using Briteza.LanguageModel.Core.Impl;
    using SQLite.Net;
    using SQLite.Net.Interop;

    public partial class GermanLanguageModel : LanguageModel {
        private partial class GermanGrammarProcessors {
        }

        /// <summary>
        /// Keeps the base inflector's result only when the input ends in a letter and the inflected
        /// text ends in "s" or "S". Any other result becomes null.
        /// </summary>
        private class DeterminerNominativeNeuterWrapperInflector : IInflector {
            private readonly IInflector _baseInflector;
            private readonly GermanLanguageModel _languageModel;
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();
            public DeterminerNominativeNeuterWrapperInflector(GermanLanguageModel lm, IInflector inflector, string name, string description) {
                _languageModel = lm;
                _baseInflector = inflector;
                Name = name;
                Description = description;
            }
            public ILanguageModel LanguageModel { get { return _languageModel; } }
            public virtual string Name { get; }
            public virtual string Description { get; }
            public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false) {
                // GetUnicodeChars yields strings, so each element is tested through
                // char.IsLetter(string, 0) and compared with ToLower rather than as a char.
                var wordTokenUnicodeChars = wordToken.Text.GetUnicodeChars().ToList();
                if (wordTokenUnicodeChars.Count == 0) { return null; }
                if (!char.IsLetter(wordTokenUnicodeChars[wordTokenUnicodeChars.Count - 1], 0)) { return null; }
                // The base inflector gets the clone from GetWordToken. noInPlace only reaches
                // GetWordToken, and the base call runs with its default.
                var cloned = _languageModel.GetWordToken(wordToken, noInPlace);
                var inflectWordToken = _baseInflector.TryInflect(cloned);
                if (inflectWordToken != null) {
                    var inflectWordTokenUnicodeChars = inflectWordToken.Text.GetUnicodeChars().ToList();
                    // Only the last element is checked, so "das" passes and "der" is turned into
                    // null even though the base inflector succeeded.
                    if (inflectWordTokenUnicodeChars[inflectWordTokenUnicodeChars.Count - 1].ToLower() != "s") { return null; }
                    return inflectWordToken;
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Falls back to compound splitting when the base inflector can't handle the whole word. It
        /// inflects the root of the first parse and glues that parse's first affix back on in
        /// front.
        /// </summary>
        private class PrefixedWordWrapperInflector : IInflector {
            private readonly IInflector _baseInflector;
            private readonly GermanLanguageModel _languageModel;
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();
            public PrefixedWordWrapperInflector(GermanLanguageModel lm, IInflector inflector, string name, string description) {
                _languageModel = lm;
                _baseInflector = inflector;
                Name = name;
                Description = description;
            }
            public ILanguageModel LanguageModel { get { return _languageModel; } }
            public virtual string Name { get; }
            public virtual string Description { get; }
            public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false) {
                var cloned = _languageModel.GetWordToken(wordToken, noInPlace);
                var inflectWordToken = _baseInflector.TryInflect(cloned);
                if (inflectWordToken != null) { return inflectWordToken; }
                // TrySeparateCompoundedWords is lazy, and each FirstOrDefault below reruns it. If
                // the verb prefix "auf" is split from "aufstehen", the first parse has Root
                // "stehen" and Affixes ["auf"].
                var words = GermanTokenizer.TrySeparateCompoundedWords(wordToken.Text);
                // When the word splits nowhere, the first parse is the default struct, whose Root
                // is null, so an empty token is inflected.
                var compoundWordBase = new WordToken(words.FirstOrDefault().Root ?? string.Empty, _languageModel);
                IWordToken inflectCompoundWordBase = _baseInflector.TryInflect(compoundWordBase);
                if (inflectCompoundWordBase == null) { return null; }
                // Continuing the example, the inflected form of "stehen" gets "auf" prepended. An
                // ADJ parse comes first when present, and then its first affix is a suffix that is
                // still placed in front.
                return new WordToken(words.FirstOrDefault().Affixes.FirstOrDefault() + inflectCompoundWordBase.Text, _languageModel);
            }
        }

        /// <summary>
        /// Falls back to appending a fixed Suffix when the base inflector returns null. Input that
        /// is empty or ends in a non-letter gives null.
        /// </summary>
        private class SuffixedWordWrapperInflector : IInflector {
            private readonly IInflector _baseInflector;
            private readonly GermanLanguageModel _languageModel;
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();
            public SuffixedWordWrapperInflector(GermanLanguageModel germanLanguageModel, IInflector baseInflector, string suffix, string name, string description) {
                _languageModel = germanLanguageModel;
                _baseInflector = baseInflector;
                Suffix = suffix;
                Name = name;
                Description = description;
            }
            protected virtual string Suffix { get; }
            public ILanguageModel LanguageModel { get { return _languageModel; } }
            public virtual string Name { get; }
            public virtual string Description { get; }
            public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false) {
                var cloned = _languageModel.GetWordToken(wordToken, noInPlace);
                var inflectWordToken = _baseInflector.TryInflect(cloned);
                // A result from the base inflector wins, and the suffix is then never added.
                if (inflectWordToken != null) { return inflectWordToken; }
                var wordTokenUnicodeChars = wordToken.Text.GetUnicodeChars().ToList();
                if (wordTokenUnicodeChars.Count == 0) { return null; }
                if (!char.IsLetter(wordTokenUnicodeChars[wordTokenUnicodeChars.Count - 1], 0)) { return null; }
                // A fresh GetWordToken result is taken here instead of reusing the token that was
                // already handed to the base inflector.
                cloned = _languageModel.GetWordToken(wordToken, noInPlace);
                wordTokenUnicodeChars.AddRange(Suffix.GetUnicodeChars());
                // For a word "Haus" and a suffix "chen", the joined text is lowercased to
                // "hauschen", and MatchFirstCharUpper then gets the original "Haus" as its
                // reference. The returned token is the clone with only its Text replaced.
                cloned.Text = _languageModel.Tokenizer.MatchFirstCharUpper(string.Concat(wordTokenUnicodeChars).ToLower(), wordToken.Text);
                return cloned;
            }
        }

        /// <summary>
        /// Base for fixed-prefix inflectors. Subclasses override only Prefix, Name and Description,
        /// and TryInflect does all the work.
        /// </summary>
        private class PrefixInflector : IInflector {
            private readonly GermanLanguageModel _languageModel;
            public HashSet<string> PosClassNames { get; } = new HashSet<string>();
            public PrefixInflector(GermanLanguageModel germanLanguageModel) {
                _languageModel = germanLanguageModel;
            }
            /// <summary>
            /// An empty prefix here means the base class itself returns the word lowercased and
            /// then passed through MatchFirstCharUpper.
            /// </summary>
            protected virtual string Prefix { get { return ""; } }
            public ILanguageModel LanguageModel { get { return _languageModel; } }
            public virtual string Name { get { return ""; } }
            public virtual string Description { get { return ""; } }
            public virtual IWordToken TryInflect(IWordToken wordToken, bool noInPlace = false) {
                var wordTokenUnicodeChars = wordToken.Text.GetUnicodeChars().ToList();
                if (wordTokenUnicodeChars.Count == 0) { return null; }
                if (!char.IsLetter(wordTokenUnicodeChars[wordTokenUnicodeChars.Count - 1], 0)) { return null; }
                var cloned = _languageModel.GetWordToken(wordToken, noInPlace);
                // The prefix code points are inserted before the word. For UnPrefixInflector,
                // "Glück" becomes "unglück", which is then handed to MatchFirstCharUpper with
                // "Glück" as the reference. A new WordToken is returned rather than the clone.
                wordTokenUnicodeChars.InsertRange(0, Prefix.GetUnicodeChars());
                return new WordToken(_languageModel.Tokenizer.MatchFirstCharUpper(string.Concat(wordTokenUnicodeChars).ToLower(), wordToken.Text), _languageModel);
            }
        }

        /// <summary>
        /// Each subclass differs only in the prefix string and its two identifier strings.
        /// </summary>
        private class ErzPrefixInflector : PrefixInflector {
            public ErzPrefixInflector(GermanLanguageModel germanLanguageModel)
                : base(germanLanguageModel) { }
            protected override string Prefix { get { return "erz"; } }
            public override string Name { get { return "SPECIAL:ERZ_PREFIX"; } }
            public override string Description { get { return "SPECIAL:ERZ_PREFIX:INFLECTOR_DESCRIPTION"; } }
        }

        private class MissPrefixInflector : PrefixInflector {
            public MissPrefixInflector(GermanLanguageModel germanLanguageModel)
                : base(germanLanguageModel) { }
            protected override string Prefix { get { return "miss"; } }
            public override string Name { get { return "SPECIAL:MISS_PREFIX"; } }
            public override string Description { get { return "SPECIAL:MISS_PREFIX:INFLECTOR_DESCRIPTION"; } }
        }

        private class UnPrefixInflector : PrefixInflector {
            public UnPrefixInflector(GermanLanguageModel germanLanguageModel)
                : base(germanLanguageModel) { }
            protected override string Prefix { get { return "un"; } }
            public override string Name { get { return "SPECIAL:UN_PREFIX"; } }
            public override string Description { get { return "SPECIAL:UN_PREFIX:INFLECTOR_DESCRIPTION"; } }
        }

        private class UrPrefixInflector : PrefixInflector {
            public UrPrefixInflector(GermanLanguageModel germanLanguageModel)
                : base(germanLanguageModel) { }
            protected override string Prefix { get { return "ur"; } }
            public override string Name { get { return "SPECIAL:UR_PREFIX"; } }
            public override string Description { get { return "SPECIAL:UR_PREFIX:INFLECTOR_DESCRIPTION"; } }
        }

        private class SuperPrefixInflector : PrefixInflector {
            public SuperPrefixInflector(GermanLanguageModel germanLanguageModel)
                : base(germanLanguageModel) { }
            protected override string Prefix { get { return "super"; } }
            public override string Name { get { return "SPECIAL:SUPER_PREFIX"; } }
            public override string Description { get { return "SPECIAL:SUPER_PREFIX:INFLECTOR_DESCRIPTION"; } }
        }

        private class MegaPrefixInflector : PrefixInflector {
            public MegaPrefixInflector(GermanLanguageModel germanLanguageModel)
                : base(germanLanguageModel) { }
            protected override string Prefix { get { return "mega"; } }
            public override string Name { get { return "SPECIAL:MEGA_PREFIX"; } }
            public override string Description { get { return "SPECIAL:MEGA_PREFIX:INFLECTOR_DESCRIPTION"; } }
        }
    }
}
