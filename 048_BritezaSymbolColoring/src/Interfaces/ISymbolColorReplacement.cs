using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    // Stores a mapping from symbol to color replacements
    public interface ISymbolColorReplacement
    {
        int SymbolId { get; }
        /// <summary>
        /// Keys are original colors and values their replacements.
        /// </summary>
        IReadOnlyDictionary<SymbolColor, SymbolColor> Colors { get; }
    }
}
