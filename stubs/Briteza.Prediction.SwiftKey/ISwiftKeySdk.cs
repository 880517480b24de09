// Replacement for SwiftKey's native prediction SDK: the entry point that creates sessions and query objects.
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    public interface ISwiftKeySdk : IDisposable
    {
        Task<ISession> CreateSession(string license);

        Task<IModelSetDescription> CreateModelSetDescription(string filePath);

        // Snap.Core passes the path alone: an order of 0 and no tags leave both to the model file.
        Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder = 0, string[] tags = null,
            DynamicModelType modelType = DynamicModelType.PrimaryDynamicModel);

        Task<ITagSelector> CreateAllModelsTagSelector();

        Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint, VerbatimMode verbatimMode,
            PredictionMode predictionMode, CorrectionMode correctionMode, PredictionSearchType searchType);
    }
}
