/*
 * Builds a sequence of symbols from appended words. A word joins the last symbol when it has the
 * same language model and the model binds it to that symbol's last word under the mask; otherwise
 * it starts a new symbol with the given image and flag. A joined symbol keeps its earlier image
 * and flag. The public Append methods call OnUpdate after the private DoAppend work.
 * RemoveLastAutoSymbolated takes back the words of trailing automatic symbols.
 */
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;


namespace Snap.Core.LanguageModel
{
public class SymbolTokenSequence : MultilingualTokenSequence<SymbolToken>
{
    public void Append(IEnumerable<IWordToken> wordTokens, IBritezaImage image, ILanguageModel languageModel, bool autoSymbolated, TokenBinding tokenBinding = TokenBinding.All)
    {
        DoAppend(wordTokens, image, languageModel, autoSymbolated, tokenBinding);
        OnUpdate();
    }

    public void Append(IWordToken wordToken, IBritezaImage image, ILanguageModel languageModel, bool autoSymbolated, TokenBinding tokenBinding = TokenBinding.All)
    {
        DoAppend(wordToken, image, languageModel, autoSymbolated, tokenBinding);
        OnUpdate();
    }

    private void DoAppend(IWordToken wordToken, IBritezaImage image, ILanguageModel languageModel, bool autoSymbolated, TokenBinding tokenBindingMask)
    {
        var lastSymbol = this.LastOrDefault();
        var lastWord = lastSymbol?.LastOrDefault();
        if (lastWord == null || lastSymbol.LanguageModel != languageModel || !languageModel.AreBound(lastWord, wordToken, tokenBindingMask))
        {
            DoAppend(new SymbolToken(languageModel, image, wordToken.AsEnumerable(), autoSymbolated));
            return;
        }

        // The last symbol is not extended in place: it is taken out and rebuilt with the extra
        // word, keeping its own image and AutoSymbolated.
        DoRemoveLast(1);
        lastSymbol = new SymbolToken(languageModel, lastSymbol.Image, lastSymbol.Concat(wordToken.AsEnumerable()), lastSymbol.AutoSymbolated);
        DoAppend(lastSymbol);
    }

    /// <summary>
    /// Counts the leading run of tokens where each is bound to the one before it, starting from
    /// precedingWordToken, and stops at the first unbound pair. For example, bound, bound, unbound
    /// gives 2.
    /// </summary>
    private int CountBoundWordTokens(ILanguageModel languageModel, IWordToken precedingWordToken, IEnumerable<IWordToken> wordTokens, TokenBinding tokenBindingMask)
    {
        var count = 0;
        foreach (var wordToken in wordTokens)
        {
            if (!languageModel.AreBound(precedingWordToken, wordToken, tokenBindingMask))
                break;
            count += 1;
            precedingWordToken = wordToken;
        }
        return count;
    }

    private void DoAppend(IEnumerable<IWordToken> tokens, IBritezaImage image, ILanguageModel languageModel, bool autoSymbolated,
        TokenBinding tokenBindingMask)
    {
        var wordTokens = (tokens != null) ? tokens.ToList() : null;
        // Null or empty input appends nothing, but the public Append still calls OnUpdate.
        if (wordTokens == null || wordTokens.Count == 0)
            return;

        var lastSymbol = this.LastOrDefault();
        var lastWord = lastSymbol?.LastOrDefault();
        if (lastWord == null || lastSymbol.LanguageModel != languageModel || !languageModel.AreBound(lastWord, wordTokens.First(), tokenBindingMask))
        {
            DoAppend(new SymbolToken(languageModel, image, wordTokens, autoSymbolated));
            return;
        }

        // n is at least 1 because the first word was just found bound to lastWord.
        var n = CountBoundWordTokens(languageModel, lastWord, wordTokens, tokenBindingMask);

        DoRemoveLast(1);
        var lastBoundSymbol = new SymbolToken(languageModel, lastSymbol.Image, lastSymbol.Concat(wordTokens.Take(n)), lastSymbol.AutoSymbolated);
        DoAppend(lastBoundSymbol);
        if (wordTokens.Count == n)
            return;

        // All words after the bound run become one new symbol with the given image, whether or not
        // they bind among themselves.
        var unboundWordTokens = wordTokens.Skip(n);
        var unboundSymbol = new SymbolToken(languageModel, image, unboundWordTokens, autoSymbolated);
        DoAppend(unboundSymbol);
    }

    public IReadOnlyList<IWordToken> RemoveLastAutoSymbolated(ILanguageModel languageModel, int limitWords = int.MaxValue)
    {
        var wordTokens = new List<IWordToken>();
        var autoSymbolCount = 0;
        // Walks back from the end while symbols are automatic and share the model. InsertRange at
        // 0 keeps the collected words in text order.
        for (var i = Count - 1; i >= 0; i -= 1)
        {
            var symbol = this[i];
            if (!symbol.AutoSymbolated || symbol.LanguageModel != languageModel)
                break;
            wordTokens.InsertRange(0, symbol);
            autoSymbolCount += 1;
            // The limit is checked only after a whole symbol is added, so the result can exceed
            // it. For example, limit 2 with a three-word symbol returns 3 words.
            if (wordTokens.Count >= limitWords)
                break;
        }
        if (autoSymbolCount > 0)
            RemoveLast(autoSymbolCount);
        return wordTokens;
    }
}
}
