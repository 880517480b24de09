// Replacement for SwiftKey's native prediction SDK: answers prediction queries.
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    public interface IPredictor
    {
        Task<IPrediction[]> GetPredictions(IContextCurrentWord context, IResultsFilter filter);

        Task<IPrediction[]> GetPredictions(ISequence history, string context, IResultsFilter filter, CapitalizationHint capitalizationHint);
    }
}
