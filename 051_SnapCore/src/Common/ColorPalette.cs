/*
 * Supplies fixed, ordered color lists: one general palette of 104 entries starting with Clear,
 * plus six skin colors, six hair colors and eleven basic colors. Each property is an iterator, so
 * nothing is stored. Every enumeration walks the yield statements again from the top and yields
 * the same BritezaColors values in the same order. Code that selects a color by index relies on
 * that order, so inserting, removing or reordering a line shifts every later index in that list.
 */
using System.Collections.Generic;
using Briteza.SymbolColoring;

namespace Snap.Core.Common
{
    /// <summary>
    /// Static and stateless. The four properties share no data and can be read in any order and any
    /// number of times.
    /// </summary>
    public static class ColorPalette
    {
        /// <summary>
        /// Yields 104 colors, beginning with Clear and ending with Violet. Calling Count() or
        /// ToList() runs the whole iterator each time, so a caller that reads it repeatedly can
        /// keep one materialized copy instead.
        /// </summary>
        public static IEnumerable<BritezaColor> Colors
        {
            get
            {
                // Clear is index 0 of the general palette. BasicColors has no Clear entry at all,
                // so code that expects a transparent choice only finds one here.
                yield return BritezaColors.Clear;
                // PureBlack here and PureWhite further down also appear in BasicColors, so the
                // same value can come from more than one list. Code that merges lists should
                // expect those two shared entries.
                yield return BritezaColors.PureBlack;
                yield return BritezaColors.Black;
                yield return BritezaColors.Charcoal;
                yield return BritezaColors.Iron;
                yield return BritezaColors.Pebble;
                yield return BritezaColors.Smoke;
                yield return BritezaColors.Graphite;
                yield return BritezaColors.Fog;
                yield return BritezaColors.Gray;
                yield return BritezaColors.Dove;
                yield return BritezaColors.Ash;
                yield return BritezaColors.Silver;
                yield return BritezaColors.Dim;
                // PureWhite sits at index 14 here, counting Clear as 0, but at index 1 in
                // BasicColors.
                yield return BritezaColors.PureWhite;
                yield return BritezaColors.Snow;
                yield return BritezaColors.Rice;
                yield return BritezaColors.White;
                yield return BritezaColors.Ice;
                yield return BritezaColors.Frost;
                yield return BritezaColors.Mist;
                yield return BritezaColors.Heron;
                yield return BritezaColors.Dusk;
                yield return BritezaColors.Navy;
                yield return BritezaColors.Midnight;
                yield return BritezaColors.Space;
                yield return BritezaColors.Blue;
                yield return BritezaColors.RoyalBlue;
                yield return BritezaColors.LightBlue;
                yield return BritezaColors.SkyBlue;
                yield return BritezaColors.Hydrangea;
                yield return BritezaColors.Periwinkle;
                yield return BritezaColors.PaleBlue;
                yield return BritezaColors.DarkTeal;
                yield return BritezaColors.Teal;
                yield return BritezaColors.Cyan;
                yield return BritezaColors.DarkCyan;
                yield return BritezaColors.SteelBlue;
                yield return BritezaColors.CadetBlue;
                yield return BritezaColors.SeaFoam;
                yield return BritezaColors.Glacier;
                yield return BritezaColors.PowderBlue;
                yield return BritezaColors.PaleCyan;
                yield return BritezaColors.DarkGreen;
                yield return BritezaColors.Forest;
                yield return BritezaColors.LightGreen;
                yield return BritezaColors.DarkOlive;
                yield return BritezaColors.LightOlive;
                yield return BritezaColors.SeaGreen;
                yield return BritezaColors.Grass;
                yield return BritezaColors.Mint;
                yield return BritezaColors.Aqua;
                yield return BritezaColors.Sage;
                yield return BritezaColors.Pistachio;
                yield return BritezaColors.PaleGreen;
                yield return BritezaColors.SilverGreen;
                yield return BritezaColors.Tea;
                yield return BritezaColors.DarkKhaki;
                yield return BritezaColors.Khaki;
                yield return BritezaColors.Silk;
                yield return BritezaColors.OldRose;
                yield return BritezaColors.Sand;
                yield return BritezaColors.Cream;
                yield return BritezaColors.Vanilla;
                yield return BritezaColors.Lemon;
                yield return BritezaColors.Banana;
                yield return BritezaColors.Saffron;
                yield return BritezaColors.PureYellow;
                yield return BritezaColors.Yellow;
                yield return BritezaColors.Honey;
                yield return BritezaColors.Pumpkin;
                yield return BritezaColors.Carrot;
                yield return BritezaColors.LightOrange;
                yield return BritezaColors.DarkOrange;
                yield return BritezaColors.Ginger;
                yield return BritezaColors.Sepia;
                yield return BritezaColors.Mushroom;
                yield return BritezaColors.Salmon;
                yield return BritezaColors.LightBrown;
                yield return BritezaColors.Brown;
                yield return BritezaColors.DarkBrown;
                yield return BritezaColors.Crimson;
                yield return BritezaColors.Red;
                yield return BritezaColors.Coral;
                yield return BritezaColors.Sedona;
                yield return BritezaColors.Blush;
                yield return BritezaColors.Rust;
                yield return BritezaColors.PalePink;
                yield return BritezaColors.PastelPink;
                yield return BritezaColors.CottonCandy;
                yield return BritezaColors.Blossom;
                yield return BritezaColors.Brick;
                yield return BritezaColors.Rose;
                yield return BritezaColors.Mauve;
                yield return BritezaColors.Berry;
                yield return BritezaColors.Purple;
                yield return BritezaColors.DarkPurple;
                yield return BritezaColors.Heather;
                yield return BritezaColors.Iris;
                yield return BritezaColors.Lavender;
                yield return BritezaColors.Lilac;
                yield return BritezaColors.Pink;
                yield return BritezaColors.Fuchsia;
                // Violet is the last entry, at index 103. Appending after it leaves every earlier
                // index unchanged, while inserting anywhere above shifts the ones below.
                yield return BritezaColors.Violet;
            }
        }

