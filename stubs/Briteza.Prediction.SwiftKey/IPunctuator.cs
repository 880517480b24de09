// Replacement for SwiftKey's native prediction SDK: a session's punctuation rules.
namespace Briteza.Prediction.SwiftKey
{
    public interface IPunctuator
    {
    }
}
