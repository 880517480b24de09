using System;
using System.Collections.Generic;

using Charity;

using PelteMex.AppManager;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

namespace PelteMex.LWData
{
  public static class CultureBoss
  {
    /// <summary>
    /// These file names are looked up under each language's folder. Inflector, Spelling and
    /// Prediction are shared files resolved and checked through the file provider, while Symbolate
    /// lives under the user folder.
    /// </summary>
    private const string InflectorFile      = "Inflector.Data";
    private const string SpellingFile       = "Spelling.Data";
    private const string PredictionFile     = "Prediction.Data";
    private const string SymbolateFile      = "Symbolate.Data";

    /// <summary>
    /// Only SetCapabilities sets this. Until then it is null, and the Path.Combine call in
    /// GetUserPath throws ArgumentNullException.
    /// </summary>
    private static string _userFolderPath = null;

    /// <summary>
    /// Holds every registered language in registration order, including the BadLanguage
    /// placeholders. It is public, so other code can change the registry directly.
    /// </summary>
    public static List<Language> _languageList;
    /// <summary>
    /// This array has 45 slots indexed by (int)LanguageID. Every entry registered with
    /// LanguageID.BadLanguage writes the same slot, so that slot ends up holding the last one
    /// added, User Language 5.
    /// </summary>
    static Language[] _languages;
    /// <summary>
    /// Both dictionaries use the default string comparer, so lookups are exact and case-sensitive:
    /// "EN-US" will not find "en-US".
    /// </summary>
    static Dictionary<string, Language> _isoLanguageNameToLanguageDictionary;
    static Dictionary<string, Language> _englishLanguageNameToLanguageDictionary;

    /// <summary>
    /// CurrentLanguage is the authoring default. The other three are separate selections, and
    /// LoadSettings can set any of them to null when a stored ISO name is not registered.
    /// </summary>
    public static Language           CurrentLanguage { get; set; }
    public static Language           Line1Language   { get; set; }
    public static Language           Line2Language   { get; set; }
    public static Language           SearchLanguage  { get; set; }

    public static IAppMngr AppManager { get; set; }

    public static LanguageID CurrentLanguageID
    {
      // Throws NullReferenceException if CurrentLanguage is null. The setter resolves through the
      // ID array, so an ID whose slot was never filled sets CurrentLanguage to null.
      get { return CurrentLanguage.ID; }
      set { CurrentLanguage = GetLanguageFromLanguageID(value); }
    }

    public static Language ActiveLanguage
    {
      // Falls back to CurrentLanguage only when Line1Language is null; PrimaryLanguage below
      // applies the same rule.
      get { return (Line1Language != null ? Line1Language : CurrentLanguage); }
    }

    public static Language DefaultLanguage
    {
      get { return CurrentLanguage; }
    }

    public static Language PrimaryLanguage
    {
      get { return Line1Language != null ? Line1Language : CurrentLanguage; }
    }

    public static Language EffectiveSearchLanguage
    {
      get
      {
        // If any link in the chain AppManager, AppUI, CurrentWindow is missing, the result is
        // SearchLanguage, so this property can be read before any UI exists.
        if (AppManager == null || AppManager.AppUI == null || AppManager.AppUI.CurrentWindow == null)
          return SearchLanguage;

        // Author mode searches in CurrentLanguage; Search mode and every other mode use
        // SearchLanguage.
        switch (AppManager.AppUI.CurrentWindow.Mode)
        {
          case XMode.Search:
            return SearchLanguage;

          case XMode.Author:
            return CurrentLanguage;

          default:
            return SearchLanguage;
        }
      }
    }

