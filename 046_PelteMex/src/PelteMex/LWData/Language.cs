/*
 * Represents one registered language: its identifiers, capability flags set by
 * CultureBoss.SetCapabilities, and symbolate preferences and lemma data created lazily on first
 * request. The symbolate path comes from CultureBoss, so its user folder must be set first.
 */
using Charity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
  public class Language
  {
    public string            ISOName         { get; set; }
    public string            EnglishName     { get; set; }
    public LanguageID        ID              { get; set; }
    public TitanLanguageID   TitanID         { get; set; }
    public LemmaBoss         LemmaBoss       { get; set; }
    public SymbolatePrefs    SymbolatePrefs  { get; set; }

    public bool              HasSenses       { get; set; }
    public bool              HasInflector    { get; set; }

    public bool IsEnglish
    {
      get
      {
        if (ID == LanguageID.English    || ID == LanguageID.English_AU ||
            ID == LanguageID.English_NZ || ID == LanguageID.English_UK)
          return true;
        return false;
      }
    }

    public bool IsProblematic
    {
      get
      {
        if (ID == LanguageID.Hindi || ID == LanguageID.Bengali ||
            ID == LanguageID.Punjabi || ID == LanguageID.Urdu ||
            ID == LanguageID.BadLanguage)
            return true;
        return false;
      }
    }

    public string CompositeTagName
    {
      // Builds a tag such as "Legacy:Label\fr" for French; the backslash is a literal character.
      get { return string.Format("Legacy:Label\\{0}", ISOName); }
    }

    public Language(string isoName, string englishName, LanguageID id, TitanLanguageID titanID)
    {
      ISOName = isoName;
      EnglishName = englishName;
      ID = id;
      TitanID = titanID;
    }

    public void LoadSymbolatePrefs()
    {
      // Opens the preferences at most once; later calls return early while SymbolatePrefs is
      // non-null.
      if (SymbolatePrefs != null)
        return;

      SymbolatePrefs = new SymbolatePrefs();
      string filePath = CultureBoss.GetSymbolatePath(this);
      SymbolatePrefs.Open(filePath);
    }

    public void LoadLemmaBoss(ILanguageFileProvider languageFileProvider)
    {
      if (LemmaBoss != null)
      {
        return;
      }

      // Created once per instance, keyed by the ISO name.
      LemmaBoss = new LemmaBoss(ISOName, languageFileProvider);
    }
  }
}
