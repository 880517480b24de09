/*
 * Supplies fixed color values in the same five category shapes as ISymbolColorPalette. Each
 * category is a HashSet of 24-bit colors, so lookups go through SymbolColor equality on the Rgb
 * value.
 */
using System.Collections.Generic;

namespace Briteza.SymbolColoring
{
    public static class PCSColors
    {
        /// <summary>
        /// The two brown eye values stand alone and are not members of any set below, so a palette
        /// built only from these sets will not match them.
        /// </summary>
        public static readonly SymbolColor BrownEyeColor = new SymbolColor(6505505);
        public static readonly SymbolColor BrownEyeHighlightColor = new SymbolColor(9724721);

        public static readonly IReadOnlyCollection<SymbolColor> SkinColors = new HashSet<SymbolColor>
        {
            new SymbolColor(16241064),
            new SymbolColor(13539181),
            new SymbolColor(13539182),
            new SymbolColor(13539183),
            new SymbolColor(11828818),
            new SymbolColor(10052660),
            new SymbolColor(7817250),
            new SymbolColor(16306357)
        };

        public static readonly IReadOnlyCollection<SymbolColor> InteriorLineColors = new HashSet<SymbolColor>
        {
            new SymbolColor(10910802),
            new SymbolColor(4138240),
            new SymbolColor(9200185)
        };

        /// <summary>
        /// Entries compare by Rgb, and the constructor drops bits above the low 24, so two values
        /// that differ only in those bits collapse into one entry.
        /// </summary>
        public static readonly IReadOnlyCollection<SymbolColor> HairColors = new HashSet<SymbolColor>
        {
            new SymbolColor(6371095),
            new SymbolColor(4136716),
            new SymbolColor(256),
            new SymbolColor(257),
            new SymbolColor(65793)
        };

        public static readonly IReadOnlyCollection<SymbolColor> EyeColors = new HashSet<SymbolColor>
        {
            new SymbolColor(1983362)
        };

        public static readonly IReadOnlyCollection<SymbolColor> EyeHighlightColors = new HashSet<SymbolColor>
        {
            new SymbolColor(29114)
        };
    }
}
