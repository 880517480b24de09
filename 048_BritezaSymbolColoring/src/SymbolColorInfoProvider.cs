/*
 * Asks a fixed, ordered list of people finders about a symbol and wraps the first non-null answer
 * together with the symbol id. An empty list counts as an answer. If every finder returns null, or
 * there are no finders, the result is null.
 */
using Briteza.SymbolColoring.Interfaces;
using System;

namespace Briteza.SymbolColoring
{
    public class SymbolColorInfoProvider : ISymbolColorInfoProvider
    {
        private readonly ISymbolPeopleFinder[] _finders;

        public SymbolColorInfoProvider(params ISymbolPeopleFinder[] orderedFinders)
        {
            _finders = orderedFinders ?? throw new ArgumentNullException(nameof(orderedFinders));
        }

        public ISymbolColorInfo GetSymbolColorInfo(int symbolId, byte[] symbolData)
        {
            foreach (var finder in _finders)
            {
                var people = finder.GetPeopleForSymbol(symbolId, symbolData);
                if (people != null)
                {
                    return new SymbolColorInfo(symbolId, people);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Stores the id and the list exactly as given, without copying or null checks.
    /// </summary>
    public class SymbolColorInfo : ISymbolColorInfo
    {
        public SymbolColorInfo(int symbolId, System.Collections.Generic.IReadOnlyList<ISymbolPerson> people)
        {
            SymbolId = symbolId;
            People = people;
        }

        public int SymbolId { get; }

        public System.Collections.Generic.IReadOnlyList<ISymbolPerson> People { get; }
    }
}
