/*
 * Holds the shared symbol, sense and lemma stores, the opened symbol libraries and one search
 * engine, and runs every lookup, search and edit against them. Initialize must come first. It
 * creates the three stores and links them to each other, to the static Token slots and to
 * LocalSearchBoss. It then loads tag definitions and the base language binary, opens the library
 * files, merges their stock language records, replays saved user changes and custom records, and
 * applies language and library preferences. Preferences stored in LWDataManager.Settings decide
 * which libraries the static media filter admits and how families are sorted. Close closes the
 * libraries and writes the user's changes to a temporary file, which replaces the old one only
 * when the write completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Atom.Render;

#pragma warning disable 219, 168

namespace PelteMex.LWData
{
/// <summary>
/// Serves as the search provider for both the symbol and the vocabulary search types, since
/// Initialize registers this instance for each of them.
/// </summary>
public class LanguageBoss : ISearchable
{
	/// <summary>
	/// Suffix on a symbol identifier that selects mono frames. GetAdjustedSymbolIdentifier appends
	/// it, IdentifierHasMonoMarker detects it, and CleanIdentifier strips it before a record
	/// lookup. For example, "1234.BW" selects mono frames of the record "1234".
	/// </summary>
	public const string MonoMarker = ".BW";

	/// <summary>
	/// Opened library managers in the order they were loaded. Initialize creates this list, and
	/// most members iterate it without a null check, so they need Initialize to have run first.
	/// </summary>
	private List<SymbolDataManager> _symbolManagerList;
	/// <summary>
	/// Library composite names read from the header of a version 9 or later language binary.
	/// IntegrateLanguageRecord skips a library whose names are all covered by these entries,
	/// treating its data as already part of the base language.
	/// </summary>
	private List<string> _globalLibraryCompositeNameList = new List<string>();
	/// <summary>
	/// Kept so that UpdateLanguage can load lemma stores for other languages after Initialize has
	/// returned.
	/// </summary>
	private ILanguageFileProvider _languageFileProvider;

	/// <summary>
	/// Sets only the extension. The stores, the library list and the search boss exist only after
	/// Initialize.
	/// </summary>
	public LanguageBoss (string libraryExtension)
	{
		LibraryExtension = libraryExtension;
	}

	/// <summary>
	/// A read-only wrapper over the live list, so libraries added later show through it. It throws
	/// before Initialize because the list is still null then.
	/// </summary>
	public IEnumerable<SymbolDataManager> SymbolDataManagers
	{
		get
		{
			return _symbolManagerList.AsReadOnly();
		}
	}

	/// <summary>
	/// Set by the constructor and again by Initialize. It filters the library files that are opened
	/// and forms the default user library's file name in AddUserLibrary.
	/// </summary>
	public string LibraryExtension
	{
		get;
		protected set;
	}

	public Charity.SymbolBoss GlobalSymbolBoss
	{
		get; set;
	}

	public Charity.SenseBoss GlobalSenseBoss
	{
		get; set;
	}

	/// <summary>
	/// Created by Initialize for the current language. UpdateLanguage stores it on
	/// CultureBoss.CurrentLanguage and then reads it back from there.
	/// </summary>
	public Charity.LemmaBoss CurrentLemmaBoss
	{
		get; set;
	}

	/// <summary>
	/// Set only by UpdateLanguage, so it stays null until then.
	/// </summary>
	public Charity.LemmaBoss SearchLemmaBoss
	{
		get; set;
	}

	/// <summary>
	/// Null until UpdateLanguage runs, and null afterwards too when no first-line language is set.
	/// </summary>
	public Charity.LemmaBoss Line1LemmaBoss
	{
		get; set;
	}

	/// <summary>
	/// Null until UpdateLanguage runs, and null afterwards too when no second-line language is set.
	/// </summary>
	public Charity.LemmaBoss Line2LemmaBoss
	{
		get; set;
	}

	/// <summary>
	/// The single search engine behind every search and browse method here. Each method overwrites
	/// its term, type, language, sort or filters before running, so any setting left by one call
	/// stays in force until another call replaces it.
	/// </summary>
	public Charity.SearchBoss LocalSearchBoss
	{
		get; set;
	}

	/// <summary>
	/// Loaded from the SymbolUseMono setting by UpdateSymbolPreferences, with false as the default.
	/// GetAdjustedSymbolIdentifier reads this flag through LWDataManager.LanguageManager rather
	/// than through this instance.
	/// </summary>
	public bool UseMonoFlag
	{
		get; set;
	}

	/// <summary>
	/// Loaded by UpdateSymbolPreferences, with HideWords as the default. UpdateLibraryList filters
	/// out explicit symbols under HideExplicit or HideWords, and mature senses only under
	/// HideWords.
	/// </summary>
	public MaturityFilterEnum MaturityFilter
	{
		get; set;
	}

	/// <summary>
	/// Always the same object as CurrentLemmaBoss.
	/// </summary>
	public Charity.LemmaBoss ActiveLemmaBoss
	{
		get
		{
			return CurrentLemmaBoss;
		}
	}

	/// <summary>
	/// When this is set, HasSymbolRecord, GetImage and GetImages forward to it and do not read the
	/// library files at all.
	/// </summary>
	internal ILanguageModelDelegate LanguageModelDelegate
	{
		get;
		set;
	}

	/// <summary>
	/// Used by GetLibrarySettings only when no SymbolLibrarySettings value is stored. Every entry
	/// carries the "0-" flag, so each listed library starts disabled, and once the flag is removed
	/// each key already begins with "Library:". If none of the opened libraries ends up enabled,
	/// UpdateLibraryList falls back to adding the whole "Library" family tag.
	/// </summary>
	private const string DefaultLibrarySettings = "0-Library:PCS\\Sexuality|" +
		"0-Library:PCS\\Country\\Australia|0-Library:PCS\\Country\\Austria|0-Library:PCS\\Country\\Brazil|" +
		"0-Library:PCS\\Country\\Canada|0-Library:PCS\\Country\\Chile|" +
		"0-Library:PCS\\Country\\Czech Republic|0-Library:PCS\\Country\\Denmark|0-Library:PCS\\Country\\Finland|0-Library:PCS\\Country\\France|" +
		"0-Library:PCS\\Country\\Germany|0-Library:PCS\\Country\\Hungary|0-Library:PCS\\Country\\India|0-Library:PCS\\Country\\Israel|" +
		"0-Library:PCS\\Country\\Italy|0-Library:PCS\\Country\\Japan|0-Library:PCS\\Country\\Mexico|" +
		"0-Library:PCS\\Country\\Netherlands|0-Library:PCS\\Country\\New Zealand|0-Library:PCS\\Country\\Poland|0-Library:PCS\\Country\\Scotland|" +
		"0-Library:PCS\\Country\\South Africa|0-Library:PCS\\Country\\Spain|0-Library:PCS\\Country\\Sweden|" +
		"0-Library:PCS\\Country\\UK|0-Library:PCS\\Country\\UK-Newcastle|0-Library:PCS\\Safeguard|" +
		"0-Library:Illustration\\Aphasia Cohort|" +
		"0-Library:Special\\Gadget Illustrations|" +
		"0-Library:Special\\System Symbols";

	/// <summary>
	/// Initialize the LanguageBoss object including the default language.
	/// </summary>
	public void Initialize (ISymbolFileProvider symbolFileProvider, ILanguageFileProvider languageFileProvider,
		string libraryExtension)
	{
		// Replaces the extension that the constructor set.
		LibraryExtension = libraryExtension;
		_languageFileProvider = languageFileProvider;
		// Both flags are set true here, so tags come from Tags.cbf and the whole language from
		// Language.cbf. The XML and per-store branches below run only if these values change.
		bool useBinary = true;
		bool useBinaryLanguage = true;

		// Existing providers for both search types are unregistered before this instance registers
		// itself for each one.
		SearchHelper.UnRegisterAvailableSearchProvider(PelteMex.Interfaces.SearchType.Symbol);
		SearchHelper.UnRegisterAvailableSearchProvider(PelteMex.Interfaces.SearchType.Vocabulary);
		SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, PelteMex.Interfaces.SearchType.Symbol, "Symbol Manager"));
		SearchHelper.RegisterAvailableSearchProvider(new SearchProvider(this, PelteMex.Interfaces.SearchType.Vocabulary, "Vocabulary Manager"));
		// Fresh stores and a fresh library list are created on every call.
		_symbolManagerList = new List<SymbolDataManager>();
		GlobalSymbolBoss = new Charity.SymbolBoss();
		GlobalSenseBoss = new Charity.SenseBoss();
		CurrentLemmaBoss = new Charity.LemmaBoss(CultureBoss.CurrentLanguage.ISOName, languageFileProvider);

		// Every store points at the other two, and the static Token slots point at all three, so
		// tokens loaded afterwards resolve their links through these shared stores.
		// IntegrateLanguageRecord swaps the Token slots for a while and then restores them to
		// these same objects.
		Charity.Token.LocalSenseBoss = GlobalSenseBoss;
		Charity.Token.LocalSymbolBoss = GlobalSymbolBoss;
		Charity.Token.LocalLemmaBoss = CurrentLemmaBoss;
		GlobalSymbolBoss.LocalSenseBoss = GlobalSenseBoss;
		GlobalSymbolBoss.LocalLemmaBoss = CurrentLemmaBoss;
		GlobalSenseBoss.LocalSymbolBoss = GlobalSymbolBoss;
		GlobalSenseBoss.LocalLemmaBoss = CurrentLemmaBoss;
		CurrentLemmaBoss.LocalSymbolBoss = GlobalSymbolBoss;
		CurrentLemmaBoss.LocalSenseBoss = GlobalSenseBoss;

		// The search boss searches symbol tokens and is wired to the same stores. Its search
		// language starts as the current language until UpdateLanguage changes it.
		LocalSearchBoss = new Charity.SearchBoss(Charity.TokenTypeEnum.Symbol);
		LocalSearchBoss.LocalSymbolBoss = GlobalSymbolBoss;
		LocalSearchBoss.LocalSenseBoss = GlobalSenseBoss;
		LocalSearchBoss.SearchLemmaBoss = CurrentLemmaBoss;
		LocalSearchBoss.SearchLanguage = CultureBoss.CurrentLanguage;

		if (useBinary) {
			Charity.TagBoss.Instance.LoadTagDefinitionsFromBinary("Tags.cbf", languageFileProvider);
		} else {
			Charity.TagBoss.Instance.LoadTagDefinitionsFromXML("Tags.xml", languageFileProvider);
		}

		// The version-1 minimum passed here reaches LoadLanguageFromBinary, which reads whatever
		// version the file header holds.
		if (useBinary && useBinaryLanguage) {
			LoadLanguageFromBinary("Language.cbf", languageFileProvider, 1);
		} else {
			string path1 = useBinary ? "Senses.cbf" : "Senses.xml";
			GlobalSenseBoss.LoadSenses(path1, languageFileProvider);

			string path2 = useBinary ? "Symbols.cbf" : "Symbols.xml";
			GlobalSymbolBoss.LoadSymbols(path2, languageFileProvider);

			string path3 = useBinary ? "Lemmas.cbf" : "Lemmas.xml";
			CurrentLemmaBoss.LoadLemmas(path3, languageFileProvider);
		}
		
		// The rest of loading runs only when the base language yielded at least one symbol. With
		// an empty store, no library files are opened, no changes are replayed and UpdateLanguage
		// is skipped, while UpdateSymbolPreferences still runs against the empty library list.
		if (GlobalSymbolBoss.SymbolCount > 0) {
			// Order matters here. Links are made two-way, libraries are opened, stock records are
			// merged and references are updated before saved changes are replayed, because the
			// replay looks senses and symbols up by ID in the merged stores. Custom records
			// follow, and UpdateLanguage comes last.
			GlobalSymbolBoss.ReciprocateSymbolToSenseLinks();
			CurrentLemmaBoss.ReciprocateLexemeToSenseLinks();

			LoadSymbolData(symbolFileProvider, libraryExtension);
			IntegrateStockSymbolData(languageFileProvider);
			GlobalSenseBoss.UpdateReferences();
			GlobalSymbolBoss.UpdateReferences();

			LoadLanguageChangesFromBinary("LanguageChanges.Data", languageFileProvider);
			IntegrateCustomSymbolData();
			UpdateLanguage();
		}

		// Reads the ordering, mono and maturity settings and rebuilds the library filter and
		// family sort. It needs the LocalSearchBoss created above.
		UpdateSymbolPreferences();
	}

	/// <summary>
	/// Writes an Int32 version, the current time as a string, and then the senses, symbols and
	/// lemmas in that order, which is the order LoadLanguageFromBinary reads them. File.Create
	/// overwrites any existing file.
	/// </summary>
	public void SaveLanguageToBinary(string languagePath, int version)
	{
		FileStream stream = File.Create(languagePath);
		BinaryWriter writer = new BinaryWriter(stream);

		writer.Write(version);
		writer.Write(System.DateTime.Now.ToString());

		GlobalSenseBoss.SaveSensesToBinary(writer, version);
		GlobalSymbolBoss.SaveSymbolsToBinary(writer, version);
		CurrentLemmaBoss.SaveLemmasToBinary(writer, version);

		writer.Close();
		stream.Close();
	}

	/// <summary>
	/// Reads the version and discards the timestamp string. From version 9 it also skips an Int64,
	/// then reads a counted list of library names that replaces _globalLibraryCompositeNameList.
	/// For an older file the list keeps its earlier contents, which are empty after construction.
	/// The three stores then read in the same order the save used.
	/// </summary>
	public void LoadLanguageFromBinary(string name, ILanguageFileProvider provider, int minimumVersion)
	{
		using (Stream stream = provider.OpenRead(name)) {
			using (BinaryReader reader = new BinaryReader(stream)) {
				int version = reader.ReadInt32();
				reader.ReadString();

				if (version >= 9) {
					reader.ReadInt64();
					int libCount = reader.ReadInt32();
					_globalLibraryCompositeNameList = new List<string>();

					for (int i = 0; i < libCount; i++) {
						_globalLibraryCompositeNameList.Add(reader.ReadString());
					}
				}

				GlobalSenseBoss.LoadSensesFromBinary(reader, 1);
				GlobalSymbolBoss.LoadSymbolsFromBinary(reader, 1);
				CurrentLemmaBoss.LoadLemmasFromBinary(reader, 1);
			}
		}
	}
	
	#region Manager methods
	/// <summary>
	/// Returns distinct family names in library order, with "Custom" moved to the front and
	/// "System" to the end. The saved SymbolOrderFamilies order ("@@@"-separated) then takes
	/// precedence for the names it lists. For example, families [System, Custom, Health] become
	/// [Custom, Health, System], and a setting of "Health" yields [Health, Custom, System].
	/// </summary>
	public List<string> GetFamilyList(bool includeReadOnly)
	{
		List<string> familyList = new List<string>();

		foreach (SymbolDataManager symbolManager in _symbolManagerList) {
			if (includeReadOnly || !symbolManager.IsReadOnly) {
				if (!familyList.Contains(symbolManager.FamilyName)) {
					familyList.Add(symbolManager.FamilyName);
				}
			}
		}
		// Remove followed by Insert moves the name to the front, so the list never holds it twice.
		if (familyList.Contains("Custom")) {
			familyList.Remove("Custom");
			familyList.Insert(0, "Custom");
		}
		if (familyList.Contains("System")) {
			familyList.Remove("System");
			familyList.Add("System");
		}

		List<string> resultList = new List<string>();
		string settings = LWDataManager.Settings.GetString("SymbolOrderFamilies");

		// Saved names that no longer match a family are ignored. Families missing from the setting
		// follow in their current order.
		if (!string.IsNullOrEmpty(settings)) {
			string[] bits = settings.Split(new string[]{ "@@@" }, StringSplitOptions.RemoveEmptyEntries);

			foreach (string bit in bits) {
				if (familyList.Contains(bit)) {
					resultList.Add(bit);
					familyList.Remove(bit);
				}
			}
		}
		foreach (string bit in familyList) {
			resultList.Add(bit);
		}
		return resultList;
	}

	/// <summary>
	/// Keeps the library order. Read-only libraries are left out unless includeReadOnly is true.
	/// </summary>
	public List<SymbolDataManager> GetLibraryList(bool includeReadOnly)
	{
		var resultList = new List<SymbolDataManager> ();

		foreach (var symbolManager in _symbolManagerList) {
			if (includeReadOnly || !symbolManager.IsReadOnly) {
				resultList.Add(symbolManager);
			}
		}
		return resultList;
	}

	/// <summary>
	/// The setting is a "|"-separated list of entries, each with an optional "0-" or "1-" flag. An
	/// entry without a flag counts as enabled. Each key is the name with "Library:" put in front
	/// unless it already starts with it, and the first occurrence of a key wins.
	/// </summary>
	public Dictionary<string, bool> GetLibrarySettings()
	{ 
		// Only a missing value (null) falls back to the defaults. A stored empty string splits
		// into no entries and gives an empty dictionary, so no library is enabled.
		string settings = LWDataManager.Settings.GetString("SymbolLibrarySettings", null);
		string[] bits = settings == null ? DefaultLibrarySettings.Split(new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries) : settings.Split(new string[]{ "|" }, StringSplitOptions.RemoveEmptyEntries);
		var resultList = new Dictionary<string, bool> ();

		foreach (string bit in bits) {
			// Traced examples: "1-Library:A" gives key "Library:A", enabled; "0-B" gives
			// "Library:B", disabled; "C" gives "Library:C", enabled. "2-X" does not match the flag
			// pattern, so it gives "Library:2-X", enabled.
			bool flagExists = System.Text.RegularExpressions.Regex.IsMatch(bit, "^[01]-");
			string key = flagExists ? bit.Substring(2) : bit;
			bool enabled = !flagExists || bit[0] == '1';
			string libraryKey = key.StartsWith("Library:") ? key : "Library:" + key;

			if (!resultList.ContainsKey(libraryKey)) {
				resultList.Add(libraryKey, enabled);
			}
		}
		return resultList;
	}

	/// <summary>
	/// Returns the first library in list order whose LibraryName equals the argument exactly, or
	/// null if none does.
	/// </summary>
	public SymbolDataManager GetLibrary(string libraryName)
	{
		foreach (SymbolDataManager symbolManager in _symbolManagerList) {
			if (symbolManager.LibraryName == libraryName) {
				return symbolManager;
			}
		}
		return null;
	}

	/// <summary>
	/// Writes libraries back in the format that GetLibrarySettings parses, with an explicit flag on
	/// every entry. For example, {"Library:A": true, "Library:B": false} becomes
	/// "1-Library:A|0-Library:B". An empty dictionary stores an empty string, which later reads as
	/// no libraries rather than the defaults.
	/// </summary>
	public void UpdateLibrarySettings(Dictionary<string, bool> libraryList, List<string> familyList, 
		Charity.TagCore formTagCore, Charity.TagCore genderTagCore, Charity.TagCore skinTagCore, Charity.TagCore ageTagCore)
	{ 
		StringBuilder builder = new StringBuilder();
		bool firstFlag = true;

		foreach (KeyValuePair<string, bool> pair in libraryList) {
			if (!firstFlag) {
				builder.Append("|");
			}
			builder.AppendFormat("{0}-{1}", pair.Value ? "1" : "0", pair.Key);
			firstFlag = false;
		}
		LWDataManager.Settings.SetString("SymbolLibrarySettings", builder.ToString());

		// A null familyList leaves the stored family order as it was.
		if (familyList != null) {
			string favoriteFamilies = string.Join("@@@", familyList.ToArray());
			LWDataManager.Settings.SetString("SymbolOrderFamilies", favoriteFamilies);
		}
		// A null tag core is stored as the "...:X" value, which UpdateSymbolPreferences treats as
		// no preference for that attribute.
		LWDataManager.Settings.SetString("SymbolOrderForm", formTagCore == null ? "Form:X" : formTagCore.GetCompositeName());
		LWDataManager.Settings.SetString("SymbolOrderGender", genderTagCore == null ? "Gender:X" : genderTagCore.GetCompositeName());
		LWDataManager.Settings.SetString("SymbolOrderSkin", skinTagCore == null ? "Skin:X" : skinTagCore.GetCompositeName());
		LWDataManager.Settings.SetString("SymbolOrderAge", ageTagCore == null ? "Age:X" : ageTagCore.GetCompositeName());
		// Settings are flushed before preferences are reapplied, so the filters are rebuilt from
		// the values just written.
		LWDataManager.Settings.Flush();
		UpdateSymbolPreferences();
	}

	/// <summary>
	/// Builds the tertiary sort list from four settings, each with a default composite name when
	/// unset, and drops any set to its "...:X" value. For example, with Form:X stored and the rest
	/// unset, the list is [Gender:Male, Skin:Light, Age:Child]. It then loads the mono and maturity
	/// settings and rebuilds the library filter.
	/// </summary>
	public void UpdateSymbolPreferences()
	{
		string s;
		var tagCoreList = new List<string>();

		s = LWDataManager.Settings.GetString("SymbolOrderForm", "Form:Person");
		if (s != "Form:X") {
			tagCoreList.Add(s);
		}

		s = LWDataManager.Settings.GetString("SymbolOrderGender", "Gender:Male");
		if (s != "Gender:X") {
			tagCoreList.Add(s);
		}

		s = LWDataManager.Settings.GetString("SymbolOrderSkin", "Skin:Light");
		if (s != "Skin:X") {
			tagCoreList.Add(s);
		}

		s = LWDataManager.Settings.GetString("SymbolOrderAge", "Age:Child");
		if (s != "Age:X") {
			tagCoreList.Add(s);
		}

		UseMonoFlag = LWDataManager.Settings.GetBoolean("SymbolUseMono", false);
		MaturityFilter = LWDataManager.Settings.GetEnum<MaturityFilterEnum> ("SymbolMaturityFilter", MaturityFilterEnum.HideWords);

		// The tertiary order must be set before UpdateLibraryList, whose ResetStandardSort
		// installs the family sort.
		LocalSearchBoss.TertiaryOrderList = tagCoreList;
		UpdateLibraryList();
	}
	
	/// <summary>
	/// Rebuilds the static media filter from scratch.
	/// </summary>
	public void UpdateLibraryList() { 
		LocalSearchBoss.StaticMediaFilter.ClearAll();

		var tagCoreList = new List<Charity.TagCore>();
		var libraryList = GetLibrarySettings();

		foreach (SymbolDataManager symbolManager in _symbolManagerList) {
			// Every library's tag cores get their Style set to the family name, whether or not the
			// library is enabled. A library passes the filter only when one of its composite names
			// appears as a key in the settings dictionary with a true value.
			foreach (string s in symbolManager.CompositeNameList) {
				Charity.TagCore tagCore = Charity.TagBoss.Instance.GetTagCore(s);

				if (tagCore == null) {
					tagCore = Charity.TagBoss.Instance.CreateTagCore(s);
				}
				tagCore.Style = symbolManager.FamilyName;

				if (libraryList.ContainsKey(s) && libraryList[s]) {
					// A tag core with children is added as a family tag, and a leaf is added as an
					// exact tag.
					if (tagCore.HasChildren) {
						LocalSearchBoss.StaticMediaFilter.AddFamilyTag(tagCore);
					} else {
						LocalSearchBoss.StaticMediaFilter.AddExactTag(tagCore);
					}
					tagCoreList.Add(tagCore);
				}
			}
		}
		// When no library is enabled, the top "Library" family tag is added instead, so the filter
		// is never left without a library tag.
		if (tagCoreList.Count == 0) {
			LocalSearchBoss.StaticMediaFilter.AddTag("Library", Charity.FilterTypeEnum.FamilyTag, Charity.FilterGrabEnum.New, Charity.TokenTypeEnum.Symbol, true, false);
		}
		// Explicit symbols are filtered out by the symbol tag, and under HideWords mature senses
		// are also filtered out by the sense tag.
		if (MaturityFilter == MaturityFilterEnum.HideExplicit || MaturityFilter == MaturityFilterEnum.HideWords) {
			LocalSearchBoss.StaticMediaFilter.AddTag("Warning:Explicit", Charity.FilterTypeEnum.ExactTag, Charity.FilterGrabEnum.New, Charity.TokenTypeEnum.Symbol, true, false);
		}
		if (MaturityFilter == MaturityFilterEnum.HideWords) {
			LocalSearchBoss.StaticMediaFilter.AddTag("Warning:Mature", Charity.FilterTypeEnum.ExactTag, Charity.FilterGrabEnum.New, Charity.TokenTypeEnum.Sense, true, false);
		}
		// The tokens are filtered against the new filter, and then the family sort is reset to the
		// current family order.
		LocalSearchBoss.FilterTokensStatically();
		ResetStandardSort();
	}

	/// <summary>
	/// Uses every family, including read-only ones. Methods that switch the search boss to a
	/// parteme or sense sort call this afterwards to restore the family sort.
	/// </summary>
	public void ResetStandardSort()
	{
		var familyList = GetFamilyList(true);

		LocalSearchBoss.SetStandardSort(familyList);
	}
	
	public void UpdateLanguage()
	{
		// Any current language other than en-US stops initialization with an exception.
		if (CultureBoss.CurrentLanguage.ISOName != "en-US") {
			throw new Exception("The program currently only supports en-US as primary language.");
		}

		var checkList = new List<Language>();

		checkList.Add(CultureBoss.CurrentLanguage);
		if (!checkList.Contains(CultureBoss.SearchLanguage)) {
			checkList.Add(CultureBoss.SearchLanguage);
		}
		if (CultureBoss.Line1Language != null && !checkList.Contains(CultureBoss.Line1Language)) {
			checkList.Add(CultureBoss.Line1Language);
		}
		if (CultureBoss.Line2Language != null && !checkList.Contains(CultureBoss.Line2Language)) {
			checkList.Add(CultureBoss.Line2Language);
		}

		// Ties the current language's lemma store to the one that Initialize loaded before that
		// language's preferences are read.
		CultureBoss.CurrentLanguage.LemmaBoss = CurrentLemmaBoss;

		CultureBoss.CurrentLanguage.LoadSymbolatePrefs();

		Language lang = CultureBoss.SearchLanguage;

		// A search language with its own senses clears the symbol search labels. Otherwise the
		// labels are rebuilt for its ISO name, unless they were already built for that name.
		if (lang.HasSenses) {
			GlobalSymbolBoss.SetSearchLabels(null, false, Charity.DictionaryStyleEnum.None);
		} else if (GlobalSymbolBoss.SearchISOLanguageName != lang.ISOName) {
			GlobalSymbolBoss.SetSearchLabels(lang.ISOName, false, Charity.DictionaryStyleEnum.Default);
		}

		// Lemma stores are loaded through the provider that Initialize kept, for the search
		// language and for each line language that is set.
		lang.LoadLemmaBoss(_languageFileProvider);

		lang.LoadSymbolatePrefs();

		if (CultureBoss.Line1Language != null) {
			CultureBoss.Line1Language.LoadLemmaBoss(_languageFileProvider);
		}

		if (CultureBoss.Line2Language != null) {
			CultureBoss.Line2Language.LoadLemmaBoss(_languageFileProvider);
		}

		// The properties mirror the languages' stores, and each line property is null when its
		// language is absent.
		CurrentLemmaBoss = CultureBoss.CurrentLanguage.LemmaBoss;
		SearchLemmaBoss = CultureBoss.SearchLanguage.LemmaBoss;
		Line1LemmaBoss = CultureBoss.Line1Language == null ? null : CultureBoss.Line1Language.LemmaBoss;
		Line2LemmaBoss = CultureBoss.Line2Language == null ? null : CultureBoss.Line2Language.LemmaBoss;

		// Keeps the search boss on the same language and lemma store as SearchLemmaBoss.
		LocalSearchBoss.SearchLanguage = CultureBoss.SearchLanguage;
		LocalSearchBoss.SearchLemmaBoss = CultureBoss.SearchLanguage.LemmaBoss;
	}

	/// <summary>
	/// Merges the "StockLanguage" record of each read-only library into the global stores, then
	/// sorts the lexemes and resolves placeholders in each store that IntegrateLanguageRecord
	/// marked. A record of another type under that name makes the explicit cast throw.
	/// </summary>
	public void IntegrateStockSymbolData (ILanguageFileProvider languageFileProvider)
	{ 
		foreach (SymbolDataManager symbolManager in _symbolManagerList) {
			if (symbolManager.SymbolFolder.IsReadOnly) {
				LanguageDataRecord languageRecord = (LanguageDataRecord)symbolManager.SymbolFolder.GetRecord("StockLanguage");
				
				if (languageRecord != null) {
					IntegrateLanguageRecord (languageFileProvider, languageRecord);
				}
			}
		}
		CurrentLemmaBoss.LexemeList.Sort();

		int t0 = Environment.TickCount;

		// Only stores that have HasPlaceholders set are resolved. The time taken, in tick-count
		// milliseconds, goes to the console.
		if (GlobalSymbolBoss.HasPlaceholders) {
			GlobalSymbolBoss.ResolvePlaceholders(true);
		}
		if ((GlobalSenseBoss.HasPlaceholders)) {
			GlobalSenseBoss.ResolvePlaceholders(true);
		}

		if (CurrentLemmaBoss.HasPlaceholders) {
			CurrentLemmaBoss.ResolvePlaceholders(true);
		}

		Console.WriteLine("Placeholder resolution: {0}", Environment.TickCount - t0);
	}

	/// <summary>
	/// For each writable library it loads the "Language" record, or else "CustomLanguage".
	/// Initialize runs this after the saved changes have been replayed.
	/// </summary>
	public void IntegrateCustomSymbolData()
	{ 
		foreach (SymbolDataManager symbolManager in _symbolManagerList) {
			if (!symbolManager.SymbolFolder.IsReadOnly) {
				CustomLanguageDataRecord languageRecord = (CustomLanguageDataRecord)symbolManager.SymbolFolder.GetRecord("Language");

				if (languageRecord == null) {
					languageRecord = (CustomLanguageDataRecord)symbolManager.SymbolFolder.GetRecord("CustomLanguage");
				}

				if (languageRecord != null) {
					languageRecord.LoadData();
				}
				// Recovery runs for every writable library, whether or not a language record was
				// found.
				symbolManager.TryRecoverFromCorruption();
			}
		}
	}

	/// <summary>
	/// Opens each library file that has the given extension, read-only files for Read and others
	/// for ReadWrite. Files whose folder does not load are not added to the list.
	/// </summary>
	private void LoadSymbolData (ISymbolFileProvider symbolFileProvider, string libraryExtension)
	{
		bool foundMyLibraryFlag = false;

		foreach (SymbolFileInfo fileInfo in symbolFileProvider.GetSymbolFiles (libraryExtension)) {
			SymbolDataManager symbolManager = new SymbolDataManager ();
			symbolManager.Open (fileInfo.Open (), fileInfo.IsReadOnly ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite);
			
			if (symbolManager.SymbolFolder != null) {
				// A writable library whose family is "User" is closed and its file is deleted
				// instead of being kept.
				if (!fileInfo.IsReadOnly && symbolManager.SymbolFolder.FamilyName == "User") {
					symbolManager.Close ();
					symbolFileProvider.Delete (fileInfo);
				} else {
					_symbolManagerList.Add (symbolManager);
					if (!symbolManager.SymbolFolder.IsReadOnly) {
						// Writable libraries are renamed after their file name through
						// UpdateUserLibrary.
						UpdateUserLibrary (symbolManager, fileInfo.Name);
					}

					// Compares the whole fileInfo.Name with "my symbols", ignoring case.
					if (fileInfo.Name.Equals ("my symbols", StringComparison.CurrentCultureIgnoreCase)) {
						foundMyLibraryFlag = true;
					}
				}
			}
		}

		// The default user library is created only when no such file was found and the provider
		// supports user symbols with a non-empty user folder.
		if (!foundMyLibraryFlag && symbolFileProvider.SupportsUserSymbols && !string.IsNullOrEmpty (symbolFileProvider.UserFolderPath)) {
			AddUserLibrary (symbolFileProvider);
		}
	}
	#endregion

	#region Loading

	/// <summary>
	/// A library counts as stock when each of its composite names equals or starts with one of the
	/// global names, and then nothing is loaded. For example, with globals ["Library:A"], the names
	/// ["Library:A\\B"] are stock and ["Library:C"] are not. A library with no composite names also
	/// counts as stock.
	/// </summary>
	public void IntegrateLanguageRecord (ILanguageFileProvider languageFileProvider, LanguageDataRecord languageRecord)
	{
		var compositeNameList = languageRecord.SymbolFolder.SymbolManager.CompositeNameList;
		bool stockFlag = true;

		foreach (var s in compositeNameList) {
			bool foundFlag = false;
			
			foreach (var globalS in _globalLibraryCompositeNameList) {
				if (globalS == s || s.StartsWith(globalS)) {
					foundFlag = true;
					break;
				}
			}
			
			if (!foundFlag) {
				stockFlag = false;
				break;
			}
		}
		if (stockFlag) {
			return;
		}

		// The record loads into temporary stores held in LanguageDataRecord's static slots. The
		// symbol and sense Token slots are cleared and the lemma slot points at the temporary
		// store, so tokens read here do not resolve into the global stores. The Token slots are
		// restored right after LoadData.
		LanguageDataRecord.LocalSymbolBoss = new Charity.SymbolBoss();
		LanguageDataRecord.LocalSenseBoss = new Charity.SenseBoss();
		LanguageDataRecord.LocalLemmaBoss = new Charity.LemmaBoss("en-US", languageFileProvider);

		Charity.Token.LocalSymbolBoss = null;
		Charity.Token.LocalSenseBoss = null;
		Charity.Token.LocalLemmaBoss = LanguageDataRecord.LocalLemmaBoss;

		languageRecord.LoadData();

		Charity.Token.LocalSymbolBoss = GlobalSymbolBoss;
		Charity.Token.LocalSenseBoss = GlobalSenseBoss;
		Charity.Token.LocalLemmaBoss = CurrentLemmaBoss;

		int t0 = Environment.TickCount;
		bool anyFlagged;

		// Senses unknown by ID are flagged and appended later. Known senses gain the symbols and
		// lexemes they lack, which are linked as the local objects and marked, and the sense
		// store's HasPlaceholders is set for the later resolve. They also gain any tags they do
		// not hold exactly.
		anyFlagged = false;
		foreach (Charity.Sense localSense in LanguageDataRecord.LocalSenseBoss) {
			Charity.Sense globalSense = GlobalSenseBoss.GetSense(localSense.ID);

			if (globalSense == null) {
				localSense.IsFlagged = true;
				anyFlagged = true;
			} else {
				if (localSense.SymbolCount > 0) {
					foreach (Charity.Symbol localSymbol in localSense.Symbols) {
						if (!globalSense.HasSymbolByID(localSymbol.ID)) {
							globalSense.AddSymbol(localSymbol, false);
							globalSense.IsMarked = true;
							GlobalSenseBoss.HasPlaceholders = true;
						}
					}
				}

				if (localSense.LexemeCount > 0) {
					foreach (Charity.Lexeme localLexeme in localSense.Lexemes) {
						if (!globalSense.HasLexemeByID(localLexeme.ID)) {
							globalSense.AddLexeme(localLexeme, false);
							globalSense.IsMarked = true;
							GlobalSenseBoss.HasPlaceholders = true;
						}
					}
				}

				if (localSense.HasTags) {
					foreach (Charity.Tag localTag in localSense.Tags) {
						if (!globalSense.HasExactTag(localTag)) {
							globalSense.AddTag(localTag);
						}
					}
				}
			}
		}
		// Flagged senses are appended in one pass and the list is sorted once, with each appended
		// sense marked and unflagged.
		if (anyFlagged) {
			foreach (Charity.Sense localSense in LanguageDataRecord.LocalSenseBoss) {
				if (localSense.IsFlagged) {
					GlobalSenseBoss.SenseList.Add(localSense);
					localSense.IsMarked = true;
					localSense.IsFlagged = false;
				}
			}
			GlobalSenseBoss.HasPlaceholders = true;
			GlobalSenseBoss.SenseList.Sort();
		}

		// Symbols merge the same way, by ID, with their missing senses and tags. Lexemes are not
		// merged at the symbol level.
		anyFlagged = false;
		foreach (Charity.Symbol localSymbol in LanguageDataRecord.LocalSymbolBoss) {
			Charity.Symbol globalSymbol = GlobalSymbolBoss.GetSymbol(localSymbol.ID);

			if (globalSymbol == null) {
				localSymbol.IsFlagged = true;
				anyFlagged = true;
			} else {
				if (localSymbol.SenseCount > 0) {
					foreach (Charity.Sense localSense in localSymbol.Senses) {
						if (!globalSymbol.HasSenseByID(localSense.ID)) {
							globalSymbol.AddSense(localSense, false);
							globalSymbol.IsMarked = true;
							GlobalSymbolBoss.HasPlaceholders = true;
						}
					}
				}

				if (localSymbol.HasTags) {
					foreach (Charity.Tag localTag in localSymbol.Tags) {
						if (!globalSymbol.HasExactTag(localTag)) {
							globalSymbol.AddTag(localTag);
						}
					}
				}
			}
		}
		if (anyFlagged) {
			foreach (Charity.Symbol localSymbol in LanguageDataRecord.LocalSymbolBoss) {
				if (localSymbol.IsFlagged) {
					GlobalSymbolBoss.SymbolList.Add(localSymbol);
					localSymbol.IsMarked = true;
					localSymbol.IsFlagged = false;
				}
			}
			GlobalSymbolBoss.HasPlaceholders = true;
			GlobalSymbolBoss.SymbolList.Sort();
		}
		// Doing this to correctly handle the DefaultLexeme
		var localPartemeList = LanguageDataRecord.LocalLemmaBoss.GetPartemeList();
		bool sortFlag = false;
		bool partemeFlag = false;

		// Partemes are matched on lemma and part of speech. Missing lexemes go into both the lemma
		// store and the matched parteme, and that parteme's lexemes are re-sorted only if
		// something was added.
		foreach (Charity.Parteme localParteme in localPartemeList) {
			Charity.Parteme globalParteme = CurrentLemmaBoss.GetExactParteme(localParteme.Lemma, localParteme.POS);

			if (globalParteme == null) {
				localParteme.IsFlagged = true;
				partemeFlag = true;
			} else if (localParteme.LexemeCount > 0) {
				bool changeFlag = false;

				foreach (Charity.Lexeme localLexeme in localParteme.Lexemes) {
					if (!globalParteme.HasLexemeByID(localLexeme.ID)) {
						CurrentLemmaBoss.AddExistingLexeme(localLexeme);
						globalParteme.AddLexeme(localLexeme);
						localLexeme.IsMarked = true;
						CurrentLemmaBoss.HasPlaceholders = true;
						changeFlag = true;
						sortFlag = true;
					}
				}
				if (changeFlag) {
					globalParteme.SortLexemes();
				}
			}
		}
		// Unmatched partemes are added whole, and each of their lexemes is registered with the
		// lemma store and marked.
		if (partemeFlag) {
			sortFlag = true;
			foreach (Charity.Parteme localParteme in localPartemeList) {
				if (localParteme.IsFlagged) {
					CurrentLemmaBoss.AddParteme(localParteme);
					localParteme.IsFlagged = false;
					if (localParteme.LexemeCount > 0) {
						foreach (Charity.Lexeme localLexeme in localParteme.Lexemes) {
							CurrentLemmaBoss.AddExistingLexeme(localLexeme);
							localLexeme.IsMarked = true;
						}
					}
				}
			}
			CurrentLemmaBoss.HasPlaceholders = true;
		}
		Console.WriteLine("Integrated {0}: {1} ({2} x {3} x {4})", languageRecord.SymbolFolder.LibraryName, Environment.TickCount - t0, LanguageDataRecord.LocalSymbolBoss.SymbolCount, LanguageDataRecord.LocalSenseBoss.SenseCount, LanguageDataRecord.LocalLemmaBoss.LexemeCount);
		
		// Clears the static slots. Objects already merged remain reachable through the global
		// stores.
		LanguageDataRecord.LocalSymbolBoss = null;
		LanguageDataRecord.LocalSenseBoss = null;
		LanguageDataRecord.LocalLemmaBoss = null;
	}

	#endregion

	#region User Libraries

	/// <summary>
	/// The library name is the file name without its extension, so a file named Trip (any
	/// extension) gets the composite name "Library:User\\Trip". When the folder already has that
	/// name, with a case-sensitive compare, nothing changes.
	/// </summary>
	public void UpdateUserLibrary (SymbolDataManager symbolManager, string path)
	{
		string name = Path.GetFileNameWithoutExtension (path);

		// Probably already loaded
		if (string.Compare (symbolManager.SymbolFolder.Name, name) == 0) {
			return;
		}
		symbolManager.SymbolFolder.LibraryName = name;
		symbolManager.SymbolFolder.CompositeNameList.Clear ();
		string fullName = string.Format ("Library:User\\{0}", name);
		symbolManager.SymbolFolder.CompositeNameList.Add (fullName);
		symbolManager.SymbolFolder.Rename (name);
	}

	/// <summary>
	/// Creates "My Symbols" with the current extension in the "Custom" family, which GetFamilyList
	/// places first.
	/// </summary>
	public SymbolDataManager AddUserLibrary (ISymbolFileProvider symbolFileProvider)
	{
		return AddUserLibrary (symbolFileProvider, "My Symbols" + LibraryExtension, "My Symbols", "Custom", "");
	}

	/// <summary>
	/// Creates a writable folder at version 1, stamped with the current time, whose single
	/// composite name is "Library:User\\&lt;libraryName&gt;". It creates a tag core for that name
	/// styled with the family, then attaches the folder under the root and appends the manager to
	/// the library list.
	/// </summary>
	public SymbolDataManager AddUserLibrary (ISymbolFileProvider symbolFileProvider, string fileName, string libraryName, string familyName, string description)
	{
		string fullFileName = Path.Combine (symbolFileProvider.UserFolderPath, fileName);
		SymbolDataManager symbolManager = new SymbolDataManager ();

		symbolManager.Open (fullFileName);
		SymbolDataFolder symbolFolder = new SymbolDataFolder (libraryName, false) {
			IsReadOnly = false,
			FamilyName = familyName,
			LibraryName = libraryName,
			LibraryVersion = 1,
			LibraryStamp = DateTime.Now.ToString (),
			LibraryDescription = description,
			CompositeNameList = new List<string> () { string.Format ("Library:User\\{0}", libraryName) },
		};
		Charity.TagBoss.Instance.CreateTagCore(symbolFolder.CompositeNameList [0]).Style = familyName;
		symbolManager.SymbolFolder = symbolFolder;
		// A fresh file may have no root folder yet, and one is created so that the new folder can
		// be attached.
		if (symbolManager.RootFolder == null) {
			symbolManager.RootFolder = new DataManager.DataFolder ();
		}
		symbolManager.RootFolder.Add (symbolFolder);
		_symbolManagerList.Add (symbolManager);
		return symbolManager;
	}

	/// <summary>
	/// An exact match on LibraryName. A null or empty name returns null without searching.
	/// </summary>
	public SymbolDataManager GetSymbolManager (string libraryName)
	{
		if (string.IsNullOrEmpty (libraryName)) {
			return null;
		}
		foreach (var symbolManager in _symbolManagerList) {
			if (string.CompareOrdinal (symbolManager.LibraryName, libraryName) == 0) {
				return symbolManager;
			}
		}
		return null;
	}

	public SymbolDataManager GetSymbolManagerFromSymbol (Charity.Symbol symbol)
	{
		return GetSymbolManagerFromSymbol (symbol.ID.ToString ());
	}

	/// <summary>
	/// Returns the first library in list order that holds a record for the cleaned identifier, or
	/// null.
	/// </summary>
	public SymbolDataManager GetSymbolManagerFromSymbol (string identifier)
	{
		identifier = CleanIdentifier (identifier);
		if (string.IsNullOrEmpty (identifier)) {
			return null;
		}

		foreach (var symbolManager in _symbolManagerList) {
			if (symbolManager.GetSymbolRecord (identifier) != null) {
				return symbolManager;
			}
		}
		return null;
	}
	#endregion

	#region Symbol queries

	public SymbolDataRecord GetSymbolRecord (Charity.Symbol symbol)
	{
		return GetSymbolRecord (symbol.ID.ToString ());
	}

	/// <summary>
	/// Cleans the identifier and returns the first matching record in library order, so when an ID
	/// exists in more than one library the earliest one wins.
	/// </summary>
	private SymbolDataRecord GetSymbolRecord (string identifier)
	{
		identifier = CleanIdentifier (identifier);
		if (string.IsNullOrEmpty (identifier)) {
			return null;
		}

		if (_symbolManagerList != null) {
			foreach (var symbolManager in _symbolManagerList) {
				var result = symbolManager.GetSymbolRecord (identifier);
				if (result != null) {
					return result;
				}
			}
		}
		return null;
	}

	public bool HasSymbolRecord (string identifier)
	{
		if (LanguageModelDelegate != null) {
			return LanguageModelDelegate.HasSymbolRecord (identifier);
		}

		if (GetSymbolRecord (identifier) != null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The mono marker is checked on the raw identifier before cleaning removes it. For a record
	/// with a mono image, a marked request shifts the index into the mono frames, so with
	/// MonoFrameOffset 3, index 0 reads stream 3. An index at or past AltStreamCount returns null.
	/// </summary>
	public IImage GetImage (string identifier, int index)
	{
		if (LanguageModelDelegate != null) {
			return LanguageModelDelegate.GetImage (identifier, index);
		}

		bool monoFlag = IdentifierHasMonoMarker (identifier);
		SymbolDataRecord symbolRecord = GetSymbolRecord (identifier);

		if (symbolRecord == null) {
			return null;
		}
		if (monoFlag && symbolRecord.HasMonoImage) {
			// This "adjusts" the index into the mono frames only
			index += symbolRecord.MonoFrameOffset;
		}
		if (symbolRecord.AltStreamCount <= index) {
			return null;
		}
		return symbolRecord.LoadImage(index);
	}

	public IImage GetImage (string identifier)
	{
		return GetImage (identifier, 0);
	}

	/// <summary>
	/// Returns null when there is no record or the record has no streams.
	/// </summary>
	public IImage[] GetImages (string identifier)
	{
		if (LanguageModelDelegate != null) {
			return LanguageModelDelegate.GetImages (identifier);
		}

		bool monoFlag = IdentifierHasMonoMarker (identifier);
		SymbolDataRecord symbolRecord = GetSymbolRecord (identifier);

		if (symbolRecord == null || symbolRecord.AltStreamCount == 0) {
			return null;
		}

		int count = symbolRecord.FrameCount;
		int offset = 0;

		// Frame range selection: without a mono image, all FrameCount frames from 0; with one, the
		// mono range for a marked identifier or the color frames from 0 otherwise. For example,
		// with ColorFrameCount 2, MonoFrameCount 2 and MonoFrameOffset 2, "12.BW" loads streams 2
		// and 3 and "12" loads streams 0 and 1.
		if (symbolRecord.HasMonoImage) {
			if (monoFlag) {
				count = symbolRecord.MonoFrameCount;
				offset = symbolRecord.MonoFrameOffset;
			} else {
				count = symbolRecord.ColorFrameCount;
				offset = 0;
			}
		}

		IImage[] imageList = new IImage[count];
		
		for (int i = 0; i < count; i++) {
			imageList[i] = symbolRecord.LoadImage(offset + i);
		}
		return imageList;
	}

	/// <summary>
	/// Copies the same frame range that GetImages picks into the given record. It returns false at
	/// the first stream that AddAltStream rejects with a negative result, and streams already added
	/// stay in the record.
	/// </summary>
	public bool AddImageStreamsToRecord(string identifier, DataManager.DataRecord record)
	{
		bool monoFlag = IdentifierHasMonoMarker (identifier);

		if (record == null) {
			return false;
		}
		SymbolDataRecord symbolRecord = GetSymbolRecord (identifier);
		if (symbolRecord == null || symbolRecord.AltStreamCount == 0) {
			return false;
		}

		int count = symbolRecord.FrameCount;
		int offset = 0;

		if (symbolRecord.HasMonoImage) {
			if (monoFlag) {
				count = symbolRecord.MonoFrameCount;
				offset = symbolRecord.MonoFrameOffset;
			} else {
				count = symbolRecord.ColorFrameCount;
				offset = 0;
			}
		}

		for (int i = 0; i < count; i++) {
			if (record.AddAltStream(symbolRecord.AltStreams[offset + i]) < 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns whether the identifier ends with the mono marker.
	/// </summary>
	public bool IdentifierHasMonoMarker(string identifier)
	{
		if (string.IsNullOrEmpty(identifier)) {
			return false;
		}
		return identifier.EndsWith(MonoMarker);
	}

	public string GetAdjustedIdentifier(Charity.Symbol symbol)
	{
		return GetAdjustedSymbolIdentifier(symbol.ID);
	}

	/// <summary>
	/// For example, ID 42 becomes "42.BW" when the global language manager has mono enabled, and
	/// "42" when it does not.
	/// </summary>
	public string GetAdjustedSymbolIdentifier(int symbolId)
	{
		if (LWDataManager.LanguageManager.UseMonoFlag) {
			return symbolId.ToString() + MonoMarker;
		} else {
			return symbolId.ToString();
		}
	}
	#endregion

	#region Serialization

	/// <summary>
	/// Libraries are closed before the changes file is written at version 11 under
	/// LWDataManager.UserPath, and CultureBoss is closed last.
	/// </summary>
	public void Close()
	{
		foreach (SymbolDataManager symbolManager in _symbolManagerList)
		{
			symbolManager.Close();
		}
		SaveLanguageChangesToBinary(Path.Combine(LWDataManager.UserPath, "LanguageChanges.Data"), 11);
		CultureBoss.Close();
	}

	public void Flush()
	{
		CultureBoss.FlushAll();
	}
	#endregion

	#region Binary save and load
	/// <summary>
	/// Layout: version; a count of editable tag cores and their names; change records for stock
	/// senses, changed symbols and custom senses. Each section ends with an Int32 0, so an ID of 0
	/// cannot start a record. Key-based tag output is turned off for the write and restored in
	/// finally.
	/// </summary>
	public void SaveLanguageChangesToBinary(string path, int version)
	{
		bool useKeys = Charity.TagBoss.UseKeysForBinary;
		Charity.TagBoss.UseKeysForBinary = false;
		string tempPath = path + ".tmp";
		FileStream stream = File.Create(tempPath);
		BinaryWriter writer = new BinaryWriter(stream);
		bool savedFlag = false;

		try {
			writer.Write(version);

			var tagCoreList = Charity.TagBoss.Instance.CategoryTagClass.GetTagCoreList();
			var editableTagCoreList = new List<Charity.TagCore>();

			foreach (Charity.TagCore tagCore in tagCoreList) {
				if (tagCore.IsEditable) {
					editableTagCoreList.Add(tagCore);
				}
			}

			writer.Write(editableTagCoreList.Count);
			foreach (Charity.TagCore tagCore in editableTagCoreList) {
				writer.Write(tagCore.GetCompositeName());
			}

			foreach (Charity.Sense sense in GlobalSenseBoss) {
				// For an outdated stock sense, it keeps the non-relation tags from the category
				// and generic classes and the editable lexemes, and writes a record only if one of
				// these is non-empty.
				if (sense.IsOutdated && !sense.IsEditable) {
					var tagList = new List<Charity.Tag>();

					foreach (Charity.Tag tag in 
						sense.GetTagListFromTagClass(Charity.TagBoss.Instance.CategoryTagClass)) {
						if (!(tag is Charity.RelationTag)) {
							tagList.Add(tag);
						}
					}
					foreach (Charity.Tag tag in 
						sense.GetTagListFromTagClass(Charity.TagBoss.Instance.GenericTagClass)) {
						if (!(tag is Charity.RelationTag)) {
							tagList.Add(tag);
						}
					}

					var lexemeList = new List<Charity.Lexeme>();

					if (sense.LexemeCount > 0) {
						foreach (Charity.Lexeme lexeme in sense.Lexemes) {
							if (lexeme.IsEditable) {
								lexemeList.Add(lexeme);
							}
						}
					}
					if (tagList.Count > 0 || lexemeList.Count > 0) {
						writer.Write(sense.ID);
						Charity.TagBoss.SaveTagsToBinary(writer, 11, tagList.ToArray());
						// The lexeme count is written as Int16, which matches the ReadInt16 on
						// load. Each lexeme is stored as its lemma and frequency.
						writer.Write((short)(lexemeList.Count));
						foreach (Charity.Lexeme lexeme in lexemeList) {
							writer.Write(lexeme.Lemma);
							writer.Write(lexeme.Frequency);
						}
					}
				}
			}
			writer.Write(0);

			foreach (Charity.Symbol symbol in GlobalSymbolBoss) {
				if (symbol.IsOutdated && !symbol.IsEditable) {
					var tagList = new List<Charity.Tag>();

					// Keeps only outdated label tags with a value other than empty or "<default>".
					foreach (Charity.Tag tag in symbol.GetTagListFromTagClass("Legacy:Label")) {
						if (tag.IsOutdated && !string.IsNullOrEmpty(tag.Value) && tag.Value != "<default>") {
							tagList.Add(tag);
						}
					}
					if (tagList.Count == 0) {
						// A symbol with nothing to save has IsOutdated cleared, so later saves
						// pass over it.
						symbol.IsOutdated = false;
					} else {
						writer.Write(symbol.ID);
						Charity.TagBoss.SaveTagsToBinary(writer, 11, tagList.ToArray());
					}
				}
			}
			writer.Write(0);

			foreach (Charity.Sense sense in GlobalSenseBoss) {
				if (sense.IsEditable) {
					// It must not be a placeholder.
					if (sense.DefaultSymbol == null || !sense.DefaultSymbol.IsEditable) {
						// Links are detached during each SaveToBinary call and restored after it.
						// The sense is written without its lexemes, each parteme without its
						// lexemes, and each lexeme without its senses, and the loader rebuilds
						// those links.
						Charity.Lexeme[] lexemeList = sense.Lexemes;

						sense.Lexemes = null;
						sense.SaveToBinary(writer, version);
						sense.Lexemes = lexemeList;
						writer.Write(sense.LexemeCount);
						// write out lexeme parteme and any sense pointers
						if (sense.LexemeCount > 0) {
							foreach (Charity.Lexeme lexeme in sense.Lexemes) {
								Charity.Parteme parteme = lexeme.ParentParteme;
								Charity.Lexeme[] lexemeList2 = parteme.Lexemes;

								parteme.Lexemes = null;
								parteme.SaveToBinary(writer, version);
								parteme.Lexemes = lexemeList2;

								Charity.Sense[] senseList = lexeme.Senses;

								lexeme.Senses = null;
								lexeme.SaveToBinary(writer, version);
								lexeme.Senses = senseList;
							}
						}
					}
				}
			}
			writer.Write(0);
			savedFlag = true;
		} catch (Exception ex) {
			// On any failure the message goes to the console and the temporary file is deleted
			// below, which leaves the previous changes file in place.
			Console.WriteLine("Language changes not saved: {0}", ex.Message);
		} finally {
			writer.Close();
			stream.Close();
			Charity.TagBoss.UseKeysForBinary = useKeys;
		}
		// The previous file is replaced only after a complete write.
		if (savedFlag) {
			File.Move(tempPath, path, true);
		} else {
			File.Delete(tempPath);
		}
	}

	/// <summary>
	/// Replays the file that SaveLanguageChangesToBinary writes, reading the sections in the same
	/// order. A missing file is not an error. Key-based tag input and rigorous tag checks are
	/// turned off for the read.
	/// </summary>
	public void LoadLanguageChangesFromBinary(string path, ILanguageFileProvider provider)
	{
		if (!provider.Exists(path)) {
			return;
		}

		bool useKeys = Charity.TagBoss.UseKeysForBinary;

		Charity.TagBoss.UseKeysForBinary = false;
		Charity.TagBoss.UseRigorousTagChecks = false;
		using (Stream stream = provider.OpenRead(path)) {
			using (BinaryReader reader = new BinaryReader(stream)) {
				try {
					int version = reader.ReadInt32();
					int editableTagCount;
					int tempID;

					// Take care of the newly created (completely editable) tags
					editableTagCount = reader.ReadInt32();
					// Editable tag cores are created if they are missing and then marked editable.
					for (int i = 0; i < editableTagCount; i++) {
						string compositeName = reader.ReadString();
						Charity.TagCore tagCore = Charity.TagBoss.Instance.GetTagCore(compositeName);

						if (tagCore == null) {
							tagCore = Charity.TagBoss.Instance.CreateTagCore(compositeName);
						}
						tagCore.IsEditable = true;
					}

					// Take care of the other changes now.
					tempID = reader.ReadInt32();
					// The whole record, the next ID included, is read before the sense is checked,
					// so records for senses no longer present are consumed and skipped and the
					// stream stays aligned.
					while (tempID != 0) {
						Charity.Sense sense = GlobalSenseBoss.GetSense(tempID);

						Charity.Tag[] tagList = Charity.TagBoss.Instance.LoadTagsFromBinary(reader, version);
						int lexemeCount = reader.ReadInt16();
						List<Charity.Lexeme> lexemeList = new List<Charity.Lexeme>();

						for (int j = 0; j < lexemeCount; j++) {
							Charity.Lexeme lexeme = new Charity.Lexeme(0);

							lexeme.SafetyLabel = reader.ReadString();
							lexeme.Frequency = reader.ReadInt32();
							lexemeList.Add(lexeme);
						}

						tempID = reader.ReadInt32();
						if (sense != null) {
							sense.IsOutdated = true;

							if (tagList != null) {
								foreach (Charity.Tag tag in tagList) {
									// Only tags whose core the sense lacks are added and
									// registered with that core.
									if (!sense.HasTagCore(tag.TagCore)) {
										sense.AddTag(tag);
										tag.TagCore.AddReference(sense, tag, false);
									}
								}
							}

							// The saved lexemes are recreated with the part of speech of the
							// sense's default lexeme, so they are applied only to a sense that
							// already has a lexeme. The temporary lexeme carries the saved lemma
							// in SafetyLabel.
							if (sense.LexemeCount > 0) {
								PartOfSpeech pos = sense.DefaultLexeme.ParentParteme.POS;

								foreach (Charity.Lexeme lexemeModel in lexemeList) {
									Charity.Lexeme lexeme = CurrentLemmaBoss.AddLexeme(lexemeModel.SafetyLabel, pos);

									lexeme.IsEditable = true;
									lexeme.IsOutdated = true;
									lexeme.Frequency = lexemeModel.Frequency;
									sense.AddLexeme(lexeme, true);
								}
							}
						}
					}

					tempID = reader.ReadInt32();
					while (tempID != 0) {
						Charity.Symbol symbol = GlobalSymbolBoss.GetSymbol(tempID);
						Charity.Tag[] tagList = Charity.TagBoss.Instance.LoadTagsFromBinary(reader, version);

						tempID = reader.ReadInt32();
						if (symbol != null) {
							symbol.IsOutdated = true;

							if (tagList != null && tagList.Length > 0) {
								foreach (Charity.Tag tag in tagList) {
									// Symbol tags are marked outdated and added without checking
									// for an existing tag, so the next save writes them again.
									tag.IsOutdated = true;

									symbol.AddTag(tag);
								}
							}
						}
					}

					// These guys are custom symbols.
					if (version >= 8) {
						tempID = reader.ReadInt32();
						while (tempID != 0) {
							// Steps back over the ID just read, because that ID is the start of
							// the sense record that LoadFromBinary reads.
							reader.BaseStream.Seek(-4, SeekOrigin.Current);
							Charity.Sense sense = new Charity.Sense (tempID);

							sense.LoadFromBinary(reader, version);
							sense.IsEditable = true;

							int lexemeCount = 1;

							// Files older than version 11 store one lexeme per custom sense.
							if (version >= 11) {
								lexemeCount = reader.ReadInt32();
							}

							bool senseFlag = false;

							if (sense.TagCount > 0) {
								senseFlag = true;
							}
							for (int ii = 0; ii < lexemeCount; ii++) {
								Charity.Parteme modelParteme = new Charity.Parteme(0);
								modelParteme.LoadFromBinary(reader, version);
								Charity.Lexeme modelLexeme = new Charity.Lexeme(0);
								modelLexeme.LoadFromBinary(reader, version);

								// A parteme not yet known is created from the model and its
								// default lexeme is used. A known parteme gets a new lexeme only
								// when the sense has symbols; otherwise that lexeme is dropped.
								// The sense is kept if it has tags or gained a lexeme.
								if (CurrentLemmaBoss.GetExactParteme(modelParteme) == null) {
									Charity.Parteme newParteme = CurrentLemmaBoss.AddPartemeFromModel(modelParteme);
									Charity.Lexeme newLexeme = newParteme.DefaultLexeme;

									newLexeme.Frequency = modelLexeme.Frequency;
									newLexeme.Flags = modelLexeme.Flags;
									newParteme.IsEditable = true;
									newLexeme.IsEditable = true;
									newLexeme.AddSense(sense, true);
									senseFlag = true;
								} else if (sense.SymbolCount > 0) {
									Charity.Lexeme newLexeme = CurrentLemmaBoss.AddLexeme(modelParteme.Word, modelParteme.POS);

									newLexeme.Frequency = modelLexeme.Frequency;
									newLexeme.Flags = modelLexeme.Flags;
									newLexeme.IsEditable = true;
									newLexeme.AddSense(sense, true);
									senseFlag = true;
								}
							}
							if (senseFlag) {
								// On an ID clash the sense takes the next custom ID. For example,
								// with HighestCustomID 5003, a clashing sense becomes 5004.
								if (GlobalSenseBoss.GetSense(sense.ID) != null) {
									sense.ID = GlobalSenseBoss.HighestCustomID + 1;
								}

								sense.AddReferences(Charity.TagReferenceType.Sense);
								GlobalSenseBoss.SenseList.Add(sense);
								// The sense's symbol links are replaced by the global symbols with
								// the same IDs, each linked back to it. IDs with no global symbol
								// are dropped, and when none remain the array is set to null.
								if (sense.SymbolCount > 0) {
									List<Charity.Symbol> symbolList = new List<Charity.Symbol>();

									foreach (Charity.Symbol symbol in sense.Symbols) {
										Charity.Symbol newSymbol = GlobalSymbolBoss.GetSymbol(symbol.ID);

										if (newSymbol != null) {
											symbolList.Add(newSymbol);
											newSymbol.AddSense(sense, false);
										}
									}
									if (symbolList.Count == 0) {
										sense.Symbols = null;
									} else {
										sense.Symbols = symbolList.ToArray();
									}
								}
							}
							tempID = reader.ReadInt32();
						}
					}
				} finally {
					Charity.TagBoss.UseKeysForBinary = useKeys;
				}
			}
		}
	}
	#endregion

	public TagRefType GetTagRefType ()
	{
		return TagRefType.SymbolTag;
	}

	public object GetRootDirectory ()
	{
		return Charity.TagBoss.Instance.GetTagCore("MJ");
	}

	#region New Search and Browse Methods

	/// <summary>
	/// The entry's search type falls back to the enum's default value when there is no override.
	/// Symbolate preferences are on only for the duration of this search.
	/// </summary>
	private void GetSymbolMatches (List<SearchResult> resultList, SearchEntry searchEntry)
	{ 
		LocalSearchBoss.LiteralSearchType = searchEntry.SearchTypeOverride.GetValueOrDefault ();
		LocalSearchBoss.LiteralSearchTerm = searchEntry.LiteralSearchTerm;
		LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);

		LocalSearchBoss.UseLowercaseSearch = searchEntry.UseLowercaseSearch;

		LocalSearchBoss.UseSymbolatePreferences = true;
		LocalSearchBoss.DoTokenSearch(Charity.SearchMethodEnum.SymbolsViaLemmas, true,
									  Charity.SearchSequenceEnum.TermThenSentence);
		LocalSearchBoss.UseSymbolatePreferences = false;

		// Results that the conversion cannot map come back as null and are skipped.
		foreach (Charity.SearchResult charityResult in LocalSearchBoss.ResultList) {
			SearchResult result = ConvertCharityResultToAtlasResult (charityResult, Charity.TokenTypeEnum.Symbol);

			if (result != null) {
				resultList.Add (result);
			}
		}
	}

	/// <summary>
	/// Searches for the term anywhere in labels, using the parteme sort. ResetStandardSort then
	/// restores the family sort for later searches, after this result list has already been built.
	/// </summary>
	public void GetPartemeMatches (List<SearchResult> resultList, SearchEntry searchEntry)
	{ 
		LocalSearchBoss.LiteralSearchType = Charity.SearchTypeEnum.LabelAnywhere;
		LocalSearchBoss.LiteralSearchTerm = searchEntry.LiteralSearchTerm;
		LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
		LocalSearchBoss.SetStandardPartemeSort ();
		LocalSearchBoss.DoTokenSearch(Charity.SearchMethodEnum.PartemesViaLemmas, true,
									  Charity.SearchSequenceEnum.TermOnly);
		ResetStandardSort ();
		foreach (Charity.SearchResult charityResult in LocalSearchBoss.ResultList) {
			SearchResult result = ConvertCharityResultToAtlasResult (charityResult, Charity.TokenTypeEnum.Parteme);

			if (result != null) {
				resultList.Add (result);
			}
		}
		AdjustPartemeResults (resultList);
	}

	/// <summary>
	/// Only the symbol search runs, and the match, score and compare delegates are not consulted.
	/// </summary>
	public void GetMatches(List<SearchResult> resultList, SearchEntry searchEntry, IsSearchMatchDelegate IsSearchMatch, ScoreTextDelegate ScoreText, Comparison<SearchResult> CompareResults)
	{ 
		GetSymbolMatches (resultList, searchEntry);
	}

	public void GetDirectories(List<SearchResult> resultList, object startDir, bool getReferences, bool recurseReferences, Comparison<SearchResult> CompareResults)
	{ 
		// A startDir that is not a tag core arrives as null, which GetFolderResults turns into the
		// category tag class.
		GetFolderResults (Charity.TokenTypeEnum.Symbol, resultList, startDir as Charity.TagCore, getReferences, recurseReferences);
	}

	/// <summary>
	/// Browses below the given tag core, or below the category class when it is null, and converts
	/// the results. Parteme browses also get their labels disambiguated.
	/// </summary>
	public void GetFolderResults(Charity.TokenTypeEnum tokenType, List<SearchResult> resultList,
		Charity.TagCore parentTagCore, bool getReferences, bool recurseReferences)
	{ 
		if (parentTagCore == null) {
			parentTagCore = Charity.TagBoss.Instance.CategoryTagClass;
		}
		LocalSearchBoss.DoTokenBrowse(parentTagCore, tokenType, getReferences, true, recurseReferences);
		foreach (Charity.SearchResult charityResult in LocalSearchBoss.ResultList) {
			SearchResult result = ConvertCharityResultToAtlasResult (charityResult, tokenType);

			if (result != null) {
				resultList.Add (result);
			}
		}
		if (tokenType == Charity.TokenTypeEnum.Parteme) {
			AdjustPartemeResults (resultList);
		}
	}

	/// <summary>
	/// For each run of adjacent results whose lexemes share a lemma (ordinal compare), it sets
	/// BestString to the lemma followed by the readable part of speech in parentheses. A lemma that
	/// appears alone keeps its original BestString, and a run is found only if its results are
	/// adjacent.
	/// </summary>
	private void AdjustPartemeResults (List<SearchResult> resultList)
	{ 
		for (int i = 0; i < resultList.Count - 1; i++) {
			Charity.Lexeme lexeme = resultList [i].ResultLexeme;

			if (lexeme != null && resultList [i + 1].ResultLexeme != null &&
				string.CompareOrdinal (lexeme.Lemma, resultList [i + 1].ResultLexeme.Lemma) == 0) {
				for (int j = i; j < resultList.Count; j++) {
					if (resultList [j].ResultLexeme == null || 
						string.CompareOrdinal (lexeme.Lemma, resultList [j].ResultLexeme.Lemma) != 0) {
						break;
					}
					resultList [j].BestString = string.Format ("{0} ({1})", lexeme.Lemma, 
						CultureBoss.GetReadablePartOfSpeech (resultList [j].ResultParteme.POS));
				}
			}
		}
	}

	/// <summary>
	/// Tag results take precedence: a category match becomes a Folder and any other tag becomes a
	/// Tag, with the composite name as the ID. A Null token type is inferred from the symbol and
	/// then the lexeme. Any other type yields null.
	/// </summary>
	private SearchResult ConvertCharityResultToAtlasResult (Charity.SearchResult charityResult, Charity.TokenTypeEnum tokenType)
	{ 
		SearchResult result = null;

		if (charityResult.LocalTag != null) {
			Charity.TagCore tagCore = charityResult.LocalTag.TagCore;

			if (charityResult.ResultOrigin == Charity.ResultOriginEnum.CurrentCategoryMatch) {
				result = new SearchResult (tagCore, SearchResultType.Folder);
			} else {
				result = new SearchResult (tagCore, SearchResultType.Tag);
			}
			result.ResultOrigin = ResultOriginEnum.CurrentTagMatch;
			result.BestString = charityResult.BestString;
			result.ID = tagCore.GetCompositeName();
		} else {
			if (tokenType == Charity.TokenTypeEnum.Null) {
				if (charityResult.LocalSymbol != null) {
					tokenType = Charity.TokenTypeEnum.Symbol;
				} else if (charityResult.LocalLexeme != null) {
					tokenType = Charity.TokenTypeEnum.Parteme;
				}
			}

			if (tokenType == Charity.TokenTypeEnum.Symbol) {
				result = new SearchResult (charityResult.LocalSymbol, SearchResultType.Symbol);
				result.ResultSense = charityResult.LocalSense;
				result.ResultLexeme = charityResult.LocalLexeme;
				result.ResultOrigin = ResultOriginEnum.ContentMatch;
				result.BestString = charityResult.BestString;
				result.ID = charityResult.LocalSymbol.ID.ToString();
				result.MatchScore = charityResult.MatchScore;
			} else if (tokenType == Charity.TokenTypeEnum.Parteme || tokenType == Charity.TokenTypeEnum.Lexeme) {
				result = new SearchResult (charityResult.LocalLexeme, SearchResultType.Vocabulary);
				result.ResultSense = charityResult.LocalSense;
				result.ResultLexeme = charityResult.LocalLexeme;
				result.ForceSymbol = charityResult.LocalSymbol;
				result.ResultOrigin = ResultOriginEnum.ContentMatch;
				result.BestString = charityResult.BestString;
				result.ID = charityResult.LocalLexeme.ID.ToString();
				result.MatchScore = charityResult.MatchScore;
			}
		}
		return result;
	}
	#endregion

	#region Old Search and Preference Methods

	/// <summary>
	/// An empty name clears the dynamic filter. Otherwise the library's composite names are added
	/// as family tags without clearing first, and the callers clear the filter after their search.
	/// Returns false when there is no search boss or the library is unknown.
	/// </summary>
	public bool SetDynamicLibraryFilter (string superLibraryName)
	{
		if (LocalSearchBoss == null) {
			return false;
		}
		if (string.IsNullOrEmpty (superLibraryName)) {
			LocalSearchBoss.DynamicMediaFilter.ClearAll ();
		} else { 
			SymbolDataManager symbolManager = GetLibrary (superLibraryName);

			if (symbolManager == null) {
				return false;
			}
			foreach (var tagCore in symbolManager.CompositeNameList) {
				LocalSearchBoss.DynamicMediaFilter.AddFamilyTag (tagCore);
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the first exact match, or null.
	/// </summary>
	public SymbolReference GetExactSymbolRef (string label)
	{
		// Returns single item
		var refList = GetExactSymbolRefList (label);

		if (refList == null || refList.Count == 0) {
			return null;
		}
		return refList [0];
	}

	/// <summary>
	/// Runs an exact-label symbol search and clears the dynamic filter afterwards. Returns null,
	/// not an empty list, when there is no search boss or nothing matches.
	/// </summary>
	public List<SymbolReference> GetExactSymbolRefList (string label)
	{
		// Returns all in the specified library list/pcs box
		var refList = new List<SymbolReference> ();
		
		if (LocalSearchBoss == null) {
			return null;
		}
		LocalSearchBoss.LiteralSearchTerm = label;
		LocalSearchBoss.LiteralSearchType = Charity.SearchTypeEnum.LabelExact;
		LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
		LocalSearchBoss.DoTokenSearch(Charity.SearchMethodEnum.SymbolsViaLemmas, false, Charity.SearchSequenceEnum.TermOnly);
		LocalSearchBoss.DynamicMediaFilter.ClearAll();
		if (LocalSearchBoss.ResultList.Count == 0) {
			return null;
		}
		foreach (Charity.SearchResult result in LocalSearchBoss.ResultList) {
			refList.Add(new SymbolReference(result.LocalSymbol, result.LocalSense, true));
		}
		return refList;
	}

	/// <summary>
	/// exactMatch picks LabelExact, and otherwise WordExact is used. An empty superLibraryName
	/// searches with no library restriction.
	/// </summary>
	public List<SymbolReference> GetSymbolRefListFromExactLabel(string label, bool exactMatch, string superLibraryName)
	{ 
		// Returns all exact matches in the specified superlibrary
		var refList = new List<SymbolReference>();

		if (!SetDynamicLibraryFilter(superLibraryName)) {
			return null;
		}
		LocalSearchBoss.LiteralSearchTerm = label;
		LocalSearchBoss.SetSearchLanguage(CultureBoss.EffectiveSearchLanguage);
		if (exactMatch) {
			LocalSearchBoss.LiteralSearchType = Charity.SearchTypeEnum.LabelExact;
		} else {
			LocalSearchBoss.LiteralSearchType = Charity.SearchTypeEnum.WordExact;
		}
		LocalSearchBoss.DoTokenSearch(Charity.SearchMethodEnum.SymbolsViaLemmas, false, Charity.SearchSequenceEnum.TermOnly);
		LocalSearchBoss.DynamicMediaFilter.ClearAll();
		if (LocalSearchBoss.ResultList.Count == 0) {
			return null;
		}
		foreach (Charity.SearchResult result in LocalSearchBoss.ResultList) {
			refList.Add(new SymbolReference(result.LocalSymbol, result.LocalSense, true));
		}
		return refList;
	}

	/// <summary>
	/// A name containing ":" is treated as a composite name. Otherwise it is looked up as a
	/// descendant of the generic class and then of the category class. Returns null when no tag or
	/// no symbol is found, or when the library is unknown.
	/// </summary>
	public List<Charity.Symbol> GetSymbolListFromTag(string tagName, string superLibraryName)
	{ 
		if (!SetDynamicLibraryFilter(superLibraryName)) {
			return null;
		}

		Charity.TagCore tagCore = null;

		if (tagName.Contains(":")) {
			tagCore = Charity.TagBoss.Instance.GetTagCore(tagName);
		}
		else {
			tagCore = Charity.TagBoss.Instance.GenericTagClass.GetDescendant(tagName);
			if (tagCore == null) {
				tagCore =  Charity.TagBoss.Instance.CategoryTagClass.GetDescendant(tagName);
			}
		}
		if (tagCore == null) {
			return null;
		}
		LocalSearchBoss.DoTokenBrowse(tagCore, Charity.TokenTypeEnum.Symbol, true, false, true);
		LocalSearchBoss.DynamicMediaFilter.ClearAll();

		if (LocalSearchBoss.ResultList.Count == 0) {
			return null;
		}

		var symbolList = new List<Charity.Symbol> ();

		foreach(Charity.SearchResult result in LocalSearchBoss.ResultList) {
			symbolList.Add(result.LocalSymbol);
		}
		return symbolList;
	}

	/// <summary>
	/// Resolves the tag the same way as GetSymbolListFromTag but returns an empty list rather than
	/// null. The sense sort applies for this browse only, and only parteme results are kept.
	/// </summary>
	public List<Charity.Parteme> GetPartemeListFromTag(string tagName)
	{
		var partemeList = new List<Charity.Parteme>();
		Charity.TagCore tagCore = null;

		if (tagName.Contains(":")) {
			tagCore = Charity.TagBoss.Instance.GetTagCore(tagName);
		} else {
			tagCore = Charity.TagBoss.Instance.GenericTagClass?.GetDescendant(tagName);
			if (tagCore == null) {
				tagCore =  Charity.TagBoss.Instance.CategoryTagClass?.GetDescendant(tagName);
			}
		}
		if (tagCore == null || LocalSearchBoss == null) {
			return partemeList;
		}
		LocalSearchBoss.SetStandardSenseSort();
		LocalSearchBoss.DoTokenBrowse(tagCore, Charity.TokenTypeEnum.Parteme, true, false, true);
		ResetStandardSort();
		foreach (Charity.SearchResult result in LocalSearchBoss.ResultList) {
			if (result.LocalLexeme != null && result.LocalLexeme is Charity.Parteme) {
				partemeList.Add(result.LocalLexeme as Charity.Parteme);
			}
		}
		return partemeList;
	}

	/// <summary>
	/// The steps run in this order, and a "::" found after the first character returns the
	/// remainder at once. Traces: "lib::12.BW" becomes "12.BW" with its marker kept; "SYM:12.BW"
	/// becomes "12"; "::12" stays as it is, because the index is 0.
	/// </summary>
	public static string CleanIdentifier(string identifier)
	{
		if (string.IsNullOrEmpty(identifier)) {
			return identifier;
		}
		int colonIndex = identifier.IndexOf("::");

		if (colonIndex > 0) {
			return identifier.Substring(colonIndex + 2);
		}
		if (identifier.EndsWith(MonoMarker)) {
			identifier = identifier.Substring (0, identifier.Length - MonoMarker.Length);
		}
		if (identifier.StartsWith("SYM:")) {
			return identifier.Substring(4);
		}
		return identifier;
	}

	public Charity.Symbol GetSymbol(string identifier)
	{
		// Clean first!!!
		identifier = LanguageBoss.CleanIdentifier(identifier);
		// Only strings that the parser accepts as positive integers are converted, and anything
		// else returns null.
		if (PelteMex.Prediction.Parser.Instance.IsPositiveInteger(identifier)) {
			int id = Convert.ToInt32(identifier);

			return GlobalSymbolBoss?.GetSymbol(id);
		}
		return null;
	}

	public Charity.Sense GetSense(string identifier)
	{
		// Convert.ToInt32 turns null into 0 and throws on text that is not a number.
		int id = Convert.ToInt32(identifier);

		return GlobalSenseBoss.GetSense(id);
	}

	public Charity.Lexeme GetLexeme(string identifier)
	{
		// Convert.ToInt32 turns null into 0 and throws on text that is not a number.
		int id = Convert.ToInt32(identifier);

		return CurrentLemmaBoss.GetLexeme(id);
	}

	public SymbolReference GetSymbolRef(string identifier)
	{
		return new SymbolReference(identifier);
	}

	/// <summary>
	/// Prefers the display name of the library that holds the symbol's record, then the symbol's
	/// Library tag named relative to its tag class, and finally an empty string.
	/// </summary>
	public string GetLibraryName(Charity.Symbol symbol)
	{
		if (symbol == null) {
			return "";
		}
		
		SymbolDataRecord record = GetSymbolRecord(symbol);

		if (record != null) {
			return record.DataManager.DisplayName;
		}

		Charity.Tag libraryTag = symbol.GetTagFromTagClass("Library");
		
		if (libraryTag != null) {
			return libraryTag.TagCore.GetCompositeName((Charity.TagCore) libraryTag.TagCore.TagClass);
		}
		return "";
	}

	public bool HasSearchSenses()
	{
		if (CultureBoss.SearchLanguage.HasSenses) {
			return true;
		}
		return false;
	}

	public bool HasLine1Senses()
	{
		if (CultureBoss.Line1Language == null) {
			return false;
		}

		if (CultureBoss.Line1Language.HasSenses) {
			return true;
		}
		return false;
	}

	public bool HasLine2Senses()
	{
		if (CultureBoss.Line2Language == null) {
			return false;
		}

		if (CultureBoss.Line2Language.HasSenses) {
			return true;
		}
		return false;
	}

	public bool HasSearchInflector()
	{
		if (CultureBoss.SearchLanguage.HasInflector) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes the next custom sense ID and marks the sense editable and viable.
	/// </summary>
	public Charity.Sense AddSimpleSense (string safetyLabel)
	{
		Charity.Sense sense = new Charity.Sense(GlobalSenseBoss.HighestCustomID + 1);

		GlobalSenseBoss.AddSense(sense);
		sense.SafetyLabel = safetyLabel;
		sense.IsEditable = sense.IsViable = true;
		return sense;
	}

	/// <summary>
	/// Builds a model with frequency 1 and the single tag "Generic:Custom", so AddParteme gives the
	/// new sense that tag.
	/// </summary>
	public Charity.Parteme AddSimpleParteme (string lemma, PartOfSpeech pos)
	{
		Charity.Parteme modelParteme = new Charity.Parteme(0);

		modelParteme.Word = lemma;
		modelParteme.POS = pos;
		modelParteme.Frequency = 1;
		modelParteme.Tags = new Charity.Tag[1];
		modelParteme.Tags[0] = Charity.TagBoss.Instance.GetTagCore("Generic:Custom");
		return AddParteme (modelParteme);
	}

	/// <summary>
	/// Creates the parteme from the model and makes its default lexeme editable. It links a new
	/// custom sense labeled with the word and gives that sense the model's tags, each registered
	/// with its core. A null model returns null.
	/// </summary>
	public Charity.Parteme AddParteme (Charity.Parteme modelParteme)
	{
		if (modelParteme == null) {
			return null;
		}
		Charity.Parteme parteme = CurrentLemmaBoss.AddPartemeFromModel(modelParteme);
		Charity.Lexeme lexeme = parteme.DefaultLexeme;

		lexeme.IsEditable = parteme.IsEditable = true;
		Charity.Sense sense = new Charity.Sense (GlobalSenseBoss.HighestCustomID + 1);
		GlobalSenseBoss.AddSense(sense);
		sense.SafetyLabel = parteme.Word;
		sense.IsEditable = sense.IsViable = true;
		lexeme.AddSense(sense, true);

		sense.Tags = modelParteme.Tags;
		foreach (Charity.Tag tag in sense.Tags) {
			tag.TagCore.AddReference(sense, tag, true);
		}
		return parteme;
	}

	public Charity.Symbol AddBasicSymbol (string safetyLabel)
	{
		// Normally the next custom ID. When the last symbol in the list is editable, its ID plus
		// one is used instead, so a last editable 9005 gives 9006. The list must hold at least one
		// symbol.
		int symbolID = GlobalSymbolBoss.HighestCustomID + 1;
		Charity.Symbol lastSymbol = GlobalSymbolBoss.SymbolList [GlobalSymbolBoss.SymbolCount - 1];

		if(lastSymbol != null && lastSymbol.IsEditable) {
			symbolID = lastSymbol.ID + 1;
		}

		Charity.Symbol symbol = new Charity.Symbol(symbolID);
		symbol.SafetyLabel = safetyLabel;
		symbol.IsEditable = true;
		GlobalSymbolBoss.AddSymbol(symbol);

		Charity.Sense sense = new Charity.Sense(GlobalSenseBoss.HighestCustomID + 1);
		GlobalSenseBoss.AddSense(sense);
		sense.SafetyLabel = safetyLabel;
		sense.IsEditable = sense.IsViable = true;
		symbol.AddSense(sense, true);
		return symbol;
	}
	
	/// <summary>
	/// The first label names the symbol and its sense, so labelList must not be empty and
	/// Line1Language must be set.
	/// </summary>
	public Charity.Symbol AddSymbol (List<string> labelList, List<Charity.TagCore> tagCoreList, PartOfSpeech pos)
	{
		Charity.Symbol symbol = AddBasicSymbol(labelList [0]);
		Charity.Sense sense = symbol.DefaultSense;

		// When the first-line language has senses, each label becomes an editable lexeme with
		// frequency 10 on the sense. A parteme holding only that lexeme becomes editable, and
		// every parteme's frequency grows by 10. Otherwise the labels are joined with "@@@" and
		// stored as labels for the line language, and as search labels too when it is the search
		// language.
		if (CultureBoss.Line1Language.HasSenses) {
			foreach (string v in labelList) {
				Charity.Lexeme lexeme = CurrentLemmaBoss.AddLexeme(v, pos);

				lexeme.IsEditable = true;
				lexeme.IsViable = true;
				lexeme.Frequency = 10;
				sense.AddLexeme(lexeme, true);
				if (lexeme.ParentParteme.LexemeCount == 1) {
					lexeme.ParentParteme.IsEditable = true;
				}
				lexeme.ParentParteme.IsViable = true;
				lexeme.ParentParteme.Frequency += lexeme.Frequency;
			}
		} else {
			string labels = string.Join ("@@@", labelList.ToArray ());
			symbol.SetLabels(labels, CultureBoss.Line1Language.ISOName);
			if (CultureBoss.Line1Language == CultureBoss.SearchLanguage) {
				symbol.SetSearchLabels (CultureBoss.SearchLanguage.ISOName, false);
			}
		}
		// The tags go on the default sense and are registered as sense references.
		if (tagCoreList != null) {
			foreach (var tagCore in tagCoreList) {
				sense.AddTag(tagCore);
				tagCore.AddReference(Charity.TagReferenceType.Sense, sense, tagCore, false);
			}
		}
		return symbol;
	}

	/// <summary>
	/// Adds a symbol tagged with the library's first composite name, and stores the image as frame
	/// 0 in a new record keyed by the symbol ID.
	/// </summary>
	public Charity.Symbol AddSymbol (SymbolDataManager symbolManager, IImage image, List<string> labelList, 
		List<Charity.TagCore> tagCoreList, PartOfSpeech pos)
	{
		Charity.Symbol symbol = AddSymbol(labelList, tagCoreList, pos);

		Charity.TagCore tagCore = Charity.TagBoss.Instance.GetTagCore(symbolManager.CompositeNameList [0]);
	
		if (tagCore !=null) {
			symbol.AddTag(tagCore);
		}
		SymbolDataRecord symbolRecord = new SymbolDataRecord(symbol.ID.ToString());

		symbolRecord.Width = image.Width;
		symbolRecord.Height = image.Height;
		symbolRecord.MonoFrameCount = 0;
		symbolManager.SymbolFolder.Add(symbolRecord);
		symbolManager.SymbolFolder.IsOutdated = true;
		symbolRecord.SaveImage(image, 0);
		return symbol;
	}

	/// <summary>
	/// Each item in rawImageList is an IImage or a file. Element 0 decides the record's size and
	/// type, and only element 0 adds the record to the folder, so the record is added only when
	/// element 0 is one of these kinds.
	/// </summary>
	public Charity.Symbol AddSymbol (SymbolDataManager symbolManager, 
		List<string> labelList, List<Charity.TagCore> genericTagCoreList, List<Charity.TagCore> categoryTagCoreList, List<object> rawImageList, PartOfSpeech pos)
	{
		Charity.Symbol symbol = AddSymbol(labelList, categoryTagCoreList, pos);
		Charity.Sense sense = symbol.DefaultSense;
		
		if (genericTagCoreList != null) {
			foreach (Charity.TagCore genericTagCore in genericTagCoreList) {
				sense.AddTag(genericTagCore);
				genericTagCore.AddReference(Charity.TagReferenceType.Sense, sense, genericTagCore, false);
			}
		}

		Charity.TagCore tagCore = Charity.TagBoss.Instance.GetTagCore(symbolManager.CompositeNameList [0]);
	
		if (tagCore != null) {
			symbol.AddTag(tagCore);
		}
		symbolManager.SymbolFolder.IsOutdated = true;

		SymbolDataRecord symbolRecord = new SymbolDataRecord(symbol.ID.ToString());

		for (int i = 0; i < rawImageList.Count; i++) {
			object rawImage = rawImageList [i];
			
			if (rawImage is IImage) {
				IImage image = rawImage as IImage;

				if (i == 0) {
					symbolRecord.Width = image.Width;
					symbolRecord.Height = image.Height;
					symbolRecord.MonoFrameCount = 0;
					symbolManager.SymbolFolder.Add(symbolRecord);
				}
				symbolRecord.SaveImage(image, i);
			} else if (rawImage is System.IO.FileSystemInfo) {
				string theFileName = (rawImage as System.IO.FileSystemInfo).FullName;
				string extension = Path.GetExtension(theFileName).Substring(1).ToLower();

				if (i == 0) {
					if (extension == "wmf") {
						symbolRecord.SymbolType = SymbolImageType.WMF;
					} else if (extension == "emf") {
						symbolRecord.SymbolType = SymbolImageType.EMF;
					} else if (extension == "png") {
						symbolRecord.SymbolType = SymbolImageType.PNG;
					} else if (extension == "jpg" || extension == "jpeg") {
						symbolRecord.SymbolType = SymbolImageType.JPG;
					} else if (extension == "gif") {
						symbolRecord.SymbolType = SymbolImageType.GIF;
					} else if (extension.StartsWith("gif")) {
						// Only handles one sequence for now
						symbolRecord.SymbolType = SymbolImageType.PNG;
						// Removes an "@frame" suffix and keeps "gif". For example, "a.gif@2" has
						// the extension "gif@2", five characters, so two are cut and the name
						// becomes "a.gif".
						theFileName = theFileName.Substring(0, theFileName.Length - extension.Length + 3);
					} else {
						symbolRecord.SymbolType = SymbolImageType.Unknown;
					}

					IImage image = ImageFactory.LoadFromFile(theFileName);

					symbolRecord.Width = image.Width;
					symbolRecord.Height = image.Height;
					symbolRecord.MonoFrameCount = 0;
					image.Dispose();
					symbolManager.SymbolFolder.Add(symbolRecord);
				}
				// A "gif@N" file saves frame N of the GIF. Element 0's name was already trimmed
				// above, so only later elements are trimmed here. Any other file is saved by path.
				if (extension.StartsWith("gif@")) {
					int frame = Convert.ToInt32(extension.Substring(4));

					if (i != 0) {
						theFileName = theFileName.Substring(0, theFileName.Length - extension.Length + 3);
					}
					IImage image = ImageFactory.LoadFromGifFile(theFileName, frame);
					symbolRecord.SaveImage(image, i);
					image.Dispose();
				} else {
					symbolRecord.SaveImage(theFileName, i);
				}
			}
		}
		return symbol;
	}
	#endregion
}
}
