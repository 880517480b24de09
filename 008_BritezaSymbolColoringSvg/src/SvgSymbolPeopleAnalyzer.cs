/*
 * Adapts SymbolPeopleAnalyzer to SVG input by supplying colors from SvgColorScanner with
 * uniqueness on, so a value appears at most once per notation kind.
 */
using System.Collections.Generic;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Svg
{
    public class SvgSymbolPeopleAnalyzer : SymbolPeopleAnalyzer
    {
        public SvgSymbolPeopleAnalyzer(ISymbolColorPalette colorPalette) :
            base(colorPalette)
        {
        }

        /// <inheritdoc />
        protected override IReadOnlyList<ISymbolColorData> ExtractColors(byte[] symbolData)
        {
            return SvgColorScanner.FindColors(symbolData, unique: true);
        }
    }
}
