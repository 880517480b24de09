using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briteza.LanguageModel.Core;

namespace Briteza.LanguageModel.Spanish
{
    /// <inheritdoc />
    /// <summary>
    /// Performs symbolic resolution of contractions involving object pronouns in Spanish.
    /// In Spanish, object pronouns (clitics) can be attached to the end of verb forms.  Besides
    /// being a signal that the verb's object has been converted from a noun to a pronoun, the ending
    /// acts as a grammatical operator to derive a unique verb form out of the base by forcing particular
    /// stress assignments or other morphophonological transformations.  Although the term "contraction"
    /// is used to refer to these suffixes, they often increase the length of the verb, as well as the
    /// number of words in the input string.
    /// </summary>
    public class PronounContractionModel : IContractionModel
    {
        private readonly ILexicon _spanishLexicon;
        private readonly ITokenNormalizer _tokenNormalizer;

        /// <summary>
        /// Instantiates an IContractionModel for Spanish.
        /// </summary>
        /// <param name="tokenNormalizer"></param>
        /// <param name="spanishLexicon"></param>
        public PronounContractionModel(ITokenNormalizer tokenNormalizer, ILexicon spanishLexicon)
        {
            _tokenNormalizer = tokenNormalizer;
            _spanishLexicon = spanishLexicon;
        }

