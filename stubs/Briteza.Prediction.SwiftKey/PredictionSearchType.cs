// Replacement for SwiftKey's native prediction SDK: the vocabulary predictions are drawn from.
namespace Briteza.Prediction.SwiftKey
{
    public enum PredictionSearchType
    {
        Normal,
        Pinyin,
        Zhuyin,
        Cangjie,
        Stroke,
        Japanese,
        Surface,
        Concatenation,
        CorrectionConcatenation,
        Basic,
        Substring,
        Suffix,
        SubsequenceString,
        SubsequencePhonetic,
    }
}
