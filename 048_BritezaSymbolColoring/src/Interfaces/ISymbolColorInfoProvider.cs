/*
 * Produces the people-and-colors description of a symbol from its id and bytes.
 */
namespace Briteza.SymbolColoring.Interfaces
{
    public interface ISymbolColorInfoProvider
    {
        ISymbolColorInfo GetSymbolColorInfo(int symbolId, byte[] symbolData);
    }
}
