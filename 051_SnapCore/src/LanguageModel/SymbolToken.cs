/*
 * A word-token sequence that also holds an image and a flag saying whether it was symbolated
 * automatically; both are set only at construction.
 */
using System.Collections.Generic;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;


namespace Snap.Core.LanguageModel
{
public class SymbolToken : WordTokenSequence, ISymbolToken
{
    public bool AutoSymbolated { get; private set; }
    public IBritezaImage Image { get; private set; }

    public SymbolToken(ILanguageModel languageModel, IBritezaImage image, IEnumerable<IWordToken> tokens, bool autoSymbolated) :
        base(languageModel, tokens)
    {
        Image = image;
        AutoSymbolated = autoSymbolated;
    }

}
}
