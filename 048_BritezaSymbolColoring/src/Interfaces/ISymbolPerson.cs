/*
 * Describes one person in a symbol: an identifier, a primary flag and a collection of color sets.
 */
using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    public interface ISymbolPerson
    {
        string Identifier { get; }
        bool Primary { get; }
        IReadOnlyCollection<ISymbolPersonColors> Colors { get; }
    }
}