        /// <summary>
        /// Returns the contraction if the second word is a contraction of the first; otherwise returns null
        /// (case insensitive).
        /// </summary>
        /// <param name="firstWord"></param>
        /// <param name="secondWord"></param>
        /// <param name="usage"></param>
        /// <param name="resymbolate"></param>
        public string GetContraction(string firstWord, string secondWord, out ContractionUsage usage, out bool resymbolate)
        {
            // Both out values are set first so that every early null return leaves them defined;
            // usage defaults to 0.
            resymbolate = false;
            usage = 0;

            // Rejecting anything that is not an object pronoun here skips every lexicon lookup on
            // the first word.
            var part2 = _tokenNormalizer.Normalize(secondWord);
            // If the second word is not one of these words, it's
            // probably not what we're looking for
            if (!ObjectPronounsWordSet.Contains(part2))
            {
                return null;
            }

            var part1 = _tokenNormalizer.Normalize(firstWord);

            // The infinitive's stress falls on its last syllable, which becomes the penultimate
            // one, so no written accent is needed: "ver" + "lo" gives "verlo".
            if (IsVerbInfinitive(part1))
            {
                return firstWord + secondWord;
            }

            // Always use the attached word form, since only one contracted form is expected.
            if (IsVerbImperative(part1))
            {
                if (part1.Equals("para") && (part2.Equals("la") || part2.Equals("lo") || part2.Equals("las") || part2.Equals("los")))
                {
                    return null;
                }

                // If the first word isn't already accented, it must receive an accent,
                // since clitics are unstressed and don't carry accents.
                if (!HasAccent(part1))
                {
                    // The indices come from the normalized word but are applied to firstWord, so
                    // normalization must keep character positions. Example: "mira" gives [1, 3],
                    // index 1 is accented, and "mira" + "lo" becomes "míralo".
                    var vowels = FindSyllablePrimaryVowelIndices(part1).ToArray();
                    var numVowelGroups = vowels.Length;
                    // A single vowel group gets no accent: "da" + "lo" stays "dalo".
                    if (numVowelGroups > 1)
                    {
                        var accentedIndex = vowels[numVowelGroups - 2];
                        var newFirst = AddAccent(firstWord, accentedIndex);
                        return newFirst + secondWord;
                    }
                }
                return firstWord + secondWord;
            }
            if (IsVerbGerund(part1))
            {
                // Same as for imperatives above
                if (!HasAccent(part1))
                {
                    // Example: "hablando" gives [1, 4, 7], index 4 is accented, and the result is
                    // "hablándolo".
                    var vowels = FindSyllablePrimaryVowelIndices(part1).ToArray();
                    var numVowelGroups = vowels.Length;
                    if (numVowelGroups > 1)
                    {
                        var accentedIndex = vowels[numVowelGroups - 2];
                        var newFirst = AddAccent(firstWord, accentedIndex);
                        return newFirst + secondWord;
                    }
                }
                return firstWord + secondWord;
            }

            // The first word may already carry a clitic, as in "dame" + "lo". Splits come in list
            // order, so "nos" is tried before "os". Later splits are tried only when an earlier
            // split matches no verb branch.
            var splits = SplitSuffix(part1, OrderedIndirectObjectPronouns);

            foreach (var split in splits)
            {
                var wordPart = split.Item1;
                var pronounPart = split.Item2;
                // Before a second pronoun, le/les becomes se: "dale" + "lo" gives "dáselo".
                if (pronounPart.Equals("le") || pronounPart.Equals("les"))
                {
                    pronounPart = "se";
                }

                // If attached to an infinitive, the clitic is attached.
                if (IsVerbInfinitive(wordPart))
                {
                    // This cannot be attached to an infinitive, e.g. nosme
                    if (!DirectObjectPronounsWordSet.Contains(part2))
                    {
                        return null;
                    }

                    // Two clitics push stress to the antepenultimate syllable, so the last vowel
                    // group of the stem takes the accent: "dar" + "me" + "lo" gives "dármelo".
                    var vowels = FindSyllablePrimaryVowelIndices(wordPart).ToArray();
                    var numVowelGroups = vowels.Length;
                    if (numVowelGroups > 0)
                    {
                        var accentedIndex = vowels[numVowelGroups - 1];
                        var newFirst = AddAccent(wordPart, accentedIndex);
                        return newFirst + pronounPart + secondWord;
                    }
                    return wordPart + pronounPart + secondWord;
                }

                // The accent check uses the raw first word, but the lexicon lookup uses the stem
                // with its accents removed.
                var hasAccent = HasAccent(firstWord);

                var unaccentedPart = hasAccent ? RemoveAccents(wordPart) : null;

                if (hasAccent && IsVerbImperative(unaccentedPart))
                {
                    // Imperative + clitics is an allowed construct.
                    if (!DirectObjectPronounsWordSet.Contains(part2))
                    {
                        return null;
                    }

                    var vowels = FindSyllablePrimaryVowelIndices(wordPart).ToArray();
                    var numVowelGroups = vowels.Length;
                    if (numVowelGroups > 1)
                    {
                        // By default, this will keep the accent on the verb and ignore the attached
                        // object pronouns (other than changing stress)
                        var accentedIndex = vowels[numVowelGroups - 2];
                        var newFirst = AddAccent(wordPart, accentedIndex);
                        return newFirst + pronounPart + secondWord;
                    }

                    if (numVowelGroups == 1)
                    {
                        var accentedIndex = vowels[0];
                        var newFirst = AddAccent(wordPart, accentedIndex);
                        return newFirst + pronounPart + secondWord;
                    }
                    // A stem with no vowel group is joined without any accent.
                    return wordPart + pronounPart + secondWord;
                }

                // Command form, so normalize and check - dime, verme, allegate, mira
                if (IsVerbImperative(wordPart))
                {
                    // This is a litle different from the gerund and regular verb rules in that the 
                    // accent stays on the root and would be 
                    // on the penultimate vowel even with the accented indirect object ending added.
                    if (!DirectObjectPronounsWordSet.Contains(part2))
                    {
                        return null;
                    }

                    var vowels = FindSyllablePrimaryVowelIndices(wordPart).ToArray();
                    var numVowelGroups = vowels.Length;

                    if (numVowelGroups == 1)
                    {
                        var accentedIndex = vowels[0];
                        var uAccentedPart = AddAccent(wordPart, accentedIndex);
                        return uAccentedPart + pronounPart + secondWord;
                    }
                    if (numVowelGroups > 1)
                    {
                        var accentedIndex = vowels[numVowelGroups - 2];
                        var uAccentedPart = AddAccent(wordPart, accentedIndex);
                        return uAccentedPart + pronounPart + secondWord;
                    }
                    return wordPart + pronounPart + secondWord;
                }

                if (hasAccent && IsVerbGerund(unaccentedPart))
                {
                    if (!DirectObjectPronounsWordSet.Contains(part2))
                    {
                        return null;
                    }

                    var vowels = FindSyllablePrimaryVowelIndices(wordPart).ToArray();
                    var numVowelGroups = vowels.Length;

                    if (numVowelGroups > 1)
                    {
                        var accentedIndex = vowels[numVowelGroups - 2];
                        var uAccentedPart = AddAccent(wordPart, accentedIndex);
                        return uAccentedPart + pronounPart + secondWord;
                    }
                    return wordPart + pronounPart + secondWord;
                }

                // If not accented and is gerund (hablandole)
                if (IsVerbGerund(wordPart))
                {
                    if (!DirectObjectPronounsWordSet.Contains(part2))
                    {
                        return null;
                    }

                    var vowels = FindSyllablePrimaryVowelIndices(wordPart).ToArray();
                    var numVowelGroups = vowels.Length;

                    if (numVowelGroups > 1)
                    {
                        var accentedIndex = vowels[numVowelGroups - 2];
                        var uAccentedPart = AddAccent(wordPart, accentedIndex);
                        return uAccentedPart + pronounPart + secondWord;
                    }
                    return wordPart + pronounPart + secondWord;
                }
            }

            // No split produced a known verb form.
            return null;
        }

