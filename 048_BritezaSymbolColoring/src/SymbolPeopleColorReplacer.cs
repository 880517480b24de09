/*
 * Recolors a symbol in three steps: the people finder locates the people, a helper builds the
 * color map for the requested scheme, and the color replacer rewrites the bytes. When no people
 * are found, the input array itself is returned.
 */
using System.Collections.Generic;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring
{
    public class SymbolPeopleColorReplacer : ISymbolPeopleColorReplacer
    {
        private readonly ISymbolPeopleFinder _peopleFinder;
        private readonly ISymbolColorReplacer _colorReplacer;

        public SymbolPeopleColorReplacer(ISymbolPeopleFinder peopleFinder, ISymbolColorReplacer colorReplacer)
        {
            _peopleFinder = peopleFinder;
            _colorReplacer = colorReplacer;
        }

        public byte[] ReplaceWithHotColors(int symbolId, byte[] symbolData)
        {
            var people = _peopleFinder.GetPeopleForSymbol(symbolId, symbolData);
            // Hands back the caller's own array instance, not a copy.
            if (people == null)
                return symbolData;

            IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors = ColorReplacementHelper.GetHotColorReplacements(people);

            return _colorReplacer.ReplaceColors(symbolData, replacementColors);
        }

        public byte[] ReplaceWithAutoDiverseColors(int symbolId, byte[] symbolData)
        {
            var people = _peopleFinder.GetPeopleForSymbol(symbolId, symbolData);
            if (people == null)
                return symbolData;

            // Unlike the hot scheme, this helper also receives the symbol id.
            IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors = ColorReplacementHelper.GetAutoDiverseColorReplacements(symbolId, people);

            return _colorReplacer.ReplaceColors(symbolData, replacementColors);
        }
    }
}
