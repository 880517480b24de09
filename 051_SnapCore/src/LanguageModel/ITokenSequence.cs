using System.Collections.Generic;
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Tokens in order with the text they make, whitespace included (see TokenSequence).
    /// </summary>
    public interface ITokenSequence<T> : IReadOnlyList<T>, IAttributedText where T : IToken
    {
    }
}
