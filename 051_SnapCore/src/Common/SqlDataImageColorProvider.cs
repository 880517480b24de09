namespace Snap.Core.Common {
  using System;
  using System.Text.Json;
  using Snap.Core.EntityModel;
  using Snap.Core.Services;
  using Briteza.SymbolColoring;
  using Briteza.SymbolColoring.Interfaces;
  using Briteza.SymbolColoring.Json;

  /// <summary>
  /// Image color replacement provider for symbol or library image color information provided out of the normal database.
  /// </summary>
  public class SqlDataImageColorProvider : IColorReplacementInfoProvider {
    /// <summary>
    /// JSON serializer options for symbol/people color replacments
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions().AddSymbolColorConverters();

    /// <summary>
    /// The page set to use to lookup the symbol description to determine skin/hair overrides.
    /// </summary>
    private readonly IPageSet _pageSet;

    /// <summary>
    /// The serialized symbol people replacement colors.
    /// </summary>
    private readonly string _serializedSymbolPersonColors;

    /// <summary>
    /// The database id of the <see cref="SymbolColorData"/> record to return color replacment information for.
    /// </summary>
    private readonly int _symbolColorDataId;

    /// <summary>
    /// The underlying color provider.
    /// </summary>
    private IColorReplacementInfoProvider _colorProvider;

    /// <summary>
    /// The deserialized symbol people replacement colors.
    /// </summary>
    private ISymbolPersonColors _personColors;

    /// <summary>
    /// <see cref="SymbolColorData"/> record for <see cref="_symbolColorDataId"/>.
    /// </summary>
    private SymbolColorData _symbolColorData;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlDataImageColorProvider"/> class.
    /// </summary>
    /// <param name="pageSet">
    /// The page set to use to lookup the symbol description to determine skin/hair overrides.
    /// </param>
    /// <param name="symbolColorDataId">
    /// The database id of the <see cref="SymbolColorData"/> record to return color replacment information for.
    /// </param>
    /// <param name="serializedSymbolPersonColors">
    /// The serialized symbol people replacement colors.
    /// </param>
    public SqlDataImageColorProvider(IPageSet pageSet, int symbolColorDataId, string serializedSymbolPersonColors) {
      // Nothing is looked up or parsed here; the record lookup and the JSON parse wait until a
      // color request needs them.
      _pageSet = pageSet;
      _symbolColorDataId = symbolColorDataId;
      _serializedSymbolPersonColors = serializedSymbolPersonColors;
    }

    /// <summary>
    /// Gets the <see cref="IColorReplacementInfoProvider"/> to get replacement info from.
    /// </summary>
    private IColorReplacementInfoProvider ColorProvider => _colorProvider ?? (_colorProvider = new PeopleColorReplacementInfoProvider(() => PersonColors, _pageSet));

    /// <summary>
    /// Gets the <see cref="SymbolColorData"/> record for requested replacements.
    /// </summary>
    private SymbolColorData SymbolColorData => _symbolColorData ?? (_symbolColorData = SymbolColorData.TryFind(_pageSet, _symbolColorDataId));

    /// <summary>
    /// Gets the symbol/people color replacments for the requested record.
    /// </summary>
    private ISymbolPersonColors PersonColors {
      get {
        // Without serialized colors the people provider receives null colors, and no parse is
        // attempted.
        if (_serializedSymbolPersonColors == null) {
          return null;
        }

        if (_personColors != null) {
          return _personColors;
        }

        // Parsed once and cached. A malformed string throws JsonException here on each access,
        // since nothing gets cached in that case.
        _personColors = JsonSerializer.Deserialize<SymbolPersonColors>(_serializedSymbolPersonColors, SerializerOptions);

        return _personColors;
      }
    }

    #region IColorReplacementInfoProvider

    /// <inheritdoc/>
    public IColorReplacementInfo GetColorReplacementInfo(string identifier, byte[] symbolData) {
      // The stored record wins only for an exact, case-sensitive identifier match; everything else
      // goes to the people provider. A failed lookup is not cached, so TryFind runs again on each
      // call.
      if (SymbolColorData != null && SymbolColorData.Identifier.Equals(identifier, StringComparison.Ordinal)) {
        return SymbolColorData;
      }

      return ColorProvider.GetColorReplacementInfo(identifier, symbolData);
    }

    #endregion
  }
}
