// Replacement for SwiftKey's native prediction SDK: how predictions are capitalised.
namespace Briteza.Prediction.SwiftKey
{
    public enum CapitalizationHint
    {
        LowerCase,
        InitialUpperCase,
        UpperCase,
        ForceLowerCase,
        Automatic,
        None,
        First,
        Second,
    }
}
