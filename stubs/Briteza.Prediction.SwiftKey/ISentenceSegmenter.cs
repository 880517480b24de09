// Replacement for SwiftKey's native prediction SDK: a session's sentence splitter.
namespace Briteza.Prediction.SwiftKey
{
    public interface ISentenceSegmenter
    {
    }
}
