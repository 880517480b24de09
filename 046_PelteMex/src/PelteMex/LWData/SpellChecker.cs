// Stand-in for the spelling word list reader (Spelling.Data; its layout is not in the first commit): no word list.
using System;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
  /// <summary>
  /// Spell checking of the current language from its Spelling.Data file, whose layout is
  /// unknown: a language without the file has no word list, one with it cannot be read.
  /// </summary>
  public class SpellChecker
  {
    private readonly ILanguageFileProvider _languageFileProvider;

    public SpellChecker(ILanguageFileProvider languageFileProvider)
    {
      _languageFileProvider = languageFileProvider;
      UpdateLanguage();
    }

    public void UpdateLanguage()
    {
      string path = CultureBoss.GetSpellingPath(_languageFileProvider, CultureBoss.CurrentLanguage);
      if (path != null)
        throw new NotSupportedException("The spelling file " + path + " cannot be read: its layout is unknown.");
    }

    public void Close()
    {
    }
  }
}