    static CultureBoss()
    {
      _languageList = new List<Language>();
      _isoLanguageNameToLanguageDictionary = new Dictionary<string, Language>();
      _englishLanguageNameToLanguageDictionary = new Dictionary<string, Language>();
      // The array length must stay above the largest (int)LanguageID passed to AddLanguage,
      // otherwise AddLanguage throws IndexOutOfRangeException.
      _languages = new Language[45];

      // Each ISO name and each English name must be unique. AddLanguage uses Dictionary.Add, which
      // throws ArgumentException on a duplicate key and would abort the type initializer.
      AddLanguage("en-US",     "English",                LanguageID.English,             TitanLanguageID.English_US       );
      AddLanguage("es-MX",     "Spanish",                LanguageID.Spanish,             TitanLanguageID.Spanish          );            
      AddLanguage("de",        "German",                 LanguageID.German,              TitanLanguageID.German           );            
      AddLanguage("fr",        "French",                 LanguageID.French,              TitanLanguageID.French           );
      AddLanguage("no",        "Norwegian",              LanguageID.Norwegian,           TitanLanguageID.Norwegian        );
      AddLanguage("nl",        "Dutch",                  LanguageID.Dutch,               TitanLanguageID.Dutch            );
      AddLanguage("pl",        "Polish",                 LanguageID.Polish,              TitanLanguageID.Polish           );
      AddLanguage("pt",        "Portuguese",             LanguageID.Portuguese,          TitanLanguageID.Portuguese_Euro  );
      AddLanguage("sv",        "Swedish",                LanguageID.Swedish,             TitanLanguageID.Swedish          );
      AddLanguage("it",        "Italian",                LanguageID.Italian,             TitanLanguageID.Italian          );
      AddLanguage("da",        "Danish",                 LanguageID.Danish,              TitanLanguageID.Danish           );
      AddLanguage("ca",        "Catalan",                LanguageID.Catalan,             TitanLanguageID.Catalan          );
      AddLanguage("en-GB",     "English (UK)",           LanguageID.English_UK,          TitanLanguageID.English_UK       );
      AddLanguage("fi",        "Finnish",                LanguageID.Finnish,             TitanLanguageID.Finnish          );
      AddLanguage("hmn",       "Hmong",                  LanguageID.Hmong,               TitanLanguageID.Hmong            );
      AddLanguage("en-AU",     "English (Australia)",    LanguageID.English_AU,          TitanLanguageID.English_Australia);
      AddLanguage("hu",        "Hungarian",              LanguageID.Hungarian,           TitanLanguageID.Hungarian        );
      AddLanguage("ru",        "Russian",                LanguageID.Russian,             TitanLanguageID.Russian          );
      AddLanguage("tr",        "Turkish",                LanguageID.Turkish,             TitanLanguageID.Turkish          );
      AddLanguage("cs",        "Czech",                  LanguageID.Czech,               TitanLanguageID.Czech            );
      AddLanguage("ko",        "Korean",                 LanguageID.Korean,              TitanLanguageID.Korean           );
      AddLanguage("he",        "Hebrew",                 LanguageID.Hebrew,              TitanLanguageID.Hebrew           );
      AddLanguage("ar",        "Arabic",                 LanguageID.Arabic,              TitanLanguageID.Arabic           );
      AddLanguage("ja",        "Japanese",               LanguageID.Japanese,            TitanLanguageID.Japanese         );
      AddLanguage("zh-CHS",    "Chinese (Simplified)",   LanguageID.Chinese_Simplified,  TitanLanguageID.Chinese_Simplified);
      AddLanguage("vi",        "Vietnamese",             LanguageID.Vietnamese,          TitanLanguageID.Vietnamese       );
      AddLanguage("zh-CHT",    "Chinese (Cantonese)",    LanguageID.Chinese_Cantonese,   TitanLanguageID.Chinese_Cantonese);
      AddLanguage("sw",        "Swahili",                LanguageID.Swahili,             TitanLanguageID.Swahili          );
      AddLanguage("pt-BR",     "Portuguese (Brazil)",    LanguageID.Portuguese_Brazil,   TitanLanguageID.Portuguese_Brazil);
      AddLanguage("tl",        "Tagalog",                LanguageID.Tagalog,             TitanLanguageID.Tagalog          );
      AddLanguage("fa",        "Farsi",                  LanguageID.Farsi,               TitanLanguageID.Farsi            );
      AddLanguage("el",        "Greek",                  LanguageID.Greek,               TitanLanguageID.Greek            );
      AddLanguage("uk",        "Ukrainian",              LanguageID.Ukrainian,           TitanLanguageID.Ukrainian        );
      AddLanguage("sk",        "Slovak",                 LanguageID.Slovak,              TitanLanguageID.Slovak           );
      AddLanguage("hr",        "Croatian",               LanguageID.Croatian,            TitanLanguageID.Croatian         );
      AddLanguage("sr",        "Serbian",                LanguageID.Serbian,             TitanLanguageID.Serbian          );
      AddLanguage("af",        "Afrikaans",              LanguageID.Afrikaans,           TitanLanguageID.Afrikaans        );
      AddLanguage("zu",        "Zulu",                   LanguageID.Zulu,                TitanLanguageID.Zulu             );

      AddLanguage("es-ES",     "Spanish (Castilian)",    LanguageID.Spanish_Castilian,   TitanLanguageID.Spanish_Castilian);
      AddLanguage("en-NZ",     "English (New Zealand)",  LanguageID.English_NZ,          TitanLanguageID.English_NZ       );
      AddLanguage("hi",        "Hindi",                  LanguageID.Hindi,               TitanLanguageID.Hindi            );
      AddLanguage("bn",        "Bengali",                LanguageID.Bengali,             TitanLanguageID.Bengali          );
      AddLanguage("pa",        "Punjabi",                LanguageID.Punjabi,             TitanLanguageID.Punjabi          );
      AddLanguage("ur",        "Urdu",                   LanguageID.Urdu,                TitanLanguageID.Urdu             );

      // These entries have no LanguageID of their own. They can be found by ISO or English name
      // and appear in _languageList, but GetLanguageList filters them out.
      AddLanguage("is",        "Icelandic",              LanguageID.BadLanguage,         TitanLanguageID.Icelandic        );
      AddLanguage("ja2",       "Japanese 2",             LanguageID.BadLanguage,         TitanLanguageID.Japanese_2       );
      AddLanguage("ja3",       "Japanese 3",             LanguageID.BadLanguage,         TitanLanguageID.Japanese_3       );
      AddLanguage("mt",        "Maltese",                LanguageID.BadLanguage,         TitanLanguageID.Maltese          );
      AddLanguage("th",        "Thai",                   LanguageID.BadLanguage,         TitanLanguageID.Thai             );
      AddLanguage("bar",       "Barcode",                LanguageID.BadLanguage,         TitanLanguageID.Barcode          );
      AddLanguage("us1",       "User Language 1",        LanguageID.BadLanguage,         TitanLanguageID.User_1           );
      AddLanguage("us2",       "User Language 2",        LanguageID.BadLanguage,         TitanLanguageID.User_2           );
      AddLanguage("us3",       "User Language 3",        LanguageID.BadLanguage,         TitanLanguageID.User_3           );
      AddLanguage("us4",       "User Language 4",        LanguageID.BadLanguage,         TitanLanguageID.User_4           );
      AddLanguage("us5",       "User Language 5",        LanguageID.BadLanguage,         TitanLanguageID.User_5           );

      CurrentLanguage = GetLanguageFromISOLanguageName("en-US");
      Line1Language   = CurrentLanguage;
      Line2Language   = null;
      SearchLanguage  = CurrentLanguage;
    }

