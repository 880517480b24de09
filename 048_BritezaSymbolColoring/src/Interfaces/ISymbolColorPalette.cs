/*
 * Groups known colors into five body-part sets; SymbolPeopleAnalyzer tests each symbol color
 * against every set by exact membership.
 */
using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    public interface ISymbolColorPalette
    {
        IReadOnlyCollection<SymbolColor> SkinColors { get; }

        IReadOnlyCollection<SymbolColor> InteriorLineColors { get; }

        IReadOnlyCollection<SymbolColor> HairColors { get; }

        IReadOnlyCollection<SymbolColor> EyeColors { get; }

        IReadOnlyCollection<SymbolColor> EyeHighlightColors { get; }
    }
}
