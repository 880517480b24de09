// Stand-in for SwiftKey's native prediction SDK: a session with no native engine: no model loads, nothing is learnt or predicted.
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Native
{
    internal class NativeSession : ISession, ITrainer, ITokenizer, IPredictor
    {
        public ITrainer Trainer => this;

        public ITokenizer Tokenizer => this;

        public IPredictor Predictor => this;

        public IPunctuator Punctuator => null;

        public ISentenceSegmenter SentenceSegmenter => null;

        public Task<bool> Load(IModelSetDescription description) => Task.FromResult(false);

        public Task EnableStochasticTokenization(bool enable) => Task.CompletedTask;

        public Task SetFloatParameter(string target, string property, float value) => Task.CompletedTask;

        public Task AddSequence(ISequence sequence) => Task.CompletedTask;

        public Task AddSequence(ISequence sequence, ITagSelector selector) => Task.CompletedTask;

        public Task<bool> Write() => Task.FromResult(false);

        public Task<ISequence> Split(string value) => Task.FromResult<ISequence>(new NativeHandle());

        public Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize, bool atStartOfMessage) =>
            Task.FromResult<IContextCurrentWord>(new NativeHandle());

        public Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter) =>
            Task.FromResult(Array.Empty<IPrediction>());

        public Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint) =>
            Task.FromResult(Array.Empty<IPrediction>());

        public void Dispose()
        {
        }
    }
}