    /// <summary>
    /// Feeds all four stores in order: list, ISO dictionary, English dictionary, then the array.
    /// The array slot is overwritten silently, while a repeated name throws.
    /// </summary>
    public static void AddLanguage(string isoLanguageName, string englishLanguageName, LanguageID languageID, TitanLanguageID legacyLanguageID)
    {
      Language language = new Language(isoLanguageName, englishLanguageName, languageID, legacyLanguageID);
      _languageList.Add(language);
      _isoLanguageNameToLanguageDictionary.Add(isoLanguageName, language);
      _englishLanguageNameToLanguageDictionary.Add(englishLanguageName, language);
      _languages[(int)languageID] = language;
    }

    /// <summary>
    /// Unknown names return null. A null name makes TryGetValue throw ArgumentNullException, which
    /// is caught, so null comes back in that case too.
    /// </summary>
    public static Language GetLanguageFromISOLanguageName(string isoLanguageName)
    {
      try
      {
        Language language;
        if (_isoLanguageNameToLanguageDictionary.TryGetValue(isoLanguageName, out language) == true)
          return language;
      }
      catch (ArgumentNullException)
      {
      }
      return null;
    }

    /// <summary>
    /// Returns null on a miss in the same way as the ISO lookup, but is keyed by display names such
    /// as "English (UK)".
    /// </summary>
    public static Language GetLanguageFromEnglishLanguageName(string englishLanguageName)
    {
      try
      {
        Language language;
        if (_englishLanguageNameToLanguageDictionary.TryGetValue(englishLanguageName, out language) == true)
          return language;
      }
      catch (ArgumentNullException)
      {
      }
      return null;
    }

