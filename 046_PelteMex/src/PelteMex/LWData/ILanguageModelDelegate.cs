using System.Collections.Generic;
using PelteMex.Atom.Render;
using ProjectSys;

namespace PelteMex.LWData
{
  /// <summary>
  /// A language model the host supplies through LWDataManager.OpenLite; it then answers the
  /// symbol look-ups and image requests in place of the symbol libraries.
  /// </summary>
  public interface ILanguageModelDelegate
  {
    SymbolReference GetBestSymbolRef(string word, MpsMediaCacheManager mediaCacheManager);
    SymbolReference GetBestSymbolRef(string word, SymbolateWordType wordsToSymbolate, List<string> wordList, MpsMediaCacheManager mediaCacheManager);
    List<SymbolReference> GetSymbolRefListForSymbolate(string word, SymbolReference additionalSymbolRef, MpsMediaCacheManager mediaCacheManager);
    IImage GetImage(string librarySymbolId, int index);
    IImage[] GetImages(string librarySymbolId);
    bool HasSymbolRecord(string librarySymbolId);
  }
}
