/*
 * Picks skin and hair colors for a symbol from its numeric id when either proposed color equals
 * the AutoDiverseSymbolColor sentinel, and otherwise passes the proposed colors through unchanged.
 * The public entry point hands off to one shared DiversityGenerator, which computes skin first and
 * feeds the resulting skin index into the hair choice. Skin is the id modulo the six SkinColors.
 * Hair mixes four 7-bit slices of the id through the Randomizer table into a 0–127 slot of a
 * weighted row, with one row per skin shade. Lookup tables are built lazily and kept in static
 * fields, and the skin index matched to each concrete skin color is cached by RGB value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring
{
    public static class AutoDiversity
    {
        /// <summary>
        /// Holds the color tables and the weighting rows. One instance is shared through Generator,
        /// so its _lumas cache lasts as long as that static field.
        /// </summary>
        private class DiversityGenerator
        {
            /// <summary>
            /// Caches the skin index matched to each non-sentinel skin color, keyed by its Rgb
            /// value. ComputeSkinIndex creates it on first use.
            /// </summary>
            private Dictionary<uint, int> _lumas;
            #region skin and hair colors

            /// <summary>
            /// Position in this list is the skin index. It is used by the symbolId % Count
            /// selection, as the row number in Table, and in SkinLumas.
            /// </summary>
            private static readonly List<SymbolColor> SkinColors = new List<SymbolColor>
            {
                new SymbolColor(0xf5d1b1),
                new SymbolColor(0xe8b48f),
                new SymbolColor(0xd39e7c),
                new SymbolColor(0xbb7750),
                new SymbolColor(0xa65c2b),
                new SymbolColor(0x7a4320)
            };

            /// <summary>
            /// Positions here are the hair indices named by Blonde through Gray below. Table
            /// entries index into this list, so reordering it changes which color each weight
            /// refers to.
            /// </summary>
            private static readonly List<SymbolColor> HairColors = new List<SymbolColor>
            {
                new SymbolColor(0xf0e38e),
                new SymbolColor(0x956849),
                new SymbolColor(0x573f34),
                new SymbolColor(0x971f28),
                new SymbolColor(0x020201),
                new SymbolColor(0x727272),
            };

            #endregion

            #region skin/hair color distribution

            /// <summary>
            /// Named positions in HairColors used by the distributions. Each value must stay within
            /// 0–5 to index that list.
            /// </summary>
            private static readonly int Blonde = 0;
            private static readonly int LightBrown = 1;
            private static readonly int DarkBrown = 2;
            private static readonly int Red = 3;
            private static readonly int Black = 4; // Black
            private static readonly int Gray = 5; // Gray

            /// <summary>
            /// Each pair is a hair index and a slot count. The counts in every distribution add up
            /// to 128 (here 8+8+30+28+27+27), one slot per possible hair slot index, so a larger
            /// count makes that hair color more likely for this skin shade.
            /// </summary>
            private static readonly (int, int)[] SkinColor0_Distribution =
            {
                (Red, 8),
                (Gray, 8),
                (Blonde, 30),
                (LightBrown, 28),
                (DarkBrown, 27),
                (Black, 27)
            };

            private static readonly (int, int)[] SkinColor1_Distribution =
            {
                (Red, 7),
                (Gray, 8),
                (Blonde, 28),
                (LightBrown, 31),
                (DarkBrown, 27),
                (Black, 27)
            };

            private static readonly (int, int)[] SkinColor2_Distribution =
            {
                (Red, 6),
                (Gray, 8),
                (Blonde, 28),
                (LightBrown, 29),
                (DarkBrown, 29),
                (Black, 28)
            };

            private static readonly (int, int)[] SkinColor3_Distribution =
            {
                (Red, 5),
                (Gray, 8),
                (Blonde, 20),
                (LightBrown, 32),
                (DarkBrown, 32),
                (Black, 31)
            };

            private static readonly (int, int)[] SkinColor4_Distribution =
            {
                (Red, 3),
                (Gray, 8),
                (Blonde, 5),
                (LightBrown, 16),
                (DarkBrown, 48),
                (Black, 48)
            };

            private static readonly (int, int)[] SkinColor5_Distribution =
            {
                (Red, 3),
                (Gray, 7),
                (Blonde, 4),
                (LightBrown, 28),
                (DarkBrown, 15),
                (Black, 71)
            };

            /// <summary>
            /// Yields the distributions in skin-index order, so row N of Table belongs to
            /// SkinColors[N]. Adding a skin color needs a matching distribution here.
            /// </summary>
            internal static IEnumerable<(int, int)[]> HairDistributions()
            {
                yield return SkinColor0_Distribution;
                yield return SkinColor1_Distribution;
                yield return SkinColor2_Distribution;
                yield return SkinColor3_Distribution;
                yield return SkinColor4_Distribution;
                yield return SkinColor5_Distribution;
            }

            /// <summary>
            /// Skin index used to weight hair when no skin color is proposed, for example when only
            /// the hair color is the sentinel.
            /// </summary>
            private static readonly int FallbackSkinIndex = 2;
            #region randomizer and product distribution
            /// <summary>
            /// Entries are used as 7-bit values. The XOR of four entries stays within 0–127 only
            /// while every entry is below 0x80, which keeps the slot inside a 128-entry Table row.
            /// </summary>
            private static readonly ushort[] Randomizer =
            {
                0x15, 0x48, 0x5a, 0x46, 0x57, 0x61, 0x58, 0x54, 0x27, 0x07,
                0x3c, 0x04, 0x31, 0x3e, 0x4d, 0x76, 0x40, 0x17, 0x05, 0x5c,
                0x5d, 0x21, 0x0b, 0x78, 0x0c, 0x06, 0x62, 0x67, 0x19, 0x24,
                0x6b, 0x20, 0x25, 0x30, 0x39, 0x2d, 0x08, 0x0d, 0x74, 0x37,
                0x18, 0x65, 0x63, 0x64, 0x34, 0x3a, 0x5f, 0x4c, 0x56, 0x7c,
                0x68, 0x1c, 0x69, 0x4e, 0x6c, 0x4b, 0x3f, 0x5e, 0x12, 0x14,
                0x3b, 0x32, 0x1d, 0x79, 0x7b, 0x7d, 0x47, 0x5b, 0x51, 0x52,
                0x66, 0x4f, 0x23, 0x6a, 0x72, 0x1f, 0x45, 0x10, 0x0f, 0x26,
                0x2f, 0x7a, 0x2b, 0x75, 0x16, 0x1e, 0x2c, 0x36, 0x44, 0x4a,
                0x2a, 0x1b, 0x41, 0x0e, 0x09, 0x38, 0x6d, 0x43, 0x11, 0x7f,
                0x29, 0x42, 0x01, 0x49, 0x03, 0x77, 0x60, 0x22, 0x00, 0x73,
                0x2e, 0x50, 0x33, 0x1a, 0x6f, 0x71, 0x6e, 0x35, 0x3d, 0x59,
                0x53, 0x28, 0x02, 0x0a, 0x7e, 0x70, 0x13, 0x55,
            };

            private static List<List<int>> _table;

            private static List<(float, int)> _skinLumas;
            #endregion

            #endregion

            /// <summary>
            /// Skin must be computed first, because its out skinIndex selects the Table row used
            /// for hair. Eye, eye highlight and interior line colors are left null.
            /// </summary>
            public ISymbolPersonColors
                FactoryAutoDiversePersonColors(uint symbolId, SymbolColor? seedSkinColor, SymbolColor? seedHairColor)
            {
                var skin = ComputeSkinColor(symbolId, seedSkinColor, out var skinIndex);
                var hair = ComputeHairColor(symbolId, skinIndex, seedHairColor);
                return new SymbolPersonColors(skin, hair, null, null, null);
            }

            /// <summary>
            /// There are three cases. With no proposal, skin is null and the fallback index is
            /// used. The sentinel picks SkinColors[symbolId % 6], so id 14 gives 14 % 6 = 2. Any
            /// other color is kept as it is and only mapped to a skin index, so hair still follows
            /// the skin shade.
            /// </summary>
            private SymbolColor? ComputeSkinColor(uint symbolId, SymbolColor? seedColor, out int skinIndex)
            {
                skinIndex = FallbackSkinIndex;

                if (!seedColor.HasValue)
                    return null;

                if (IsAutoDiverseColor(seedColor))
                {
                    skinIndex = (int) (symbolId % SkinColors.Count);
                    return SkinColors[skinIndex];
                }

                skinIndex = ComputeSkinIndex(seedColor.Value);
                return seedColor;
            }

            private SymbolColor? ComputeHairColor(uint symbolId, int skinIndex, SymbolColor? seedColor)
            {
                if (IsAutoDiverseColor(seedColor))
                {
                    // Splits bits 0–27 of the id into four 7-bit groups, maps each through
                    // Randomizer and XORs the results; bits 28–31 do not affect the outcome. The
                    // slot then picks a hair index from the skin's row: in row 0, slots 0–7 are
                    // Red, 8–15 Gray and 16–45 Blonde, so slot 20 yields HairColors[Gray].
                    var index =
                        (Randomizer[(int)(symbolId >> 21) & 0x7f])
                        ^ (Randomizer[(int)(symbolId >> 14) & 0x7f])
                        ^ (Randomizer[(int)(symbolId >> 7) & 0x7f])
                        ^ (Randomizer[(int)(symbolId & 0x7f)]);
                    return HairColors[Table[skinIndex][index]];
                }

                // A hair proposal that is not the sentinel, including null, is returned unchanged.
                return seedColor;
            }

            /// <summary>
            /// Classifies an arbitrary skin color into a SkinColors index by comparing the third
            /// ToHSL output against the SkinLumas thresholds.
            /// </summary>
            private int ComputeSkinIndex(SymbolColor color)
            {
                if (_lumas == null)
                    _lumas = new Dictionary<uint, int>();

                if (!_lumas.TryGetValue(color.Rgb, out var lumaIndex))
                {
                    color.ToHSL(out var h, out var l, out var s);

                    lumaIndex = -1;
                    // The scan reads SkinLumas as thresholds in list order. A value at or below
                    // the first maps to the first entry's index. Otherwise the entry before the
                    // first threshold the value falls under wins. A value above every threshold
                    // falls through to the last entry, just below.
                    if (s <= SkinLumas[0].Item1)
                        lumaIndex = SkinLumas[0].Item2;
                    else
                    {
                        for (var i = 1; i < SkinLumas.Count; i++)
                        {
                            if (s < SkinLumas[i].Item1)
                            {
                                lumaIndex = SkinLumas[i - 1].Item2;
                                break;
                            }
                        }
                    }

                    if (lumaIndex < 0)
                        lumaIndex = SkinLumas[SkinLumas.Count - 1].Item2;

                    // Caching by Rgb lets later symbols with the same skin color skip the HSL
                    // conversion and scan.
                    _lumas.Add(color.Rgb, lumaIndex);
                }
                return lumaIndex;
            }


            /// <summary>
            /// Expands each distribution into a flat 128-entry row by repeating each hair index
            /// slotCount times, so a slot index in 0–127 yields hair colors in proportion to their
            /// counts.
            /// </summary>
            private static List<List<int>> GenerateTable()
            {
                var rr = new List<List<int>>();
                foreach (var dist in HairDistributions())
                {
                    var r = new List<int>();
                    foreach (var vals in dist)
                    {
                        (var hairIndex, var slotCount) = vals;
                        r.AddRange(Enumerable.Repeat(hairIndex, slotCount));
                    }

                    rr.Add(r);
                }

                return rr;
            }

            private static List<List<int>> Table
            {
                // Built on first access and reused afterwards through the ??= assignment.
                get { return _table ??= GenerateTable(); }
            }

            private static List<(float, int)> GenerateSkinLumas()
            {
                var skinLumas = new List<(float, int)>();
                for (var i = 0; i < SkinColors.Count; i++)
                {
                    // Pairs each skin color's component with its own index before the list is
                    // reversed, so the indices survive the reordering.
                    SkinColors[i].ToHSL(out var h, out var s, out var l);
                    skinLumas.Add((l, i));
                }

                // The list now runs from the last SkinColors entry to the first, and
                // ComputeSkinIndex scans its thresholds in that order.
                skinLumas.Reverse();
                return skinLumas;
            }

            private static List<(float, int)> SkinLumas
            {
                get { return _skinLumas ??= GenerateSkinLumas(); }
            }
        }

        /// <summary>
        /// The single generator shared by every call, so its per-color cache accumulates across
        /// symbols.
        /// </summary>
        private static readonly DiversityGenerator Generator = new DiversityGenerator();

        public static ISymbolPersonColors
            GetSymbolColorsForSymbolId(uint symbolId, SymbolColor? proposedSkinColor, SymbolColor? proposedHairColor)
        {
            // Generation starts when either proposed color is the sentinel. The other color may be
            // concrete or null, and the generator handles it as described there.
            bool autoDiverse()
            {
                if (IsAutoDiverseColor(proposedSkinColor))
                    return true;
                if (IsAutoDiverseColor(proposedHairColor))
                    return true;
                return false;
            }

            if (autoDiverse())
                return Generator.FactoryAutoDiversePersonColors(symbolId, proposedSkinColor, proposedHairColor);

            // Neither color is the sentinel, so both proposals are returned as given, null
            // included.
            return new SymbolPersonColors(proposedSkinColor, proposedHairColor, null, null, null);
        }


        /// <summary>
        /// Sentinel color that requests generated colors when passed as a proposed skin or hair
        /// color.
        /// </summary>
        public static readonly SymbolColor AutoDiverseSymbolColor = new SymbolColor(0xFE79FE);

        /// <summary>
        /// Null is never treated as the sentinel.
        /// </summary>
        public static bool IsAutoDiverseColor(SymbolColor? value)
        {
            if (!value.HasValue)
                return false;

            return value.Value.Equals(AutoDiverseSymbolColor);
        }
    }
}