    public static Language GetLanguageFromLanguageID(LanguageID languageID)
    {
      // There is no bounds or null check. An ID whose slot was never filled returns null, and an
      // index past 44 throws IndexOutOfRangeException.
      return _languages[(int)languageID];
    }

    /// <summary>
    /// Returns a new list on every call, leaving out BadLanguage entries.
    /// </summary>
    public static List<Language> GetLanguageList()
    {
      List<Language> languageList = new List<Language>();
      foreach (Language language in _languageList)
      {
        if (language.ID != LanguageID.BadLanguage)
        {
          languageList.Add(language);
        }
      }
      // Sorting is ordinal, so it goes by character code: uppercase sorts before lowercase, and
      // "English" precedes "English (Australia)" because it is a prefix.
      languageList.Sort((language1, language2) =>
        {
          return string.CompareOrdinal(language1.EnglishName, language2.EnglishName);
        });

      return languageList;
    }

    /// <summary>
    /// Must run before GetUserPath or GetSymbolatePath is used. It records the user folder and
    /// checks every entry in _languageList, placeholders included, for an inflector file.
    /// </summary>
    public static void SetCapabilities(ILanguageFileProvider languageFileProvider, string userFolderPath)
    {
      _userFolderPath = userFolderPath;

      foreach (var language in _languageList)
      {
        var inflectorPath = GetInflectorPath(languageFileProvider, language);
        // HasInflector takes whatever the provider's Exists reports for the path GetInflectorPath
        // returned; that path is null when the file was not found.
        language.HasInflector = languageFileProvider.Exists(inflectorPath);

        // Only LanguageID.English is marked as having senses. The UK, Australian and New Zealand
        // variants keep their current value.
        if (language.ID == LanguageID.English)
          language.HasSenses = true;
      }
    }

    public static void Initialize(LanguageID languageId)
    {
      // Changes only CurrentLanguage; Line1, Line2 and Search are left as they are.
      CurrentLanguage = GetLanguageFromLanguageID(languageId);
    }

    public static string GetSymbolatePath(Language language)
    {
      return GetUserPath(language, SymbolateFile);
    }

    public static string GetUserPath(Language language, string name)
    {
      if (language == null)
        language = CurrentLanguage;
      // Builds userFolder/EnglishName/name using the platform separator. For example, folder "U"
      // with French and the symbolate file gives U/French/Symbolate.Data. A null language means
      // CurrentLanguage.
      return System.IO.Path.Combine(System.IO.Path.Combine(_userFolderPath, language.EnglishName), name);
    }

    public static string GetPredictionPath(ILanguageFileProvider languageFileProvider, Language language)
    {
      return GetSharedPath(languageFileProvider, language, PredictionFile);
    }

    public static string GetSpellingPath(ILanguageFileProvider languageFileProvider, Language language)
    {
      return GetSharedPath(languageFileProvider, language, SpellingFile);
    }

    public static string GetInflectorPath(ILanguageFileProvider languageFileProvider, Language language)
    {
      return GetSharedPath(languageFileProvider, language, InflectorFile);
    }

    public static string GetSharedPath(ILanguageFileProvider languageFileProvider, Language language, string name)
    {
      // The path is relative, for example "Spanish/Spelling.Data", and the provider resolves it.
      // When the provider reports it missing, null is returned, so callers of the three Get*Path
      // wrappers must handle null.
      string path = System.IO.Path.Combine(GetLanguagePath(language), name);
      if (!languageFileProvider.Exists(path))
      {
        return null;
      }
      return path;
    }

    public static string GetLanguagePath(Language language)
    {
      // Returns just the English name, which serves as the language's folder name; a null language
      // means CurrentLanguage.
      if (language == null)
        language = CurrentLanguage;
      return language.EnglishName;
    }