        /// <summary>
        /// Six entries in numeric order, so index i holds SkinColor(i+1), for example index 0 is
        /// SkinColor1 and index 5 is SkinColor6.
        /// </summary>
        public static IEnumerable<BritezaColor> SkinColors
        {
            get
            {
                yield return BritezaColors.SkinColor1;
                yield return BritezaColors.SkinColor2;
                yield return BritezaColors.SkinColor3;
                yield return BritezaColors.SkinColor4;
                yield return BritezaColors.SkinColor5;
                yield return BritezaColors.SkinColor6;
            }
        }

        /// <summary>
        /// Same shape as SkinColors: six entries in numeric order with HairColor1 at index 0 and
        /// HairColor6 at index 5.
        /// </summary>
        public static IEnumerable<BritezaColor> HairColors
        {
            get
            {
                yield return BritezaColors.HairColor1;
                yield return BritezaColors.HairColor2;
                yield return BritezaColors.HairColor3;
                yield return BritezaColors.HairColor4;
                yield return BritezaColors.HairColor5;
                yield return BritezaColors.HairColor6;
            }
        }

        /// <summary>
        /// Eleven entries: PureBlack and PureWhite first, then nine Basic-prefixed colors. The
        /// first two overlap with the general palette, and the rest appear only here.
        /// </summary>
        public static IEnumerable<BritezaColor> BasicColors
        {
            get
            {
                // PureBlack is index 0 here but index 1 in Colors, so an index taken from one list
                // cannot be reused to look up the same color in another.
                yield return BritezaColors.PureBlack;
                yield return BritezaColors.PureWhite;
                yield return BritezaColors.BasicGray;
                yield return BritezaColors.BasicDarkRed;
                yield return BritezaColors.BasicRed;
                yield return BritezaColors.BasicOrange;
                yield return BritezaColors.BasicYellow;
                yield return BritezaColors.BasicGreen;
                yield return BritezaColors.BasicTurquoise;
                yield return BritezaColors.BasicIndigo;
                yield return BritezaColors.BasicPurple;
            }
        }
    }
}
