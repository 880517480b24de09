// Stand-in for SwiftKey's native prediction SDK: creates sessions and query objects with no native engine behind them.
using System.Threading.Tasks;

namespace Briteza.Prediction.SwiftKey.Native
{
    internal class NativeSwiftKeySdk : ISwiftKeySdk
    {
        public Task<ISession> CreateSession(string license) => Task.FromResult<ISession>(new NativeSession());

        public Task<IModelSetDescription> CreateModelSetDescription(string filePath) => Task.FromResult<IModelSetDescription>(new NativeHandle());

        public Task<IModelSetDescription> CreateDynamicModelSetDescription(string filePath, int ngramOrder, string[] tags, DynamicModelType modelType) =>
            Task.FromResult<IModelSetDescription>(new NativeHandle());

        public Task<ITagSelector> CreateAllModelsTagSelector() => Task.FromResult<ITagSelector>(new NativeHandle());

        public Task<IResultsFilter> CreateResultsFilter(int total, CapitalizationHint capitalizationHint, VerbatimMode verbatimMode,
            PredictionMode predictionMode, CorrectionMode correctionMode, PredictionSearchType searchType) =>
            Task.FromResult<IResultsFilter>(new NativeHandle());

        public void Dispose()
        {
        }
    }
}
