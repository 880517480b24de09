// Replacement for SwiftKey's native prediction SDK: a predictor's key-input mapping.
namespace Briteza.Prediction.SwiftKey
{
    public interface IInputMapper
    {
    }
}
