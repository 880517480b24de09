/*
 * Builds dictionaries that map colors found in symbol people to replacement colors: explicit
 * replacements, generated auto-diverse colors, and fixed highlight colors per person.
 * Caller-supplied dictionaries are filled in place. In the hot and auto-diverse paths, the first
 * mapping made for a color is kept. Interior line colors are never chosen directly; each is
 * derived from the darkest skin among the people using it, after that skin's replacement is looked
 * up. So skin replacements must already be in the dictionary when AddReplacementInteriorLineColors
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring
{
    public static class ColorReplacementHelper
    {
        /// <summary>
        /// Unpacks the colors object into four channels. Its interior line color is not used here.
        /// </summary>
        public static void AddReplacementColors(ISymbolPerson person, ISymbolPersonColors replacements, IDictionary<SymbolColor,SymbolColor> lookup)
        {
            AddReplacementColors(person, lookup, replacements.SkinColor, replacements.HairColor, replacements.EyeColor, replacements.EyeHighlightColor);
        }
        /// <summary>
        /// For each color set of the person, maps every present original color to the matching
        /// replacement through the indexer, so an existing entry for that color is overwritten. A
        /// null replacement leaves that channel unmapped, and several sets with different skin
        /// colors all map to the same replacement.
        /// </summary>
        public static void AddReplacementColors(ISymbolPerson symbolPerson, IDictionary<SymbolColor,SymbolColor> replacementColors, SymbolColor? replacementSkinColor, SymbolColor? replacementHairColor, SymbolColor? replacementEyeColor, SymbolColor? replacementEyeHighlightColor)
        {
            foreach (var personColor in symbolPerson.Colors)
            {
                if (personColor.SkinColor.HasValue && replacementSkinColor.HasValue)
                    replacementColors[personColor.SkinColor.Value] = replacementSkinColor.Value;

                if (personColor.HairColor.HasValue && replacementHairColor.HasValue)
                    replacementColors[personColor.HairColor.Value] = replacementHairColor.Value;

                if (personColor.EyeColor.HasValue && replacementEyeColor.HasValue)
                    replacementColors[personColor.EyeColor.Value] = replacementEyeColor.Value;

                if (personColor.EyeHighlightColor.HasValue && replacementEyeHighlightColor.HasValue)
                    replacementColors[personColor.EyeHighlightColor.Value] = replacementEyeHighlightColor.Value;
            }
        }

        /// <summary>
        /// Groups people by interior line color. A person is listed once per color even if several
        /// of their color sets share it, and each list keeps the order in which people first
        /// appear.
        /// </summary>
        private static Dictionary<SymbolColor, List<ISymbolPerson>> GetInteriorLineColorsToOwners(IEnumerable<ISymbolPerson> people)
        {
            var result = new Dictionary<SymbolColor, List<ISymbolPerson>>();

            foreach (var person in people)
            {
                foreach (var personColor in person.Colors)
                {
                    if (personColor.InteriorLineColor.HasValue)
                    {
                        var value = personColor.InteriorLineColor.Value;
                        if (!result.TryGetValue(value, out var list))
                        {
                            list = new List<ISymbolPerson>();
                            result[value] = list;
                        }

                        if (!list.Contains(person))
                            list.Add(person);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the skin color with the lowest HSV value among these people. Each skin's
        /// replacement is used when one exists, so the result follows the new skin. Ties keep the
        /// first color found, and null comes back when no one has a skin color.
        /// </summary>
        private static SymbolColor? FindDarkestSkinColor(IEnumerable<ISymbolPerson> people, IDictionary<SymbolColor,SymbolColor> replacementColors)
        {
            SymbolColor? value = null;
            var lowestV = double.MaxValue;
                
            foreach (var person in people)
            {
                foreach (var personColor in person.Colors)
                {
                    if (!personColor.SkinColor.HasValue)
                        continue;

                    var color = personColor.SkinColor.Value;
                    if (replacementColors.TryGetValue(personColor.SkinColor.Value, out var replacement))
                        color = replacement;
                    color.ToHSV(out var h, out var s, out var v);
                    if (v < lowestV)
                    {
                        value = color;
                        lowestV = v;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Shifts the HSV value by the adjustment and clamps it to 0–1, keeping hue and saturation.
        /// For example, v 0.7 with -0.4 gives 0.3, while v 0.2 would give -0.2 and is clamped to 0.
        /// </summary>
        private static SymbolColor GetReplacementInteriorLineColor(SymbolColor skinColor, float brightnessAdjustment)
        {
            skinColor.ToHSV(out var h, out var s, out var v);
            v += brightnessAdjustment;
            v = Math.Max(v, 0.0);
            v = Math.Min(v, 1.0);
            return SymbolColor.FromHSV(h, s, v);
        }

        public static void AddReplacementInteriorLineColors(IEnumerable<ISymbolPerson> people, IDictionary<SymbolColor, SymbolColor> replacementColors, float brightnessAdjustment = -0.4f)
        {
            // Rejects adjustments outside -1 to 1. The default of -0.4 makes the line darker than
            // the skin it is derived from.
            if (brightnessAdjustment < -1.0f || brightnessAdjustment > 1.0f)
                throw new ArgumentOutOfRangeException(nameof(brightnessAdjustment), "Must be between -1f and 1f");

            var interiorLineColorListByColor = GetInteriorLineColorsToOwners(people);
            foreach (var kvp in interiorLineColorListByColor)
            {
                // An interior line color already in the dictionary keeps its existing replacement.
                if (replacementColors.ContainsKey(kvp.Key))
                    continue;
                var personList = kvp.Value;
                var hottestSkinColor = FindDarkestSkinColor(personList, replacementColors);
                // When the owners have no skin color, this line color stays unmapped.
                if (!hottestSkinColor.HasValue)
                    continue;
                
                var adjustedColor = GetReplacementInteriorLineColor(hottestSkinColor.Value, brightnessAdjustment);
                replacementColors[kvp.Key] = adjustedColor;
            }
        }

        /// <summary>
        /// The person at position i in symbolPeople gets entry i % 3 of each hot palette, so a
        /// fourth person (index 3) gets the first colors again. Skin mappings are added before hair
        /// and interior line mappings, and keys are never replaced, so an original color shared
        /// between people or channels keeps its first mapping. A null list yields an empty
        /// dictionary.
        /// </summary>
        public static IReadOnlyDictionary<SymbolColor, SymbolColor> GetHotColorReplacements(IReadOnlyList<ISymbolPerson> symbolPeople)
        {
            var hotSkinColors = GetHotSkinColors(symbolPeople);
            var hotHairColors = GetHotHairColors(symbolPeople);
            var hotInteriorLineColors = GetHotInteriorLineColors(symbolPeople);

            var result = new Dictionary<SymbolColor, SymbolColor>();
            foreach (var kvp in hotSkinColors)
            {
                var sourceColors = symbolPeople[kvp.Key].Colors.Select(spc => spc.SkinColor).Where(sc => sc.HasValue).Select(c => c.Value);
                foreach (var sourceColor in sourceColors)
                {
                    if (!result.ContainsKey(sourceColor))
                        result.Add(sourceColor, kvp.Value);
                }
            }

            foreach (var kvp in hotHairColors)
            {
                var sourceColors = symbolPeople[kvp.Key].Colors.Select(spc => spc.HairColor).Where(hc => hc.HasValue).Select(c => c.Value);
                foreach (var sourceColor in sourceColors)
                {
                    if (!result.ContainsKey(sourceColor))
                        result.Add(sourceColor, kvp.Value);
                }
            }

            foreach (var kvp in hotInteriorLineColors)
            {
                var sourceColors = symbolPeople[kvp.Key].Colors.Select(spc => spc.InteriorLineColor).Where(ilc => ilc.HasValue).Select(c => c.Value);
                foreach (var sourceColor in sourceColors)
                {
                    if (!result.ContainsKey(sourceColor))
                        result.Add(sourceColor, kvp.Value);
                }
            }
            return result;
        }

        public static IReadOnlyDictionary<SymbolColor, SymbolColor> GetAutoDiverseColorReplacements(int symbolId, IEnumerable<ISymbolPerson> symbolPeople)
        {
            // Passing the sentinel for both colors makes the generator return both a skin and a
            // hair color, so the .Value reads below have values. A negative id wraps when cast to
            // uint.
            var autoDiverseColors = AutoDiversity.GetSymbolColorsForSymbolId((uint) symbolId, AutoDiversity.AutoDiverseSymbolColor, AutoDiversity.AutoDiverseSymbolColor);
            var result = new Dictionary<SymbolColor, SymbolColor>();

            // Chooses the first person whose Primary is not false, or the first person if there is
            // none. OrderByDescending is stable, so sequence order breaks ties. A null or empty
            // list returns an empty dictionary before interior lines are handled.
            var person = symbolPeople?.OrderByDescending(p => p.Primary != false ? 1 : 0).FirstOrDefault();
            if (person == null)
                return result;

            // Only this person's skin and hair colors are mapped, and the first occurrence of each
            // original color wins.
            foreach (var personColor in person.Colors)
            {
                if (personColor.SkinColor.HasValue)
                {
                    if (!result.ContainsKey(personColor.SkinColor.Value))
                        result.Add(personColor.SkinColor.Value, autoDiverseColors.SkinColor.Value);
                }

                if (personColor.HairColor.HasValue)
                {
                    if (!result.ContainsKey(personColor.HairColor.Value))
                        result.Add(personColor.HairColor.Value, autoDiverseColors.HairColor.Value);
                }
            }


            // Runs after the skin entries exist, so lines of people wearing the mapped skins
            // darken from the new shade. Other people's lines are derived from their own
            // unreplaced darkest skin.
            AddReplacementInteriorLineColors(symbolPeople, result);

            return result;
        }

        /// <summary>
        /// Hot palettes are cycled by person index, so colors repeat once there are more than three
        /// people.
        /// </summary>
        private static readonly SymbolColor[] HotSkinColors =
        {
            new SymbolColor(0x00FF00), // Green
            new SymbolColor(0xCCFF00), // Lime
            new SymbolColor(0xFF7B19), // Orange
        };

        private static readonly SymbolColor[] HotHairColors =
        {
            new SymbolColor(0xFF00FF), // Magenta
            new SymbolColor(0xB026FF), // Purple
            new SymbolColor(0x50BFE6), // Light Blue
        };

        private static readonly SymbolColor[] HotInteriorLineColors =
        {
            new SymbolColor(0xE51E25), //Red
            new SymbolColor(0xEE3C96), //Pink
            new SymbolColor(0x2A3C97), //Dark Blue
        };

        /// <summary>
        /// Keys are positions 0 to n-1, and values cycle through HotSkinColors. Null input gives an
        /// empty dictionary.
        /// </summary>
        private static IReadOnlyDictionary<int, SymbolColor> GetHotSkinColors(IEnumerable<ISymbolPerson> people)
        {
            var result = new Dictionary<int, SymbolColor>();
            if (people == null)
                return result;
            var sortedPeople = people.OrderByDescending(p => p.Primary != false ? 1 : 0).ToList();

            for (var i = 0; i < sortedPeople.Count; i++)
            {
                result.Add(i, HotSkinColors[i % HotSkinColors.Length]);
            }

            return result;
        }

        /// <summary>
        /// Same scheme as GetHotSkinColors, using the hair palette.
        /// </summary>
        private static IReadOnlyDictionary<int, SymbolColor> GetHotHairColors(IEnumerable<ISymbolPerson> people)
        {
            var result = new Dictionary<int, SymbolColor>();
            if (people == null)
                return result;

            var sortedPeople = people.OrderByDescending(p => p.Primary != false ? 1 : 0).ToList();

            for (var i = 0; i < sortedPeople.Count; i++)
            {
                result.Add(i, HotHairColors[i % HotHairColors.Length]);
            }

            return result;
        }

        /// <summary>
        /// Same scheme as GetHotSkinColors, using the interior line palette.
        /// </summary>
        private static IReadOnlyDictionary<int, SymbolColor> GetHotInteriorLineColors(IEnumerable<ISymbolPerson> people)
        {
            var result = new Dictionary<int, SymbolColor>();
            if (people == null)
                return result;
            var sortedPeople = people.OrderByDescending(p => p.Primary != false ? 1 : 0).ToList();

            for (var i = 0; i < sortedPeople.Count; i++)
            {
                result.Add(i, HotInteriorLineColors[i % HotInteriorLineColors.Length]);
            }

            return result;
        }
    }
}
