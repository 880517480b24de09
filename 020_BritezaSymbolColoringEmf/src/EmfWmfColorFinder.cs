/*
 * Implements the color-finder interface: the symbol bytes are wrapped in a read-only memory stream
 * and passed to the metafile color scanner.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Emf
{
    public class EmfWmfColorFinder : ISymbolColorFinder
    {
        public IReadOnlyList<ISymbolColorData> FindColors(byte[] symbolData, bool unique)
        {
            using (var stream = new MemoryStream(symbolData, 0, symbolData.Length, false, true))
            {
                return EmfWmfColorScanner.FindColors(stream, unique);
            }
        }
    }
}
