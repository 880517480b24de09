/*
 * Exposes SVG color discovery through ISymbolColorFinder by passing the raw symbol bytes and the
 * uniqueness flag straight to SvgColorScanner.FindColors.
 */
using System.Collections.Generic;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Svg
{
    public class SvgColorFinder : ISymbolColorFinder
    {
        #region Implementation of ISymbolColorFinder

        /// <inheritdoc />
        public IReadOnlyList<ISymbolColorData> FindColors(byte[] symbolData, bool unique)
        {
            return SvgColorScanner.FindColors(symbolData, unique: unique);
        }

        #endregion
    }
}
