/*
 * Predicts part-of-speech subclasses from the preceding tagged tokens and also returns the best
 * class name through an out parameter.
 */
using System.Collections.Generic;

namespace Briteza.LanguageModel.Core.Impl
{
    public interface IInflectionPredictor
    {
        IReadOnlyList<IPosSubclass> PredictInflection(IReadOnlyList<ITaggedToken> precedingContextTokens, out string bestClass);
    }
}
