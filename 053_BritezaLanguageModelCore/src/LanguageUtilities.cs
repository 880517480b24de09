using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Briteza.LanguageModel.Core
{
    public static partial class LanguageUtilities
    {
        public static CultureInfo TryGetCultureInfo(this string isoLanguageCode, bool checkForKnownInvalidCodes = false)
        {
            // Listed codes are replaced before lookup; the recursive call leaves
            // checkForKnownInvalidCodes false, so the replacement is never looked up again.
            if (checkForKnownInvalidCodes && KnownInvalidCultureCodes.TryGetValue(isoLanguageCode, out var replacementCode)) return TryGetCultureInfo(replacementCode);

            try
            {
                // Only CultureNotFoundException becomes null; a null code still throws.
                return new CultureInfo(ConformToDotNet(isoLanguageCode));
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        public static string GetIsoCode(CultureInfo cultureInfo)
        {
            return ConformToIso(cultureInfo.Name);
        }

        /// <summary>
        /// Conform an ISO format (underscore parsed, Language2_COUNTRY2) language code to .NET format (dash separated,
        /// language2-COUNTRY2).
        /// </summary>
        public static string ConformToDotNet(this string language)
        {
            // "EN_us" becomes "en-US"; parts after the second are dropped, so "zh_Hans_CN" becomes
            // "zh-HANS".
            var parts = language.Replace("_", "-").Split('-');
            var neutralLanguage = parts[0].ToLowerInvariant();
            var specificCulture = parts.Length >= 2 ? parts[1].ToUpperInvariant() : null;

            return specificCulture == null ? neutralLanguage : neutralLanguage + "-" + specificCulture;
        }

        public static string GetStaticLanguageResourcePath(string rootPath, string language, string resourceName)
        {
            // The language is used exactly as passed, e.g.
            // root/Data/LanguageModels/lang_en_US/name for "en_US".
            return Path.Combine(rootPath, "Data", "LanguageModels", "lang_" + language, resourceName);
        }

        /// <summary>
        /// Conform a .NET format (dash separated, language2-COUNTRY2) language code to ISO format (underscore parsed,
        /// language2_COUNTRY2).
        /// </summary>
        public static string ConformToIso(this string language)
        {
            var parts = language.Replace("-", "_").Split('_');
            var neutralLanguage = parts[0].ToLowerInvariant();
            // Unlike ConformToDotNet, a region is kept only with exactly two parts, so
            // "zh-Hans-CN" becomes just "zh".
            var specificCulture = parts.Length == 2 ? parts[1].ToUpperInvariant() : null;

            return specificCulture == null ? neutralLanguage : neutralLanguage + "_" + specificCulture;
        }

        public static string GetNeutralLanguage(this string language)
        {
            // "en-US" gives "en".
            return ConformToIso(language).Split('_').FirstOrDefault();
        }

        /// <summary>
        /// Process an IEnumerable of objects as a sequence of bigrams, and return the result as an IEnumerable of the
        /// bigram type TBigram created by the provided bigram factory Func. For example, an
        /// IEnumerable&lt;string> of tokens passed in to generate a tokenized corpus text can be converted to an
        /// IEnumerable&lt;Edge> composed of Edge structs, which is a TBigram, created from the bigram factory
        /// Func&lt;Node, Node, Edge>.
        /// </summary>
        public static IEnumerable<TBigram> Bigrams<T, TBigram>(this IEnumerable<T> items, System.Func<T, T, TBigram> bigramFactory, T tailPadding = default)
        {
            using (var enumerator = items.GetEnumerator())
            {
                // An empty sequence yields no bigrams at all, not even a padded one.
                if (!enumerator.MoveNext()) yield break;

                var previous = enumerator.Current;
                while (enumerator.MoveNext())
                {
                    var next = enumerator.Current;
                    yield return bigramFactory(previous, next);
                    previous = next;
                }

                // The last item is paired with tailPadding, so the count of bigrams equals the
                // count of items: a,b,c gives (a,b), (b,c), (c,padding).
                yield return bigramFactory(previous, tailPadding);
            }
        }

        /// <summary>
        /// Process an IEnumerable of objects as a sequence of n-grams, and return the result as a contiguous
        /// IEnumerable (sliding window) comprised of slices of the original enumerable with a count of
        /// <paramref name="n">n</paramref>. Thus, if n == 2, instead of enumerating each item as a token in sequence,
        /// the sliding window will be an enumeration of 2 tokens each, and the number of items in the enumeration will
        /// be one less than the number of items in the original sequence.
        /// <para />
        /// This is useful, for example, when going from an enumerated IEnumerable&lt;string> of word Tokens to an
        /// enumerated IEnumerable&lt;IReadOnlyList&lt;Token&lt;string>>> of word NGrams.
        /// <para />
        /// We use IReadOnlyList because while the IEnumerable also only supports read access, we know the IList backing
        /// the returned result will be mutable, and IReadOnlyList is an appropriate lightweight yet informative return
        /// type.
        /// <para />
        /// Optional padding factory funcs may be passed in to produce padding the head and/or tail with additional items.
        /// <para />
        /// Padding factories may generate a "causal integer," such as the integers negatively indexed from the current
        /// item as in the example below.
        /// <para />
        /// https://en.wikipedia.org/wiki/N-gram <br />
        /// https://en.wikipedia.org/wiki/Causal_system
        /// </summary>
        /// <example>
        /// var ngrams = new[] {"foo", "bar", "baz", "additional", "items"}.NGrams(2, i => "start_"+i, i => "end_"+i);
        /// <p>
        /// Produces:
        /// <p>
        ///     {"start_-1", "foo"} <br />
        ///     {"foo", "bar"} <br />
        ///     {"bar", "baz"} <br />
        ///     {"baz", "additional"} <br />
        ///     {"additional", "items"} <br />
        ///     {"items", "end_1"} <br />
        /// </example>
        public static IEnumerable<IReadOnlyList<T>> NGrams<T>(this IEnumerable<T> items, int n, System.Func<int, T> factoryHeadPadding = null, System.Func<int, T> factoryTailPadding = null)
        {
            // A window size below one yields nothing.
            if (n < 1) yield break;

            var buffer = new List<T>();
            // Head padding gets indexes -n+1 to -1, e.g. n = 3 gives -2 and -1.
            IEnumerable<T> paddedItems = factoryHeadPadding == null
                ? items
                : Enumerable.Range(-n + 1, n - 1).Select(i => factoryHeadPadding(i)).Concat(items);

            if (factoryTailPadding != null)
                paddedItems = paddedItems.Concat(Enumerable.Range(1, n - 1).Select(i => factoryTailPadding(i)));

            using (var enumerator = paddedItems.GetEnumerator())
            {
                // If the padded sequence holds fewer than n items, no window is produced;
                // otherwise m items give m-n+1 windows.
                for (var i = 0; i < n; i++)
                    if (!enumerator.MoveNext())
                        yield break;
                    else
                        buffer.Add(enumerator.Current);

                // The same list instance is yielded every time and changed on the next step, so a
                // caller keeping a window must copy it first.
                yield return buffer;

                while (enumerator.MoveNext())
                {
                    buffer.RemoveAt(0);
                    buffer.Add(enumerator.Current);
                    yield return buffer;
                }
            }
        }

        /// <summary>
        /// Keys match only as spelled here, case and separator included, so "no_NO" is not
        /// replaced.
        /// </summary>
        private static readonly Dictionary<string, string> KnownInvalidCultureCodes = new Dictionary<string, string>
        {
            { "en-SCT", "en" },
            { "no-NO", "no" },
            { "gb-SE", "sv" },
            { "sc-SE", "sv" },
            { "ar-001", "ar" }
        };
    }
}
