/*
 * Holds one color per body part for a person; a null slot means that part has no color.
 */
namespace Briteza.SymbolColoring.Interfaces
{
    public interface ISymbolPersonColors
    {
        SymbolColor? SkinColor { get; }
        SymbolColor? HairColor { get; }
        SymbolColor? InteriorLineColor { get; }
        SymbolColor? EyeColor { get; }
        SymbolColor? EyeHighlightColor { get; }
    }
}
