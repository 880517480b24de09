namespace Snap.Core.Common {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Snap.Core.EntityModel;
  using Snap.Core.Ioc;
  using Snap.Core.Services;
  using Briteza.SymbolColoring;
  using Briteza.SymbolColoring.Interfaces;

  /// <summary>
  /// <see cref="IColorReplacementInfo"/> implementation for symbols containing people.
  /// </summary>
  /// <remarks>This has additional capabilities than just color replacement info since it automatically computes
  /// auto diversity colors as needed.</remarks>
  public class SymbolPeopleColorReplacementInfo : ISymbolPeopleColorReplacementInfo {
    /// <summary>
    /// The <see cref="ISnapSymbolPeopleColorInfoProvider"/> to use to automatically insert auto-diversification colors for symbols with people.
    /// </summary>
    private static ISnapSymbolPeopleColorInfoProvider _peopleColorInfoProvider;

    /// <summary>
    /// <see cref="ISymbolColorInfo"/> on which the <see cref="SymbolPeopleColorReplacementInfo"/> is based off of.
    /// </summary>
    private readonly ISymbolColorInfo _info;

    /// <summary>
    /// Colors to use for the proceeding people.
    /// </summary>
    private readonly IReadOnlyList<ISymbolPersonColors> _replacements;

    /// <summary>
    /// Lazily created color replacement list.
    /// </summary>
    private IReadOnlyDictionary<SymbolColor, SymbolColor> _colors;

    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolPeopleColorReplacementInfo"/> class.
    /// </summary>
    /// <param name="info">Person color information for the symbol to be colored.</param>
    /// <param name="replacements">Replacements to apply to each person in the symbol's <see cref="ISymbolColorInfo.People"/> collection.</param>
    public SymbolPeopleColorReplacementInfo(ISymbolColorInfo info, params ISymbolPersonColors[] replacements) {
      // replacements may be empty; people past its end get no per-person colors.
      _info = info ?? throw new ArgumentNullException(nameof(info));
      _replacements = replacements ?? throw new ArgumentNullException(nameof(replacements));
    }

    /// <summary>
    /// Gets the <see cref="ISnapSymbolPeopleColorInfoProvider"/> instance.
    /// </summary>
    private static ISnapSymbolPeopleColorInfoProvider PeopleColorInfoProvider => _peopleColorInfoProvider ?? (_peopleColorInfoProvider = CoreIoc.Provider.Resolve<ISnapSymbolPeopleColorInfoProvider>());

    #region IColorReplacementInfo

    /// <inheritdoc/>
    public string Identifier => $"{LibrarySymbolImageConstants.SymbolIdentifierPrefix}{SymbolId}";

    #endregion

    #region ISymbolColorInfo

    /// <inheritdoc/>
    public int SymbolId => _info.SymbolId;

    /// <inheritdoc/>
    public IReadOnlyList<ISymbolPerson> People => _info.People;

    /// <inheritdoc/>
    public IReadOnlyList<ISymbolPersonColors> Replacements => _replacements;

    #endregion

    #region SymbolColorReplacement

    /// <inheritdoc/>
    public IReadOnlyDictionary<SymbolColor, SymbolColor> Colors => _colors ?? (_colors = GetColorReplacementValues());

    #endregion

    #region IEquatable<IColorReplacementInfo>

    /// <inheritdoc/>
    public bool Equals(IColorReplacementInfo other) {
      if (!(other is SymbolPeopleColorReplacementInfo info)) {
        return false;
      }

      if (!Identifier.Equals(other.Identifier, StringComparison.Ordinal)) {
        return false;
      }

      if (Colors.Count != info.Colors.Count) {
        return false;
      }

      return Colors.SequenceEqual(info.Colors);
    }

    #endregion

    /// <summary>
    /// Gets color replacement values to apply to the symbol.
    /// </summary>
    /// <returns>The color replacement values to apply to the symbol.</returns>
    private IReadOnlyDictionary<SymbolColor, SymbolColor> GetColorReplacementValues() {
      var values = new Dictionary<SymbolColor, SymbolColor>();
      // Replacement i applies to person i. People with no entry or a null entry add no per-person
      // colors.
      for (var i = 0; i < People.Count; i++) {
        var person = People[i];
        var replacements = i < Replacements.Count ? Replacements[i] : null;

        if (replacements != null) {
          replacements = TryAutoDiversify(person.Colors, replacements, out var replacementInfo);
          ColorReplacementHelper.AddReplacementColors(person, replacements, values);

          if (replacementInfo != null) {
            // Colors already set take precedence. Auto-diversity entries only fill keys not yet
            // present, including keys set by earlier people.
            foreach (var kvp in replacementInfo.Colors.Where(kvp => !values.ContainsKey(kvp.Key))) {
              values.Add(kvp.Key, kvp.Value);
            }
          }
        }
      }

      // Runs once, after every person's colors are in place.
      ColorReplacementHelper.AddReplacementInteriorLineColors(People, values, -0.4f);

      return values;
    }

    /// <summary>
    /// Attempts to auto diversity people color in <paramref name="replacmentColors"/>.
    /// </summary>
    /// <param name="sourceColors">The source colors for the person.</param>
    /// <param name="replacmentColors">The replacement colors for the person.</param>
    /// <param name="colorReplacements">Color replacements required by replacement colors in <paramref name="replacmentColors"/>.</param>
    /// <returns>The updated replacement colors for the person.</returns>
    private ISymbolPersonColors TryAutoDiversify(IEnumerable<ISymbolPersonColors> sourceColors, ISymbolPersonColors replacmentColors, out IColorReplacementInfo colorReplacements) {
      colorReplacements = null;

      var skinColor = replacmentColors.SkinColor;
      var hairColor = replacmentColors.HairColor;

      // The provider is consulted only when skin or hair is an auto value. It is resolved once per
      // process and shared by all instances.
      var skinIsAuto = AutoDiversity.IsAutoDiverseColor(skinColor);
      var hairIsAuto = AutoDiversity.IsAutoDiverseColor(hairColor);
      if (skinIsAuto || hairIsAuto) {
        colorReplacements = PeopleColorInfoProvider.GetColorReplacementInfo(Identifier);
        if (colorReplacements != null) {
          if (skinIsAuto) {
            // The first source colors with a skin value define the original. If the provider has
            // no mapping for it, skinColor keeps the auto value.
            var originalSkinColor = sourceColors.FirstOrDefault(colors => colors.SkinColor != null)?.SkinColor;
            if (originalSkinColor != null) {
              if (colorReplacements.Colors.TryGetValue(originalSkinColor.Value, out var newSkinColor)) {
                skinColor = newSkinColor;
              }
            }
          }

          if (hairIsAuto) {
            var originalHairColor = sourceColors.FirstOrDefault(colors => colors.HairColor != null)?.HairColor;
            if (originalHairColor != null) {
              if (colorReplacements.Colors.TryGetValue(originalHairColor.Value, out var newHairColor)) {
                hairColor = newHairColor;
              }
            }
          }
        }
      }

      // make sure we have auto diversity colors even when color replacments isn't gettable for some reason
      if (skinColor == null) {
        // Runs whether or not auto-diversity applied, so a person without a replacement skin color
        // passes the source skin on.
        skinColor = sourceColors.FirstOrDefault(colors => colors.SkinColor != null)?.SkinColor;
      }

      return Briteza.SymbolColoring.AutoDiversity.GetSymbolColorsForSymbolId((uint)_info.SymbolId, skinColor, hairColor);
    }
  }
}
