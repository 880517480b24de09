// Replacement for SwiftKey's native prediction SDK: splits text into tokens.
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    public interface ITokenizer
    {
        Task<ISequence> Split(string value);

        Task<IContextCurrentWord> SplitContextCurrentWord(string value, int contextSize = 0, bool atStartOfMessage = false);
    }
}
