using System.Collections.Generic;

namespace Briteza.SymbolColoring.Interfaces
{
    // Takes symbol metadata and/or data and determines how many people (first/second/etc) are present in this symbol.
    public interface ISymbolPeopleFinder
    {
        /// <summary>
        /// Returns null when nobody is found, so providers try the next finder.
        /// </summary>
        IReadOnlyList<ISymbolPerson> GetPeopleForSymbol(int symbolId, byte[] symbolData);
    }
}
