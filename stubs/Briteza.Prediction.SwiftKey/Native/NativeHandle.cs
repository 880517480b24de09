// Replacement for SwiftKey's native prediction SDK: the objects the SDK and a session hand out, each holding what
// the session reads back from it (a model's folder, how many predictions to give, the tokens of a text).
using System.Collections.Generic;

namespace Briteza.Prediction.SwiftKey.Native
{
    internal sealed class ModelSetDescription : IModelSetDescription
    {
        public ModelSetDescription(string folder, bool isDynamic)
        {
            Folder = folder;
            IsDynamic = isDynamic;
        }

        public string Folder { get; }

        public bool IsDynamic { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Training goes to the session's one dynamic model, so the selector holds nothing.
    /// </summary>
    internal sealed class TagSelector : ITagSelector
    {
        public void Dispose()
        {
        }
    }

    internal sealed class ResultsFilter : IResultsFilter
    {
        public ResultsFilter(int total) => Total = total;

        public int Total { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Words and punctuation marks in the order written.
    /// </summary>
    internal sealed class Sequence : ISequence
    {
        public Sequence(IReadOnlyList<string> tokens) => Tokens = tokens;

        public IReadOnlyList<string> Tokens { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The tokens before the word being typed, and what of that word is typed so far (empty after a space).
    /// </summary>
    internal sealed class ContextCurrentWord : IContextCurrentWord
    {
        public ContextCurrentWord(IReadOnlyList<string> context, string currentWord)
        {
            Context = context;
            CurrentWord = currentWord;
        }

        public IReadOnlyList<string> Context { get; }

        public string CurrentWord { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One predicted word.
    /// </summary>
    internal sealed class WordPrediction : IPrediction
    {
        public WordPrediction(string word) => Prediction = word;

        public int Size => 1;

        public string Prediction { get; }
    }
}
