/*
 * Rewrites matching colors inside EMF or WMF symbol bytes in place. The scanner writes through a
 * writable memory stream over the caller's array, and that same array is returned.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Emf
{
    public class EmfWmfSymbolColorReplacer : ISymbolColorReplacer
    {
        public EmfWmfSymbolColorReplacer()
        {
        }

        public byte[] ReplaceColors(byte[] symbolData, IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors)
        {
            using (var stream = new MemoryStream(symbolData, 0, symbolData.Length, true, true))
            {
                EmfWmfColorScanner.ReplaceColors(stream, replacementColors);
            }
            return symbolData;
        }
    }
}
