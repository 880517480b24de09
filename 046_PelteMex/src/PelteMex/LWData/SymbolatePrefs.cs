// Stand-in for the symbolate preferences reader (Symbolate.Data; its layout is not in the first commit): no preferred symbols.
using System;
using System.Collections.Generic;
using System.IO;
using ProjectSys;

namespace PelteMex.LWData
{
  /// <summary>
  /// A language's preferred symbols for words when symbolating. The preferences come from the
  /// language's Symbolate.Data file, whose layout is unknown: a missing file gives no
  /// preferences, an existing one cannot be read.
  /// </summary>
  public class SymbolatePrefs
  {
    /// <summary>
    /// When set, symbols found by search are added after the preferred ones.
    /// </summary>
    public bool SupplementWithSearch { get; set; } = true;

    public void Open(string filePath)
    {
      if (File.Exists(filePath))
        throw new NotSupportedException("The symbolate preferences file " + filePath + " cannot be read: its layout is unknown.");
    }

    /// <summary>
    /// The first preferred symbol of the word, or null.
    /// </summary>
    public SymbolReference GetSymbolRefFromPrefs(string word, MpsMediaCacheManager mediaCacheManager)
    {
      List<SymbolReference> refList = GetSymbolRefListFromPrefs(word, mediaCacheManager);
      return refList == null || refList.Count == 0 ? null : refList[0];
    }

    /// <summary>
    /// The preferred symbols of the word, or null: no preferences are loaded here.
    /// </summary>
    public List<SymbolReference> GetSymbolRefListFromPrefs(string word, MpsMediaCacheManager mediaCacheManager)
    {
      return null;
    }

    /// <summary>
    /// The preferred symbols of the word, found without a media cache.
    /// </summary>
    public List<SymbolReference> GetSymbolRefListFromPrefs(string word)
    {
      return GetSymbolRefListFromPrefs(word, null);
    }

    /// <summary>
    /// Nothing is written: the file layout is unknown and nothing was loaded.
    /// </summary>
    public void Flush()
    {
    }

    public void Close()
    {
    }
  }
}
