// Replacement for SwiftKey's native prediction SDK: one predicted word or phrase.
namespace Briteza.Prediction.SwiftKey
{
    public interface IPrediction
    {
        int Size { get; }

        string Prediction { get; }
    }
}
