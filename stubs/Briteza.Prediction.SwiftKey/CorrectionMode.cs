// Replacement for SwiftKey's native prediction SDK: whether typing errors are corrected.
namespace Briteza.Prediction.SwiftKey
{
    public enum CorrectionMode
    {
        Default,
        Aggressive,
        Adaptive,
        CapitalExtra,
    }
}
