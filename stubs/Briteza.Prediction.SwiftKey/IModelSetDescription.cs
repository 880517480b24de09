// Replacement for SwiftKey's native prediction SDK: a description of the language models to load.
using System;

namespace Briteza.Prediction.SwiftKey
{
    public interface IModelSetDescription : IDisposable
    {
    }
}