    public static bool IsPartOfSpeechInflectable(PartOfSpeech pos)
    {
      // Only the exact values Noun, Verb and Adjective count. PluralNoun and ProperNoun return
      // false because the switch compares whole enum values.
      switch (pos)
      {
        case PartOfSpeech.Noun:
        case PartOfSpeech.Verb:
        case PartOfSpeech.Adjective:
          return true;

        default:
          return false;
      }
    }

    public static PartOfSpeech POSFromVariant(string variant)
    {
      // Matching is case-sensitive. Tags starting VB map to Verb, NN tags to Noun and JJ tags to
      // Adjective, with RB, CNTR, AUX and PN mapped individually. Any other string, including
      // null, gives Other.
      switch (variant)
      {
        case "VB":
          return PartOfSpeech.Verb;

        case "VBZ":
          return PartOfSpeech.Verb;

        case "VBD":
          return PartOfSpeech.Verb;

        case "VBN":
          return PartOfSpeech.Verb;

        case "VBG":
          return PartOfSpeech.Verb;

        case "NN":
          return PartOfSpeech.Noun;

        case "NNS":
          return PartOfSpeech.Noun;

        case "NNV":
          return PartOfSpeech.Noun;

        case "NNSV":
          return PartOfSpeech.Noun;

        case "JJ":
          return PartOfSpeech.Adjective;

        case "JJR":
          return PartOfSpeech.Adjective;

        case "JJS":
          return PartOfSpeech.Adjective;

        case "RB":
          return PartOfSpeech.Adverb;

        case "CNTR":
          return PartOfSpeech.Contraction;

        case "AUX":
          return PartOfSpeech.Auxiliary;

        case "PN":
          return PartOfSpeech.Pronoun;

        default:
          return PartOfSpeech.Other;
      }
    }

    public static bool IsBaseVariant(string variant)
    {
      // These six tags mark uninflected forms; a null variant returns false.
      return variant == "VB" || variant == "JJ" || variant == "NN" || variant == "AUX" || variant == "PN" || variant == "RB";
    }

    public static string BaseVariantOf(PartOfSpeech pos)
    {
      // ProperNoun shares "NN" with Noun. Adverb, Auxiliary and Pronoun return null even though
      // IsBaseVariant accepts RB, AUX and PN.
      switch (pos)
      {
        case PartOfSpeech.Noun:
          return "NN";

        case PartOfSpeech.ProperNoun:
          return "NN";

        case PartOfSpeech.Verb:
          return "VB";

        case PartOfSpeech.Adjective:
          return "JJ";

        default:
          return null;
      }
    }

    public static PartOfSpeech MapPOSTagNameToEnumeration(string posTagName)
    {
      // "Mixed" and "Negative" fold into Other, and "Noun + Verb" folds into Noun. Unrecognised
      // names, including other capitalisations, give Unknown.
      switch (posTagName)
      {
        case "Adjective":
          return PartOfSpeech.Adjective;

        case "Adverb":
          return PartOfSpeech.Adverb;

        case "Article":
          return PartOfSpeech.Article;

        case "Auxiliary":
          return PartOfSpeech.Auxiliary;

        case "Conjunction":
          return PartOfSpeech.Conjunction;

        case "Function":
          return PartOfSpeech.Function;

        case "Interjection":
          return PartOfSpeech.Interjection;

        case "Letter":
          return PartOfSpeech.Letter;

        case "Mixed":
          return PartOfSpeech.Other;

        case "Negative":
          return PartOfSpeech.Other;

        case "Noun":
          return PartOfSpeech.Noun;

        case "Noun (Plural)":
          return PartOfSpeech.PluralNoun;

        case "Noun (Proper)":
          return PartOfSpeech.ProperNoun;

        case "Noun + Verb":
          return PartOfSpeech.Noun;

        case "Number":
          return PartOfSpeech.Number;

        case "Phrase":
          return PartOfSpeech.Phrase;

        case "Preposition":
          return PartOfSpeech.Preposition;

        case "Pronoun":
          return PartOfSpeech.Pronoun;

        case "Sentence":
          return PartOfSpeech.Sentence;

        case "Song":
          return PartOfSpeech.Song;

        case "Verb":
          return PartOfSpeech.Verb;

        default:
          return PartOfSpeech.Unknown;
      }
    }

