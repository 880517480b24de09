/*
 * Recolors the people in a symbol and returns the new symbol bytes, in either of two color
 * schemes.
 */
namespace Briteza.SymbolColoring.Interfaces
{
    public interface ISymbolPeopleColorReplacer
    {
        byte[] ReplaceWithHotColors(int symbolId, byte[] symbolData);

        byte[] ReplaceWithAutoDiverseColors(int symbolId, byte[] symbolData);
    }
}
