// Replacement for SwiftKey's native prediction SDK: the kind of a learning (dynamic) model.
namespace Briteza.Prediction.SwiftKey
{
    public enum DynamicModelType
    {
        PrimaryDynamicModel,
        OtherDynamicModel,
        Tokens,
    }
}
