// Replacement for SwiftKey's native prediction SDK: selects the models a training sequence goes to.
using System;

namespace Briteza.Prediction.SwiftKey
{
    public interface ITagSelector : IDisposable
    {
    }
}
