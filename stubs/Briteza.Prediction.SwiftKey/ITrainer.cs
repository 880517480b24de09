// Replacement for SwiftKey's native prediction SDK: teaches the dynamic models from text.
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    public interface ITrainer
    {
        Task AddSequence(ISequence sequence);

        Task AddSequence(ISequence sequence, ITagSelector selector);

        Task<bool> Write();
    }
}
