namespace Snap.Core.Common {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Snap.Core.EntityModel;
  using Snap.Core.Services;
  using Briteza.SymbolColoring;

  /// <summary>
  /// Implementation of <see cref="IColorReplacementInfo"/> that provides replacement colors for a symbol.
  /// </summary>
  public class SymbolColorReplacementInfo : IColorReplacementInfo, IEquatable<IColorReplacementInfo> {
    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolColorReplacementInfo"/> class.
    /// </summary>
    /// <param name="identifier">The identifier of the replacement information.</param>
    /// <param name="colors">The replacment colors for a symbol.</param>
    public SymbolColorReplacementInfo(string identifier, IReadOnlyDictionary<SymbolColor, SymbolColor> colors) {
      Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
      Colors = colors ?? throw new ArgumentNullException(nameof(colors));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolColorReplacementInfo"/> class.
    /// </summary>
    /// <param name="identifier">The identifier of the replacement information.</param>
    /// <param name="colors">The replacment colors for a symbol.</param>
    public SymbolColorReplacementInfo(string identifier, params (SymbolColor From, SymbolColor To)[] colors) {
      Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));

      // An empty array throws the same ArgumentNullException as a null one, so at least one pair
      // is required.
      if (colors == null || colors.Length == 0) {
        throw new ArgumentNullException(nameof(colors));
      }

      var dict = new Dictionary<SymbolColor, SymbolColor>();
      // Later pairs win: (A,B) followed by (A,C) leaves A mapped to C.
      foreach (var (From, To) in colors) {
        // Handle duplicates
        dict[From] = To;
      }

      Colors = dict;
    }

    /// <inheritdoc/>
    public string Identifier { get; }

    /// <summary>
    /// Gets the replacment colors for a symbol.
    /// </summary>
    public IReadOnlyDictionary<SymbolColor, SymbolColor> Colors { get; }

    #region IEquatable<IColorReplacementInfo>

    /// <inheritdoc/>
    public bool Equals(IColorReplacementInfo other) {
      // Only this concrete type can compare equal; another implementation with the same identifier
      // and colors does not.
      if (!(other is SymbolColorReplacementInfo info)) {
        return false;
      }

      if (!Identifier.Equals(info.Identifier, StringComparison.Ordinal)) {
        return false;
      }

      // The cheap count check runs before the pairwise walk. SequenceEqual also compares the pairs
      // in their enumerated order.
      if (Colors.Count != info.Colors.Count) {
        return false;
      }

      return Colors.SequenceEqual(info.Colors);
    }

    #endregion
  }
}
