// Replacement for SwiftKey's native prediction SDK: whether next words are predicted.
namespace Briteza.Prediction.SwiftKey
{
    public enum PredictionMode
    {
        CurrentWordPredict,
        RetrospectiveCorrect,
        Append,
        FromValidHistory,
    }
}
