// Replacement for SwiftKey's native prediction SDK: the options a prediction query is made with.
using System;

namespace Briteza.Prediction.SwiftKey
{
    public interface IResultsFilter : IDisposable
    {
    }
}
