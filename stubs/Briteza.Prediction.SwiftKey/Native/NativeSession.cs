// Replacement for SwiftKey's native prediction SDK: a session that loads a language's static model (its words with
// their frequencies) and the user's dynamic model (the words and word pairs the user has written), learns from what
// the user writes, and predicts the words that complete the word being typed: first the words the user has written
// after the previous word, then the words the user has written most, then the language's most frequent words.
//
// Both models are plain text, one entry a line, fields split by tabs. The static model's folder holds words.txt,
// "word<TAB>frequency"; the dynamic model's folder holds dynamic.txt, "count<TAB>word" for a word the user has
// written and "count<TAB>word<TAB>next word" for a word the user has written after another.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Native
{
    internal class NativeSession : ISession, ITrainer, ITokenizer, IPredictor
    {
        internal const string StaticModelFileName = "words.txt";
        internal const string DynamicModelFileName = "dynamic.txt";

        private readonly object _lock = new object();

        // Words compare without case, so "Hello" at the start of a sentence counts as "hello".
        private readonly Dictionary<string, long> _frequencies = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, long> _written = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, long> _followers = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private string _dynamicModelFolder;

        public ITrainer Trainer => this;

        public ITokenizer Tokenizer => this;

        public IPredictor Predictor => this;

        public IPunctuator Punctuator => null;

        public ISentenceSegmenter SentenceSegmenter => null;

        public Task<bool> Load(IModelSetDescription description)
        {
            if (!(description is ModelSetDescription model))
            {
                return Task.FromResult(false);
            }

            lock (_lock)
            {
                if (!model.IsDynamic)
                {
                    var staticModelPath = Path.Combine(model.Folder, StaticModelFileName);
                    if (!File.Exists(staticModelPath))
                    {
                        return Task.FromResult(false);
                    }

                    foreach (var fields in ReadModel(staticModelPath))
                    {
                        Add(_frequencies, fields[0], long.Parse(fields[1], CultureInfo.InvariantCulture));
                    }

                    return Task.FromResult(true);
                }

                // A dynamic model that has not been written yet starts empty; Write creates it.
                _dynamicModelFolder = model.Folder;
                var dynamicModelPath = Path.Combine(model.Folder, DynamicModelFileName);
                if (File.Exists(dynamicModelPath))
                {
                    foreach (var fields in ReadModel(dynamicModelPath))
                    {
                        var count = long.Parse(fields[0], CultureInfo.InvariantCulture);
                        Add(fields.Length > 2 ? _followers : _written, string.Join("\t", fields.Skip(1)), count);
                    }
                }

                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Text is split into words the way the tokenizer splits it already; there is nothing more to turn on.
        /// </summary>
        public Task EnableStochasticTokenization(bool enable) => Task.CompletedTask;

        public Task SetFloatParameter(string target, string property, float value) => Task.CompletedTask;

        public Task AddSequence(ISequence sequence) => AddSequence(sequence, null);

        /// <summary>
        /// Counts each word, and each word written right after another; a punctuation mark ends a run of words.
        /// </summary>
        public Task AddSequence(ISequence sequence, ITagSelector selector)
        {
            if (sequence is Sequence written)
            {
                lock (_lock)
                {
                    string previous = null;
                    foreach (var token in written.Tokens)
                    {
                        if (!IsWord(token))
                        {
                            previous = null;
                            continue;
                        }

                        Add(_written, token, 1);
                        if (previous != null)
                        {
                            Add(_followers, previous + "\t" + token, 1);
                        }

                        previous = token;
                    }
                }
            }

            return Task.CompletedTask;
        }

        public Task<bool> Write()
        {
            lock (_lock)
            {
                if (_dynamicModelFolder == null)
                {
                    return Task.FromResult(false);
                }

                Directory.CreateDirectory(_dynamicModelFolder);
                File.WriteAllLines(Path.Combine(_dynamicModelFolder, DynamicModelFileName),
                    _written.Concat(_followers).Select(entry => entry.Value.ToString(CultureInfo.InvariantCulture) + "\t" + entry.Key));
                return Task.FromResult(true);
            }
        }

        public Task<ISequence> Split(string value) => Task.FromResult<ISequence>(new Sequence(Tokenize(value)));

        /// <summary>
        /// The last word is the one being typed when the text ends in it; after a space or a punctuation mark no word
        /// is typed yet.
        /// </summary>
        public Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize = 0, bool atStartOfMessage = false)
        {
            var tokens = Tokenize(value);
            var typing = tokens.Count > 0 && IsWord(tokens[tokens.Count - 1]) && value.EndsWith(tokens[tokens.Count - 1], StringComparison.Ordinal);
            return Task.FromResult<IContextCurrentWord>(typing
                ? new ContextCurrentWord(tokens.Take(tokens.Count - 1).ToList(), tokens[tokens.Count - 1])
                : new ContextCurrentWord(tokens, string.Empty));
        }

        public Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter) =>
            Task.FromResult(context is ContextCurrentWord split && filter is ResultsFilter results
                ? Predict(split.Context.LastOrDefault(), split.CurrentWord, results.Total)
                : Array.Empty<IPrediction>());

        public Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint) =>
            Task.FromResult(history is Sequence written && filter is ResultsFilter results
                ? Predict(written.Tokens.LastOrDefault(), context ?? string.Empty, results.Total)
                : Array.Empty<IPrediction>());

        public void Dispose()
        {
        }

        /// <summary>
        /// Words longer than what is typed and starting with it, whatever the case; each keeps the letters as typed,
        /// so "He" gives "Hello".
        /// </summary>
        private IPrediction[] Predict(string previous, string typed, int total)
        {
            lock (_lock)
            {
                var follows = previous != null && IsWord(previous) ? previous + "\t" : null;
                return _written.Keys.Concat(_frequencies.Keys)
                    .Where(word => word.Length > typed.Length && word.StartsWith(typed, StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(word => follows == null ? 0 : Count(_followers, follows + word))
                    .ThenByDescending(word => Count(_written, word))
                    .ThenByDescending(word => Count(_frequencies, word))
                    .ThenBy(word => word, StringComparer.Ordinal)
                    .Take(Math.Max(total, 0))
                    .Select(word => (IPrediction)new WordPrediction(typed + word.Substring(typed.Length)))
                    .ToArray();
            }
        }

        /// <summary>
        /// Words (letters, digits, marks, and apostrophes after the first letter) and each punctuation mark on its
        /// own; white space only separates.
        /// </summary>
        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            var word = new StringBuilder();
            foreach (var rune in (text ?? string.Empty).EnumerateRunes())
            {
                if (IsWordPart(rune) || word.Length > 0 && (rune.Value == '\'' || rune.Value == '\u2019'))
                {
                    word.Append(rune.ToString());
                    continue;
                }

                if (word.Length > 0)
                {
                    tokens.Add(word.ToString());
                    word.Clear();
                }

                if (!Rune.IsWhiteSpace(rune))
                {
                    tokens.Add(rune.ToString());
                }
            }

            if (word.Length > 0)
            {
                tokens.Add(word.ToString());
            }

            return tokens;
        }

        private static bool IsWord(string token) => token.Length > 0 && IsWordPart(Rune.GetRuneAt(token, 0));

        private static bool IsWordPart(Rune rune)
        {
            var category = Rune.GetUnicodeCategory(rune);
            return Rune.IsLetterOrDigit(rune) || category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.SpacingCombiningMark;
        }

        private static IEnumerable<string[]> ReadModel(string path) =>
            File.ReadLines(path, Encoding.UTF8).Where(line => line.Length > 0).Select(line => line.Split('\t'));

        private static void Add(Dictionary<string, long> counts, string key, long count) =>
            counts[key] = Count(counts, key) + count;

        private static long Count(Dictionary<string, long> counts, string key) =>
            counts.TryGetValue(key, out var count) ? count : 0;
    }
}
