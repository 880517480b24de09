/*
 * Holds one symbol's map from original colors to replacement colors, built either from a ready
 * dictionary or from a list of color pairs.
 */
using Briteza.SymbolColoring.Interfaces;
using System.Collections.Generic;

namespace Briteza.SymbolColoring
{
    public class SymbolColorReplacement : ISymbolColorReplacement
    {
        public SymbolColorReplacement(int symbolId, IReadOnlyDictionary<SymbolColor, SymbolColor> colors)
        {
            SymbolId = symbolId;
            // The dictionary is kept by reference, so later changes to it show through Colors.
            Colors = colors ?? throw new System.ArgumentNullException(nameof(colors));
        }

        public SymbolColorReplacement(
            int symbolId,
            params (SymbolColor originalColor, SymbolColor replacementColor)[] colors)
        {
            SymbolId = symbolId;

            // An empty pair list is rejected with the same ArgumentNullException as a null one.
            if (colors == null || colors.Length == 0)
                throw new System.ArgumentNullException(nameof(colors));

            var dictionary = new Dictionary<SymbolColor, SymbolColor>();

            foreach (var (originalColor, replacementColor) in colors)
            {
                // Later pairs win on duplicate originals: (A, B) followed by (A, C) maps A to C.
                dictionary[originalColor] = replacementColor;
            }

            Colors = dictionary;
        }

        public int SymbolId { get; private set; }
        public IReadOnlyDictionary<SymbolColor, SymbolColor> Colors { get; private set; }
    }
}
