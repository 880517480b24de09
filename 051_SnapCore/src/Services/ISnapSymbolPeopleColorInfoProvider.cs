/*
 * Extends the color replacement info provider to return color info for a symbol's identifier and
 * data.
 */
using Briteza.SymbolColoring.Interfaces;

namespace Snap.Core.Services
{
    public interface ISnapSymbolPeopleColorInfoProvider : IColorReplacementInfoProvider
    {
        ISymbolColorInfo GetSymbolColorInfo(string identifier, byte[] symbolData);
    }
}
