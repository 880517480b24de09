/*
 * Defines a read-only, change-notifying list of symbol tokens with their combined Text and, for
 * each token, its character range and the whitespace ranges before and after it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Snap.Core.LanguageModel;
using Briteza.DataStructures;

namespace Snap.Core.DataModel.Impl
{
    public interface IObservableSymbolTokenCollection : IReadOnlyList<ISymbolToken>, INotifyCollectionChanged
    {
        string Text { get; }

        BritezaRange<int> GetCharacterRangeForSymbolToken(ISymbolToken symbolToken);

        (BritezaRange<int> leadingRange, BritezaRange<int> trailingRange) GetWhitespaceRangeForSymbolToken(
            ISymbolToken symbolToken);
    }
}