        /// <inheritdoc />
        /// <summary>
        /// Returns the morphemes (verb followed by contracted pronoun(s)) of the contraction, if the word
        /// is a contraction (case insensitive); otherwise returns null.  NOTE: Heuristic.
        /// </summary>
        /// <param name="contraction"></param>
        public IEnumerable<string> GetMorphemes(string contraction)
        {
            // Contracted forms carry an accent that the bare verb lacks, so an accented stem is
            // looked up again without the accent, as "dá" becomes "da".
            Func<string, bool> checkIfVerb = (normalizedWord) =>
            {
                if (IsVerbInfinitive(normalizedWord) || IsVerbGerund(normalizedWord) || IsVerbImperative(normalizedWord))
                {
                    return true;
                }
                // If the word is accented, remove the accent and try again.
                if (HasAccent(normalizedWord))
                {
                    var unaccentedPart = RemoveAccents(normalizedWord);
                    return IsVerbInfinitive(unaccentedPart) || IsVerbGerund(unaccentedPart) || IsVerbImperative(unaccentedPart);
                }
                return false;
            };

            // We can make the assumption that there will only ever be up to two object pornouns attached
            foreach (var split in SplitSuffix(_tokenNormalizer.Normalize(contraction), OrderedObjectPronouns))
            {
                if (checkIfVerb(split.Item1))
                {
                    // Pieces are cut from the original string using lengths measured on the
                    // normalized form, which keeps the caller's casing. This relies on
                    // normalization not changing the length.
                    var verb = contraction.Substring(0, split.Item1.Length);
                    var pronoun = contraction.Substring(split.Item1.Length);
                    return TwoItemEnumerable(verb, pronoun);
                }
                foreach (var innerSplit in SplitSuffix(split.Item1, OrderedObjectPronouns))
                {
                    if (checkIfVerb(innerSplit.Item1))
                    {
                        var verb = contraction.Substring(0, innerSplit.Item1.Length);
                        var pronoun1 = contraction.Substring(innerSplit.Item1.Length, innerSplit.Item2.Length);
                        var pronoun2 = contraction.Substring(split.Item1.Length);
                        return ThreeItemEnumerable(verb, pronoun1, pronoun2);
                    }
                }
            }

            return null;
        }

        private bool IsVerbInfinitive(string word)
        {
            return _spanishLexicon.IsMemberOf(word, "VR");
        }

        private bool IsVerbImperative(string word)
        {
            // Forms in the VMM2P subclass are excluded even though they are also in VMM.
            return _spanishLexicon.IsMemberOfPosSubclass(word, "VMM", "")
              && !_spanishLexicon.IsMemberOfPosSubclass(word, "VMM2P", "");
        }

        private bool IsVerbGerund(string normalizedWord)
        {
            return _spanishLexicon.IsMemberOf(normalizedWord, "VG");
        }

        private static IEnumerable<T> TwoItemEnumerable<T>(T item1, T item2)
        {
            yield return item1;
            yield return item2;
        }

        private static IEnumerable<T> ThreeItemEnumerable<T>(T item1, T item2, T item3)
        {
            yield return item1;
            yield return item2;
            yield return item3;
        }

        /// <summary>
        /// The comparison is ordinal and the results are lazy. A suffix equal to the whole word
        /// yields an empty stem.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> SplitSuffix(string normalizedWord, IEnumerable<string> possibleSuffixes)
        {
            foreach (var suffix in possibleSuffixes)
            {
                if (normalizedWord.EndsWith(suffix, StringComparison.Ordinal))
                {
                    yield return new Tuple<string, string>(normalizedWord.Substring(0, normalizedWord.Length - suffix.Length), suffix);
                }
            }
        }

        /// <summary>
        /// Only lowercase accented vowels are recognized here.
        /// </summary>
        private static bool HasAccent(string normalizedWord)
        {
            return normalizedWord.Cast<char>().Any(c => AccentedVowels.Contains(c));
        }

        /// <summary>
        /// Both cases are mapped; ñ, ü and all other characters pass through unchanged.
        /// </summary>
        private static string RemoveAccents(string normalizedWord)
        {
            var builder = new StringBuilder();
            foreach (var c in normalizedWord)
            {
                char noAccent;
                builder.Append(RemoveAccentMap.TryGetValue(c, out noAccent) ? noAccent : c);
            }
            return builder.ToString();
        }

        /// <summary>
        /// An out-of-range index, a consonant or an already accented vowel returns the word
        /// unchanged.
        /// </summary>
        private static string AddAccent(string word, int characterIndex)
        {
            if (characterIndex < 0 || characterIndex > word.Length - 1)
            {
                return word;
            }
            var c = word[characterIndex];
            char withAccent;
            if (!AddAccentMap.TryGetValue(c, out withAccent))
            {
                return word;
            }
            var builder = new StringBuilder();
            builder.Append(word.Substring(0, characterIndex));
            builder.Append(withAccent);
            builder.Append(word.Substring(characterIndex + 1));
            return builder.ToString();
        }

