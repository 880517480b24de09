/*
 * Supplies the color-extraction step for the inherited analyzer. It reads EMF or WMF symbol bytes
 * through a read-only stream and keeps only the first position of each distinct color.
 */
using System.Collections.Generic;
using System.IO;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Emf
{
    public class EmfWmfSymbolPeopleAnalyzer : SymbolPeopleAnalyzer
    {
        public EmfWmfSymbolPeopleAnalyzer(ISymbolColorPalette colorPalette) : base(colorPalette)
        {
        }

        protected override IReadOnlyList<ISymbolColorData> ExtractColors(byte[] symbolData)
        {
            using (var stream = new MemoryStream(symbolData, 0, symbolData.Length, false, true))
            {
                return EmfWmfColorScanner.FindColors(stream, true);
            }
        }
    }
}