    public static List<string> AllVariants()
    {
      // Only the exact English ID yields tags; English_UK and every other language get null.
      // CurrentLanguage must be non-null or the ID getter throws.
      if (CurrentLanguageID != LanguageID.English)
      {
        return null;
      }
      // The twelve verb, noun and adjective tags, without RB, CNTR, AUX or PN.
      string[] variantTags = new string[] { "VB", "VBZ", "VBD", "VBN", "VBG", "NN", "NNS", "NNV", "NNSV", "JJ", "JJR", "JJS" };
      List<string> list = new List<string>();
      for (int i = 0; i < variantTags.Length; i++)
      {
        list.Add(variantTags[i]);
      }
      return list;
    }

    public static PartOfSpeech GetDVXPartOfSpeech(string compositePOS)
    {
      // Starts from 0 and ORs each token's value into the result, so "Noun,Verb" yields Noun |
      // Verb.
      PartOfSpeech pos = (PartOfSpeech)0;
      // Tokens are not trimmed, so "Noun, Verb" leaves " Verb", which throws. An empty input
      // splits into one empty token and throws as well, and a null input throws
      // NullReferenceException.
      string[] posArray = compositePOS.Split(',');
      foreach (string s in posArray)
      {
        PartOfSpeech nextPOS;
        switch (s)
        {
          case "Verb":
            nextPOS = PartOfSpeech.Verb;
            break;

          case "Adj":
            nextPOS = PartOfSpeech.Adjective;
            break;

          case "Aux":
            nextPOS = PartOfSpeech.Auxiliary;
            break;

          // Complex and MultiWord both collapse to Other, and Not is treated as Adverb.
          case "Complex":
          case "MultiWord":
            nextPOS = PartOfSpeech.Other;
            break;

          case "Conjunction":
            nextPOS = PartOfSpeech.Conjunction;
            break;

          case "Det":
            nextPOS = PartOfSpeech.Article;
            break;

          case "Adv":
          case "Not":
            nextPOS = PartOfSpeech.Adverb;
            break;

          case "Preposition":
            nextPOS = PartOfSpeech.Preposition;
            break;

          case "Noun":
            nextPOS = PartOfSpeech.Noun;
            break;

          case "Pron":
            nextPOS = PartOfSpeech.Pronoun;
            break;

          case "Intj":
            nextPOS = PartOfSpeech.Interjection;
            break;

          case "Num":
            nextPOS = PartOfSpeech.Number;
            break;

          default:
            // An unrecognised token aborts the whole conversion; it is not skipped.
            throw new ArgumentException("Unknown Series 5 part-of-speech : " + s);
        }

        pos |= nextPOS;
      }
      return pos;
    }

    public static string GetPartOfSpeechAbbreviation(PartOfSpeech pos)
    {
      // Handles single values only: a combined value such as Noun | Verb matches no case and
      // returns null. These are the codes GetPartOfSpeech parses back, unlike the Conjunction, Det
      // and Preposition spellings that GetDVXPartOfSpeech expects.
      switch (pos)
      {
        case PartOfSpeech.Verb:
          return "Verb";

        case PartOfSpeech.Adjective:
          return "Adj";

        case PartOfSpeech.Auxiliary:
          return "Aux";

        case PartOfSpeech.Conjunction:
          return "Conj";

        case PartOfSpeech.Article:
          return "Art";

        case PartOfSpeech.Adverb:
          return "Adv";

        case PartOfSpeech.Preposition:
          return "Prep";

        case PartOfSpeech.Noun:
          return "Noun";

        case PartOfSpeech.Pronoun:
          return "Pron";

        case PartOfSpeech.Interjection:
          return "Intj";

        case PartOfSpeech.Number:
          return "Num";

        case PartOfSpeech.Other:
          return "Other";
        default:
          return null;
      }
    }

