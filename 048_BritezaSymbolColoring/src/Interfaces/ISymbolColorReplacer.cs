using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    // Replaces exact colors in a symbol
    public interface ISymbolColorReplacer
    {
        /// <summary>
        /// SymbolPeopleColorReplacer returns this result unchanged to its caller.
        /// </summary>
        byte[] ReplaceColors(byte[] symbolData, IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors);
    }
}
