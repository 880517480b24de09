using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    // Finds colors in a symbol that exist in a symbol palette
    public interface ISymbolColorFinder
    {
        /// <summary>
        /// Returns color entries found in the raw symbol bytes.
        /// </summary>
        IReadOnlyList<ISymbolColorData> FindColors(byte[] symbolData, bool unique);
    }
}
