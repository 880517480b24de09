// Replacement for SwiftKey's native prediction SDK: the context and the word being typed.
using System;

namespace Briteza.Prediction.SwiftKey
{
    public interface IContextCurrentWord : IDisposable
    {
    }
}
