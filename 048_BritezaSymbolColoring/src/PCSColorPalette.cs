/*
 * Exposes the PCSColors sets through ISymbolColorPalette, one property per palette category.
 */
using System.Collections.Generic;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring
{
    /// <summary>
    /// The members are implemented explicitly, so they are reachable only through an
    /// ISymbolColorPalette reference.
    /// </summary>
    public class PCSColorPalette : ISymbolColorPalette
    {
        IReadOnlyCollection<SymbolColor> ISymbolColorPalette.SkinColors => PCSColors.SkinColors;
        IReadOnlyCollection<SymbolColor> ISymbolColorPalette.InteriorLineColors => PCSColors.InteriorLineColors;
        IReadOnlyCollection<SymbolColor> ISymbolColorPalette.HairColors => PCSColors.HairColors;
        IReadOnlyCollection<SymbolColor> ISymbolColorPalette.EyeColors => PCSColors.EyeColors;
        IReadOnlyCollection<SymbolColor> ISymbolColorPalette.EyeHighlightColors => PCSColors.EyeHighlightColors;
    }
}
