/*
 * Implements ISymbolColorReplacer for SVG by passing the bytes and color map to
 * SvgColorScanner.ReplaceColors, which returns re-encoded UTF-8 bytes.
 */
using System.Collections.Generic;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Svg
{
    public class SvgSymbolColorReplacer : ISymbolColorReplacer
    {
        #region Implementation of ISymbolColorReplacer

        public byte[] ReplaceColors(byte[] symbolData, IReadOnlyDictionary<SymbolColor, SymbolColor> replacementColors)
        {
            return SvgColorScanner.ReplaceColors(symbolData, replacementColors);
        }

        #endregion
        
    }
}