    public static string GetReadablePartOfSpeech(PartOfSpeech pos)
    {
      // Gives display names for single values. Any other value, combined values included, falls
      // back to the enum's own ToString text.
      switch (pos)
      {
        case PartOfSpeech.Abbreviation:
          return "Abbreviation";

        case PartOfSpeech.Adjective:
          return "Adjective";

        case PartOfSpeech.Adverb:
          return "Adverb";

        case PartOfSpeech.Article:
          return "Article";

        case PartOfSpeech.Auxiliary:
          return "Auxiliary Verb";

        case PartOfSpeech.Conjunction:
          return "Conjunction";

        case PartOfSpeech.Contraction:
          return "Contraction";

        case PartOfSpeech.Function:
          return "Function";

        case PartOfSpeech.Interjection:
          return "Interjection";

        case PartOfSpeech.Letter:
          return "Letter";

        case PartOfSpeech.Number:
          return "Number";

        case PartOfSpeech.Noun:
          return "Noun";

        case PartOfSpeech.Other:
          return "Other";

        case PartOfSpeech.Phrase:
          return "Phrase";

        case PartOfSpeech.PluralNoun:
          return "Plural Noun";

        case PartOfSpeech.Prefix:
          return "Prefix";

        case PartOfSpeech.Preposition:
          return "Preposition";

        case PartOfSpeech.Pronoun:
          return "Pronoun";

        case PartOfSpeech.ProperNoun:
          return "Proper Noun";

        case PartOfSpeech.Sentence:
          return "Sentence";

        case PartOfSpeech.Song:
          return "Song";

        case PartOfSpeech.Suffix:
          return "Suffix";

        case PartOfSpeech.Unknown:
          return "Unknown";

        case PartOfSpeech.Verb:
          return "Verb";

        case PartOfSpeech.VerbTense:
          return "Verb Tense";

        default:
          return pos.ToString();
      }
    }

    public static PartOfSpeech GetPartOfSpeech(string pos)
    {
      // Accepts exactly the twelve codes GetPartOfSpeechAbbreviation produces, so the two
      // round-trip; any other input gives Unknown.
      switch (pos)
      {
        case "Verb":
          return PartOfSpeech.Verb;

        case "Adj":
          return PartOfSpeech.Adjective;

        case "Aux":
          return PartOfSpeech.Auxiliary;

        case "Conj":
          return PartOfSpeech.Conjunction;

        case "Art":
          return PartOfSpeech.Article;

        case "Adv":
          return PartOfSpeech.Adverb;

        case "Prep":
          return PartOfSpeech.Preposition;

        case "Noun":
          return PartOfSpeech.Noun;

        case "Pron":
          return PartOfSpeech.Pronoun;

        case "Intj":
          return PartOfSpeech.Interjection;

        case "Num":
          return PartOfSpeech.Number;

        case "Other":
          return PartOfSpeech.Other;

        default:
          return PartOfSpeech.Unknown;
      }
    }

    public static void LoadSettings()
    {
      Line1Language = GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line1Language", "en-US"));
      Line2Language = GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("Line2Language", "None"));
      SearchLanguage = GetLanguageFromISOLanguageName(LWDataManager.Settings.GetString("SearchLanguage", "en-US"));
    }

    public static bool IsCapitalized(string word)
    {
      if (string.IsNullOrEmpty(word))
        return false;

      // check only first letter of the string.
      return (char.IsUpper(word[0]));
    }

    // Is the entry a positive whole number: assume is both integer and not negative.
    public static bool IsPositiveInteger(string entry)
    {
      if (string.IsNullOrEmpty(entry))
        return false;

      // Every character must pass char.IsNumber, which accepts any Unicode numeric character and
      // not only 0-9. There is no length limit, so the digits may exceed any integer type, and "0"
      // also returns true.
      for (int i = 0; i < entry.Length; i++)
      {
        if (!char.IsNumber(entry[i]))
        {
          return false;
        }
      }
      // range = positive integer
      return true;
    }

    public static void Close()
    {
      // Walks the ID-indexed array rather than _languageList, and closes preferences only for
      // languages whose SymbolatePrefs was loaded.
      foreach (Language language in _languages)
      {
        if (language.SymbolatePrefs != null)
          language.SymbolatePrefs.Close();
      }
    }

    public static void FlushAll()
    {
      // Uses the same array walk as Close but flushes without closing, so the preferences stay
      // usable afterwards.
      foreach (Language language in _languages)
      {
        if (language.SymbolatePrefs != null)
          language.SymbolatePrefs.Flush();
      }
    }
  }
}
