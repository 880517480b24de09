// Replacement for SwiftKey's native prediction SDK: a tokenized run of text.
using System;

namespace Briteza.Prediction.SwiftKey
{
    public interface ISequence : IDisposable
    {
    }
}
