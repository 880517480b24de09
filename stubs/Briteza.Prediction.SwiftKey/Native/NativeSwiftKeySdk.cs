// Replacement for SwiftKey's native prediction SDK: creates sessions and the objects they read (model folders, a
// results filter's count).
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Native
{
    internal class NativeSwiftKeySdk : ISwiftKeySdk
    {
        public Task<ISession> CreateSession(string license) => Task.FromResult<ISession>(new NativeSession());

        public Task<IModelSetDescription> CreateModelSetDescription(string filePath) =>
            Task.FromResult<IModelSetDescription>(new ModelSetDescription(filePath, false));

        public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags, DynamicModelType modelType) =>
            Task.FromResult<IModelSetDescription>(new ModelSetDescription(filePath, true));

        public Task<ITagSelector> CreateAllModelsTagSelector() => Task.FromResult<ITagSelector>(new TagSelector());

        public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint, VerbatimMode verbatimMode,
            PredictionMode predictionMode, CorrectionMode correctionMode, PredictionSearchType searchType) =>
            Task.FromResult<IResultsFilter>(new ResultsFilter(total));

        public void Dispose()
        {
        }
    }
}
