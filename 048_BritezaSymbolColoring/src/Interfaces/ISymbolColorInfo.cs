/*
 * Pairs a symbol id with the people found in that symbol.
 */
using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    public interface ISymbolColorInfo
    {
        int SymbolId { get; }

        IReadOnlyList<ISymbolPerson> People { get; }
    }
}
