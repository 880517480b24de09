/*
 * Infers how many people a symbol shows by matching its colors against a palette's five body-part
 * sets. A subclass supplies the raw color list through ExtractColors. Each color is tested against
 * every set, and the nth distinct color found in a set goes to the nth person, with people created
 * on demand. The people have no identifier and are not primary. No match yields null, not an empty
 * list.
 */
using Briteza.SymbolColoring.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.SymbolColoring
{
    // Analyzes symbol colors to infer symbols with multiple people.
    public abstract class SymbolPeopleAnalyzer : ISymbolPeopleFinder
    {
        private readonly ISymbolColorPalette _colorPalette;

        protected SymbolPeopleAnalyzer(ISymbolColorPalette colorPalette)
        {
            _colorPalette = colorPalette ?? throw new ArgumentNullException(nameof(colorPalette));
        }

        public IReadOnlyList<ISymbolPerson> GetPeopleForSymbol(int symbolId, byte[] symbolData)
        {
            var people = new List<SymbolPerson>();
            // Duplicates in the extracted list do no harm, because each category's set below
            // records the colors it has already assigned.
            var allColors = ExtractColors(symbolData);
            var colors = allColors.Select(c => c.Color);

            var skinColors = new HashSet<SymbolColor>();
            var interiorLineColors = new HashSet<SymbolColor>();
            var hairColors = new HashSet<SymbolColor>();
            var eyeColors = new HashSet<SymbolColor>();
            var eyeHighlightColors = new HashSet<SymbolColor>();

            // Order matters: people are numbered by the first appearance of a new color in any
            // category.
            foreach (var color in colors)
            {
                // A color that appears in more than one palette set is assigned once in each of
                // them.
                CheckAndAddColor(color, _colorPalette.SkinColors, skinColors, people, (pc, c) => pc.SkinColor = c);
                CheckAndAddColor(color, _colorPalette.InteriorLineColors, interiorLineColors, people, (pc, c) => pc.InteriorLineColor = c);
                CheckAndAddColor(color, _colorPalette.HairColors, hairColors, people, (pc, c) => pc.HairColor = c);
                CheckAndAddColor(color, _colorPalette.EyeColors, eyeColors, people, (pc, c) => pc.EyeColor = c);
                CheckAndAddColor(color, _colorPalette.EyeHighlightColors, eyeHighlightColors, people, (pc, c) => pc.EyeHighlightColor = c);
            }

            // Returning null rather than an empty list lets SymbolColorInfoProvider move on to its
            // next finder.
            if (people.Count > 0)
                return people;

            // No person found
            return null;
        }

        protected abstract IReadOnlyList<ISymbolColorData> ExtractColors(byte[] symbolData);

        private static void CheckAndAddColor(
            SymbolColor candidate,
            IReadOnlyCollection<SymbolColor> palette,
            ICollection<SymbolColor> priorColors,
            List<SymbolPerson> people,
            Action<SymbolPersonColors, SymbolColor> ddelegate)
        {
            if (!palette.Contains(candidate))
                return;

            // This color has already been classified
            if (priorColors.Contains(candidate))
                return;

            priorColors.Add(candidate);

            // If we don't have enough people for this new color, make a new person for the new color
            SymbolPersonColors personColors;
            // Example: for the colors skin S1, hair H1, skin S2, S1 creates person 1, H1 fills
            // person 1's hair, and S2 raises the skin count to 2 and creates person 2. Each call
            // adds at most one person, because priorColors grows by one.
            if (people.Count < priorColors.Count)
            {
                var newPerson = new SymbolPerson();
                people.Add(newPerson);
                personColors = new SymbolPersonColors();
                newPerson.Colors.Add(personColors);
            }
            else
            {
                // else take the last person that didn't have this color as their primary
                personColors = people[priorColors.Count - 1].Colors[0];    // Assumes single
            }

            ddelegate(personColors, candidate);
        }
    }
}
