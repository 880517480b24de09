/*
 * Tags words with parts of speech from a model kept in a read-only SQLite database. A word found
 * in the pos_dictionary table takes its stored tag. Any other word is scored by summing, per tag,
 * the weights of features built from the word, its neighbours and the two tags before it, and the
 * best-scoring tag wins. Each sentence is padded with two start and two end markers so that
 * neighbour features exist at both ends. The dictionary, the class list and the per-feature
 * weights are loaded lazily and kept in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

using SQLite.Net;
using SQLite.Net.Interop;

using Briteza.DataStructures;

namespace Briteza.LanguageModel.Core.Impl
{
    public class PosTagger : IPosTagger
    {
        #region private static fields

        private static readonly List<string> ExampleSentences = new List<string>()
        {
            "Way to go , Pete .",
            "I have other things to do .",
            "She is so fly .",
            "She is a fly .",
            "She likes to fly .",
            "She flies a lot .",
            "You gave me an answer but I want the correct answer please .",
            "You answer the question , but I want the correct answer .",
            "I cooked it for four hours but it still needs to be cooked longer .",
            "He has a lot of drive .",
            "I think you should give it a go .",
            "I spent all of my savings .",
            "She liked me .",
            "I was liked .",
            "She has liked many people .",
            "She broke me .",
            "I am broken .",
            "She has broken many people .",
            "Leif leaves three leaves in the garden .",
            "Leif left them to the left of the roses .",

        };

        /// <summary>
        /// Passed as the destructor argument when binding text; in the SQLite C API the value -1 is
        /// SQLITE_TRANSIENT, which makes SQLite copy the string.
        /// </summary>
        static readonly IntPtr NegativePointer = new IntPtr(-1);
        static readonly List<string> StartWords = new List<string>() { "-START-", "-START2-" };
        static readonly List<string> EndWords = new List<string>() { "-END-", "-END2-" };

        #endregion
        #region operators - construction - destruction

        public PosTagger(string posTaggerModelDbPath, ISQLitePlatform sqlitePlatform)
        {
            _modelDb = new SQLiteConnection(sqlitePlatform, posTaggerModelDbPath, SQLiteOpenFlags.ReadOnly);
        }

        #endregion
        #region properties

        public IReadOnlyList<string> Classes => _classes ?? (_classes = LoadClasses());

        /// <summary>
        /// The value is two, one per end marker: a token's features look up to two words ahead, so
        /// the last two tags can change as more text arrives.
        /// </summary>
        public int NumLookAheadTokens => EndWords.Count;

        #endregion
        #region methods

        /// <summary>
        /// Clearing the tag two from the end makes a later Tag call with useExistingTags keep the
        /// tags before that point and retag from it onward. Lists shorter than two are left alone.
        /// </summary>
        public void PrepareForRetagging(IReadOnlyList<IMutableTaggedToken> taggedTokens)
        {
            if (taggedTokens.Count < NumLookAheadTokens)
                return;
            taggedTokens[taggedTokens.Count - NumLookAheadTokens].Tag = null;
        }

        public void Tag(IReadOnlyList<IMutableTaggedToken> sentence, bool useExistingTags = false)
        {
            if (sentence.Count == 0)
                return;

            // Only use existing tags if there are enough tokens in the sentence for the
            // lookahead required to tag the begining of the sentence.
            if (useExistingTags)
            {
                // With fewer tokens than the lookahead, every tag may depend on words not yet
                // seen, so all of them are retagged.
                if (sentence.Count < NumLookAheadTokens)
                {
                    useExistingTags = false;
                }
                else
                {
                    // Example with five tokens: index 3 is cleared, so tokens 0 to 2 keep their
                    // tags and tokens 3 and 4 are recomputed, unless an earlier tag is already
                    // null.
                    sentence[sentence.Count - NumLookAheadTokens].Tag = null;
                }
            }

            var normalizedTokens = sentence.Select(wt => wt.Text).Select(NormalizeWord);
            // context holds normalized words, while the dictionary lookup and the word's own
            // prefix and suffix features use the raw text. The current word sits at context[i +
            // 2].
            List<string> context = StartWords.Concat(normalizedTokens).Concat(EndWords).ToList();
            int i = 0;
            // Before the first token, the two history tags are the start markers themselves.
            string prev = context[0];
            string prev2 = context[1];
            foreach (var taggedToken in sentence)
            {
                // The first missing tag turns reuse off for the rest of the sentence, because
                // every later tag depends on the tags before it.
                if (taggedToken.Tag == null)
                {
                    useExistingTags = false;
                }

                string tag;
                if (useExistingTags)
                {
                    tag = taggedToken.Tag;
                }
                else
                {
                    if (!LookupTagForWord(taggedToken.Text, out tag))
                    {
                        var features = GetFeatures(taggedToken.Text, i, context, prev, prev2);
                        tag = Predict(features);
                    }
                }

                i++;
                prev2 = prev;
                prev = tag;
                taggedToken.Tag = tag;
            }
        }

        /// <summary>
        /// The file holds a JSON list of sentences, each a list of [word, tag] pairs. The first tag
        /// that differs from the expected one throws, and an empty file is skipped.
        /// </summary>
        public void RegressionTest(string testJsonPath)
        {
            string text = System.IO.File.ReadAllText(testJsonPath);
            if (text.Length > 0)
            {
                var sentences = JsonConvert.DeserializeObject<List<List<List<string>>>>(text);
                foreach (var sentence in sentences)
                {
                    IList<string> words = sentence.Select(t => t[0]).ToList();
                    IList<string> expectedTags = sentence.Select(t => t[1]).ToList();
                    IList<ITaggedToken> tagged = Tag(words).ToList();
                    for (int i = 0, k = words.Count; i < k; ++i)
                    {
                        if (tagged[i].Tag != expectedTags[i])
                        {
                            throw new Exception("*** PosTagger test failed ***");
                        }
                    }
                }
            }
        }

        public void TagExampleSentences()
        {
            foreach (var sentenceString in ExampleSentences)
            {
                IList<string> sentence = sentenceString.Split(new char[] { ' ' }).ToList();
                IEnumerable<ITaggedToken> taggedSentence = Tag(sentence);
                string.Join(" ",
                    taggedSentence.Select(tuple => tuple.Text + "/" + tuple.Tag)
                );
            }
        }

        /// <summary>
        /// Returns null when the statement cannot be prepared; because Classes caches with ??, a
        /// null result is not kept and the query runs again on the next access.
        /// </summary>
        private List<string> LoadClasses()
        {
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT pos from classes");
            if (stmt != null)
            {
                var list = new List<string>();
                while (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row)
                {
                    string text = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 0);
                    list.Add(text);
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
                return list;
            }
            return null;
        }

        /// <summary>Tag a sequence of words with parts of speech.</summary>
        /// <param name="sentence">The sequence of words.</param>
        /// <returns>A sequence of tag/word pairs.</returns>
        public IEnumerable<ITaggedToken> Tag(IEnumerable<string> sentence)
        {
            // Each TaggedWord struct is boxed when cast to the interface, so the tags set by Tag
            // land in the boxed copies held by this list and are visible in what it returns.
            var tokens = sentence.Select(w => (IMutableTaggedToken)new TaggedWord(w, null)).ToList();
            Tag(tokens);
            return tokens;
        }

        /// <summary>
        /// Scores are per-tag sums over all features. For example, NN 1.5 and VB 0.8 from one
        /// feature plus NN -1.0 from another give NN 0.5 and VB 0.8, so VB wins. On a tie the entry
        /// met earlier in enumeration is kept. If no feature has any weights, Aggregate throws on
        /// the empty dictionary.
        /// </summary>
        string Predict(IEnumerable<string> features)
        {
            var scores = new Dictionary<string, float>();
            foreach (var feature in features)
            {
                var weights = GetWeightsForFeature(feature);
                foreach (var item in weights)
                {
                    var tag = item.Key;
                    var weight = item.Value;
                    if (scores.ContainsKey(tag))
                        scores[tag] += weight;
                    else
                        scores[tag] = weight;
                }
            }
            return scores.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
        }

        /// <summary>
        /// Confidence is how many standard deviations the best score lies above the mean. For
        /// example, scores A 3 and B 1 give mean 2, deviation 1 and confidence 1. If all scores are
        /// equal, the deviation is zero and confidence is NaN.
        /// </summary>
        static string DecideWithConfidence(IReadOnlyDictionary<string, float> scores, out double confidence)
        {
            var total = scores.Values.Sum();
            var mean = total/scores.Count;
            var stdev = Math.Sqrt(scores.Values.Sum(v => (v - mean) * (v - mean)) / scores.Count);
            var max = scores.Aggregate((l, r) => l.Value > r.Value ? l : r);
            confidence = (max.Value - mean) / stdev;
            return max.Key;
        }

        /// <summary>
        /// Returns the last n characters, or the whole string when it has n or fewer: "running"
        /// with 3 gives "ing", and "go" gives "go".
        /// </summary>
        static string Suffix(string str, int n)
        {
            var index = str.Length - n;
            if (index <= 0)
                return str;
            return str.Substring(index);
        }

        static string Prefix(string str, int n)
        {
            return str.Length <= n ? str : str.Remove(n);
        }

        /// <summary>
        /// Each string is a value plus a short suffix that keeps different kinds of features apart;
        /// "a" is a constant present for every word. The offsets assume two start and two end
        /// markers: for index 0 the word two back is "-START-", and for the last word the word two
        /// ahead is "-END2-".
        /// </summary>
        static IEnumerable<string> GetFeatures(string word, int index, IReadOnlyList<string> context, string prev, string prev2)
        {
            int offset = index + StartWords.Count;
            return new List<string>()
            {
                "a",
                Suffix(word, 3) + " ei",
                Prefix(word, 1) + " bi",
                prev + " dk",
                prev2 + " dg",
                prev2 + " " + prev + " dci",
                context[offset + 0] + " li",
                context[offset + 0] + " " + prev + " ljk",
                context[offset - 1] + " lk",
                Suffix(context[offset - 1], 3) + " ek",
                context[offset - 2] + " lg",
                context[offset + 1] + " lh",
                Suffix(context[offset + 1], 3) + " eh",
                context[offset + 2] + " lf"
            };
        }

        #endregion
        #region private methods

        /// <summary>
        /// The whole pos_dictionary table is read into memory on the first call, and a word listed
        /// twice keeps its last row. Lookup is exact and case-sensitive on the raw text.
        /// </summary>
        private bool LookupTagForWord(string word, out string tag)
        {
            if (_tagDict == null)
            {
                _tagDict = new Dictionary<string, string>();

                IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT word, pos from pos_dictionary");

                if (stmt != null)
                {
                    while (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row)
                    {
                        string text = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 0);
                        string value = _modelDb.Platform.SQLiteApi.ColumnText16(stmt, 1);
                        _tagDict[text] = value;
                    }
                    _modelDb.Platform.SQLiteApi.Finalize(stmt);
                }
            }
            return _tagDict.TryGetValue(word, out tag);
        }

        private readonly IReadOnlyDictionary<string, float> _emptyWeightsDictionary = new Dictionary<string, float>();

        /// <summary>
        /// The blob is a run of entries. Each entry is a UTF-8 tag name ended by a zero byte,
        /// followed by a 4-byte float read in the machine's byte order. A two-letter tag plus its
        /// float takes 7 bytes.
        /// </summary>
        static IReadOnlyDictionary<string, float> DeserializeWeights(byte[] data)
        {
            var dictionary = new Dictionary<string, float>();
            int i = 0;
            while (i < data.Length)
            {
                int j = 0;
                while (data[i + j] != 0) // null-terminated string
                {
                    ++j;
                }
                string s = Encoding.UTF8.GetString(data, i, j);
                ++j; // skip null terminator
                i += j;
                float f = System.BitConverter.ToSingle(data, i);
                i += 4;
                dictionary[s] = f;
            }
            return dictionary;
        }

        /// <summary>
        /// A feature with no row, or a statement that fails to prepare, yields the shared empty
        /// dictionary, which adds nothing to any score.
        /// </summary>
        private IReadOnlyDictionary<string, float> LoadWeightsForFeature(string feature)
        {
            IReadOnlyDictionary<string, float> dictionary = null;
            IDbStatement stmt = _modelDb.Platform.SQLiteApi.Prepare2(_modelDb.Handle, "SELECT weights from feature_weights WHERE feature = ?");
            if (stmt != null)
            {
                _modelDb.Platform.SQLiteApi.BindText16(stmt, 1, feature, -1, NegativePointer);
                if (_modelDb.Platform.SQLiteApi.Step(stmt) == Result.Row)
                {
                    byte[] data = _modelDb.Platform.SQLiteApi.ColumnByteArray(stmt, 0);
                    dictionary = DeserializeWeights(data);
                }
                _modelDb.Platform.SQLiteApi.Finalize(stmt);
            }
            return dictionary ?? _emptyWeightsDictionary;
        }

        /// <summary>
        /// Weights come through the recent-object cache, which receives LoadWeightsForFeature as
        /// the loader for a feature it lacks.
        /// </summary>
        IReadOnlyDictionary<string, float> GetWeightsForFeature(string feature)
        {
            return _featureWeightsCache.Get(feature, () => LoadWeightsForFeature(feature));
        }


        /// <summary>
        /// Maps words before they enter context. A hyphen anywhere but first gives !HYPHEN, a
        /// four-character integer such as 1999 or -123 gives !YEAR, a leading digit gives !DIGITS,
        /// and anything else is lower-cased. An empty word throws at word[0].
        /// </summary>
        static string NormalizeWord(string word)
        {
            if (word.Contains("-") && word[0] != '-')
                return "!HYPHEN";
            int number;
            if (word.Length == 4 && int.TryParse(word, out number))
                return "!YEAR";
            if (word[0] >= '0' && word[0] <= '9')
                return "!DIGITS";
            return word.ToLower();
        }

        #endregion
        #region private data

        private List<string> _classes;

        private Dictionary<string, string> _tagDict;

        private readonly RecentObjectCache<string, IReadOnlyDictionary<string, float>> _featureWeightsCache
            = new RecentObjectCache<string, IReadOnlyDictionary<string, float>>(1000);

        /// <summary>
        /// The connection stays open for the tagger's lifetime, and every lazy load runs its
        /// queries on it.
        /// </summary>
        private readonly SQLiteConnection _modelDb;

        #endregion
        #region nested types

        public struct TaggedWord : IMutableTaggedToken
        {
            public TaggedWord(string text, string tag)
            {
                Text = text;
                Tag = tag;
            }

            public string Tag { get; set; }

            public string Text { get; }
        }

        #endregion
    }
}
