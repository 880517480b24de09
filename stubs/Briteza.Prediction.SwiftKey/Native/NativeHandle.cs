// Stand-in for SwiftKey's native prediction SDK: an object the missing native engine would hold; it holds nothing.
namespace Briteza.Prediction.SwiftKey.Native
{
    internal class NativeHandle : IModelSetDescription, ITagSelector, IResultsFilter, ISequence, IContextCurrentWord
    {
        public void Dispose()
        {
        }
    }
}
