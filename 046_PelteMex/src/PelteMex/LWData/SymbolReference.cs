using System;
using System.IO;
using PelteMex.Core;

namespace PelteMex.LWData
{
  /// <summary>
  /// Names a symbol by its identifier (for example "SYM:" followed by the symbol ID).
  /// </summary>
  public class SymbolReference
  {
    public SymbolReference()
    {
    }

    public SymbolReference(string identifier)
    {
      Identifier = identifier;
    }

    /// <summary>
    /// Names the symbol as "SYM:" and its ID, with the mono marker when adjusted is set and the
    /// language manager shows mono symbols.
    /// </summary>
    public SymbolReference(Charity.Symbol symbol, Charity.Sense sense, bool adjusted)
    {
      Symbol = symbol;
      Sense = sense;
      Identifier = "SYM:" + (adjusted ? LWDataManager.LanguageManager.GetAdjustedIdentifier(symbol) : symbol.ID.ToString());
    }

    /// <summary>
    /// Names a frame (index) of the identified symbol, as found through the media cache.
    /// </summary>
    public SymbolReference(string identifier, int index, ProjectSys.MpsMediaCacheManager mediaCacheManager)
    {
      Identifier = identifier;
      Index = index;
    }

    /// <summary>
    /// Names an image the engine holds itself rather than a symbol.
    /// </summary>
    public SymbolReference(Atom.Render.IImage image)
    {
      Image = image;
    }

    public string Identifier { get; set; }

    public Atom.Render.IImage Image { get; }

    public int Index { get; }

    public Charity.Symbol Symbol { get; }

    public Charity.Sense Sense { get; }

    /// <summary>
    /// The blank symbol is a reference without an identifier.
    /// </summary>
    public bool HasBlankSymbol => string.IsNullOrEmpty(Identifier);

    /// <summary>
    /// The symbol given at construction, else the one the identifier names; null when none.
    /// </summary>
    public Charity.Symbol GetSymbol() => Symbol ?? LWDataManager.LanguageManager?.GetSymbol(Identifier);

    /// <summary>
    /// The sense given at construction, else the symbol's default sense.
    /// </summary>
    public Charity.Sense GetSense() => Sense ?? GetSymbol()?.DefaultSense;

    /// <summary>
    /// The ID of GetSense(); 0 when there is none.
    /// </summary>
    public int SenseId => GetSense()?.ID ?? 0;

    /// <summary>
    /// True when both name the same symbol: the identifiers, cleaned of prefixes and the mono
    /// marker, are equal ignoring case.
    /// </summary>
    public static bool AreEquivalent(SymbolReference a, SymbolReference b)
    {
      return string.Equals(LanguageBoss.CleanIdentifier(a.Identifier), LanguageBoss.CleanIdentifier(b.Identifier), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The width of the frame (index) of the symbol in the library; 0 when the library has none.
    /// </summary>
    public int GetNativeWidth(int index)
    {
      return LWDataManager.LanguageManager?.GetImage(Identifier, index)?.Width ?? 0;
    }

    /// <summary>
    /// The height of the frame (index) of the symbol in the library; 0 when the library has none.
    /// </summary>
    public int GetNativeHeight(int index)
    {
      return LWDataManager.LanguageManager?.GetImage(Identifier, index)?.Height ?? 0;
    }

    /// <summary>
    /// The library's image of the symbol's frame sized to width and height, as the image writes
    /// itself (IImage.SaveImage); null when the library has no image for it.
    /// </summary>
    public byte[] GetLibraryBitmap(int width, int height)
    {
      var image = LWDataManager.LanguageManager?.GetImage(Identifier, Index);
      if (image == null)
        return null;

      using (var sized = image.ResizeImage(width, height, ImgSizeFlags.MaintainAspect, null))
      using (var data = new MemoryStream())
      {
        using (var writer = new BinaryWriter(data))
        {
          if (sized == null || !sized.SaveImage(writer, false))
            return null;
        }
        return data.ToArray();
      }
    }
  }
}