        /// <summary>
        /// Yields one index per vowel run: the accented vowel if the run has one, otherwise the
        /// run's last vowel. Only lowercase vowels count, and "y" is not a vowel. Example: "pueda"
        /// gives [2, 4], because "ue" is one run.
        /// </summary>
        private static IEnumerable<int> FindSyllablePrimaryVowelIndices(string normalizedWord)
        {
            if (string.IsNullOrEmpty(normalizedWord))
            {
                yield break;
            }
            else if (normalizedWord.Length == 1)
            {
                if (Vowels.Contains(normalizedWord[0]))
                {
                    yield return 0;
                    yield break;
                }
                else
                {
                    yield break;
                }
            }

            // The loop starts at 1, so the first character's state is set up here.
            var inVowelRun = Vowels.Contains(normalizedWord[0]);
            var returnedAccentedVowel = AccentedVowels.Contains(normalizedWord[0]);
            if (returnedAccentedVowel)
            {
                yield return 0;
            }
            for (var i = 1; i < normalizedWord.Length; ++i)
            {
                var c = normalizedWord[i];
                if (Vowels.Contains(c))
                {
                    inVowelRun = true;
                    if (AccentedVowels.Contains(c))
                    {
                        if (!returnedAccentedVowel)
                        {
                            yield return i;
                        }
                        returnedAccentedVowel = true;
                    }
                }
                else if (inVowelRun)
                {
                    if (!returnedAccentedVowel)
                    {
                        // This could be either the syllable durring which the vowel run ended, or right at the end of the word before a consonant
                        yield return i - 1;
                    }
                    // Once a run has yielded its accented vowel, the rest of that run is skipped
                    // until a consonant resets the flags.
                    returnedAccentedVowel = inVowelRun = false;
                }
            }
            // In Spanish, there will always be at least one vowel that gets stressed, so just return
            // the last one in the run at the end of the word.
            //   Also, no need to set the two booleans to false in the case of an accented vowel, since we've
            // already yielded it.
            if (inVowelRun && !returnedAccentedVowel)
            {
                // A word ending in a vowel run yields the run's last index, as 7 for "hablando".
                yield return normalizedWord.Length - 1;
            }
        }

        /// <summary>
        /// Three-letter pronouns precede their two-letter tails ("nos" before "os", "les" before
        /// "le"), so the longer suffix is tried first.
        /// </summary>
        private static readonly List<string> OrderedObjectPronouns
          = new List<string> { "nos", "los", "las", "les", "me", "te", "lo", "la", "os", "le", "se" };

        private static readonly List<string> OrderedDirectObjectPronouns
          = new List<string> { "nos", "los", "las", "me", "te", "lo", "la", "os" };

        private static readonly List<string> OrderedIndirectObjectPronouns
          = new List<string> { "nos", "les", "me", "te", "le", "se", "os" };

        private static readonly IWordSet ObjectPronounsWordSet = new WordSet(OrderedObjectPronouns);
        private static readonly IWordSet DirectObjectPronounsWordSet = new WordSet(OrderedDirectObjectPronouns);
        private static readonly IWordSet IndirectObjectPronounsWordSet = new WordSet(OrderedIndirectObjectPronouns);

        private static readonly Dictionary<char, char> RemoveAccentMap = new Dictionary<char, char>
    {
      {'Á', 'A'},  {'É', 'E'}, {'Í', 'I'}, {'Ó', 'O'}, {'Ú', 'U'},
      {'á', 'a'},  {'é', 'e'}, {'í', 'i'}, {'ó', 'o'}, {'ú', 'u'},
    };

        private static readonly Dictionary<char, char> AddAccentMap = new Dictionary<char, char>
    {
      {'A', 'Á'},  {'E', 'É'}, {'I', 'Í'}, {'O', 'Ó'}, {'U', 'Ú'},
      {'a', 'á'},  {'e', 'é'}, {'i', 'í'}, {'o', 'ó'}, {'u', 'ú'},
    };

        private static readonly HashSet<char> Vowels = new HashSet<char>
    {
      'a', 'e', 'i', 'o', 'u', 'á', 'é', 'í', 'ó', 'ú'
    };

        private static readonly HashSet<char> AccentedVowels = new HashSet<char>
    {
      'á', 'é', 'í', 'ó', 'ú'
    };

        private static readonly HashSet<string> GerundSuffixes = new HashSet<string>
    {
      "ando",
      "iendo",
      "yendo",
      "ñendo",
      "ándo",
      "iéndo",
      "yéndo",
      "ñéndo"
    };
    }
}
