// Stand-in for SwiftKey's native prediction SDK: the entry point that creates sessions and query objects.
using System;
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey
{
    public interface ISwiftKeySdk : IDisposable
    {
        Task<ISession> CreateSession(string license);

        Task<IModelSetDescription> CreateModelSetDescription(string filePath);

        Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags, DynamicModelType modelType);

        Task<ITagSelector> CreateAllModelsTagSelector();

        Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint, VerbatimMode verbatimMode,
            PredictionMode predictionMode, CorrectionMode correctionMode, PredictionSearchType searchType);
    }
}
