// Replacement for SwiftKey's native prediction SDK: a session holding loaded models.
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    public interface ISession : IDisposable
    {
        ITrainer Trainer { get; }

        ITokenizer Tokenizer { get; }

        IPredictor Predictor { get; }

        IPunctuator Punctuator { get; }

        ISentenceSegmenter SentenceSegmenter { get; }

        Task<bool> Load(IModelSetDescription description);

        Task EnableStochasticTokenization(bool enable);

        Task SetFloatParameter(string target, string property, float value);
    }
}
