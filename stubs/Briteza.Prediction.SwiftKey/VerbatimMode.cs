// Replacement for SwiftKey's native prediction SDK: whether the typed text itself is offered.
namespace Briteza.Prediction.SwiftKey
{
    public enum VerbatimMode
    {
        Disabled,
        Enabled,
        Typed,
        Weak,
    }
}
