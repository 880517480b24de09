/*
 * Opens a lightweight data manager with in-memory settings and a file provider that finds nothing,
 * then adds symbols and partemes through LanguageBoss and checks exact, tag, paraphrase and
 * service searches. Each test gets a new instance, but LWDataManager, CultureBoss and
 * TagBoss.Instance are reached statically, so tags created in one test may still exist in another.
 * Tests call UpdateSymbolPreferences after changing symbols or settings and before querying.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Charity;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Symbols;
using Xunit;

namespace Program.Tests.PelteMex
{
    /// <summary>
    /// The symbol and word searches of LanguageBoss, on a lexicon built through the program's own
    /// Add paths after LWDataManager.OpenLite (the lexicon files themselves cannot be read here).
    /// </summary>
    public class CharitySearchTests
    {
        /// <summary>
        /// Settings that tests set by writing Values directly. SettingChanged is never raised here.
        /// </summary>
        private sealed class MemorySettings : IUserSettingsProvider
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new WeakMessageSource<UserSettingsChangedMessage>();
            public bool TryGetSetting(string name, out string value) => Values.TryGetValue(name, out value);
            public void SetSetting(string name, string value) => Values[name] = value;
        }

        /// <summary>
        /// Every Exists check fails and every read throws, so no lexicon or tag file can load.
        /// </summary>
        private sealed class NoLanguageFiles : ILanguageFileProvider
        {
            public bool Exists(string path) => false;
            public Stream OpenRead(string path) => throw new FileNotFoundException(path);
        }

        private readonly MemorySettings _settings = new MemorySettings();
        private readonly LanguageBoss _languageBoss;

        public CharitySearchTests()
        {
            LWDataManager.OpenLite(null, _settings, null);
            CultureBoss.SetCapabilities(new NoLanguageFiles(), Path.GetTempPath());
            // The language manager is taken from the static data manager after OpenLite.
            _languageBoss = LWDataManager.LanguageManager;
            // The tag definitions cannot be read here; everything Initialize set up before that
            // stays, as in a real start without readable data.
            Assert.Throws<NotSupportedException>(() => _languageBoss.Initialize(null, new NoLanguageFiles(), ".library"));
            // Added after the failed Initialize, so later searches run with this symbol present.
            _languageBoss.GlobalSymbolBoss.AddSymbol(new Symbol(1));
        }

        /// <summary>
        /// Adds a custom symbol in a library, as LanguageBoss's library overloads of AddSymbol do.
        /// </summary>
        private Symbol AddDog(params TagCore[] categories)
        {
            // Every call makes a new symbol carrying both "dog" and "puppy", so repeated calls
            // give separate symbols with the same words.
            Symbol symbol = _languageBoss.AddSymbol(new List<string> { "dog", "puppy" }, categories.ToList(), PartOfSpeech.Noun);
            // The library tag places the symbol among the user's custom symbols.
            symbol.AddTag(TagBoss.Instance.CreateTagCore("Library:User\\My Symbols"));
            return symbol;
        }

        [Fact]
        public void ExactWordLookUp_FindsTheSymbolsOfTheWordPreferredTagFirstAndHidesExplicitOnes()
        {
            Symbol plain = AddDog();
            Symbol male = AddDog();
            male.AddTag(TagBoss.Instance.CreateTagCore("Gender:Male"));
            Symbol explicitDog = AddDog();
            explicitDog.AddTag(TagBoss.Instance.CreateTagCore("Warning:Explicit"));
            _languageBoss.UpdateSymbolPreferences();

            List<SymbolReference> refs = _languageBoss.GetExactSymbolRefList("puppy");

            // Three symbols share "puppy". The explicit one is left out under the default
            // settings, and the one tagged male comes before the plain one.
            Assert.Equal(new[] { "SYM:" + male.ID, "SYM:" + plain.ID }, refs.Select(r => r.Identifier));
            // A word with no exact entry gives null, not an empty list.
            Assert.Null(_languageBoss.GetExactSymbolRefList("pup"));
        }

        [Theory]
        [InlineData("AllowAll", true)]
        [InlineData("HideExplicit", false)]
        [InlineData("HideAll", false)]
        public void MaturityFilter_DecidesWhetherExplicitSymbolsAreFound(string filter, bool found)
        {
            Symbol explicitDog = AddDog();
            explicitDog.AddTag(TagBoss.Instance.CreateTagCore("Warning:Explicit"));
            _settings.Values["SymbolMaturityFilter"] = filter;
            _languageBoss.UpdateSymbolPreferences();

            // Only AllowAll lets the explicit symbol be found. For the other filters the lookup
            // gives null.
            Assert.Equal(found, _languageBoss.GetExactSymbolRefList("dog") != null);
        }

        [Fact]
        public void SavedLibrarySettings_KeepTheKeysTheyWereSavedWith()
        {
            // Entries are separated by "|", and each is a 1 or 0, a dash, then the library key
            // with its backslash kept.
            _settings.Values["SymbolLibrarySettings"] = "1-Library:PCS|0-Library:PCS\\Sexuality";

            Dictionary<string, bool> settings = _languageBoss.GetLibrarySettings();

            Assert.Equal(new[] { "Library:PCS", "Library:PCS\\Sexuality" }, settings.Keys);
            // The order of the keys and flags follows the saved string: 1 becomes true and 0
            // becomes false.
            Assert.Equal(new[] { true, false }, settings.Values);
        }

        [Fact]
        public void SymbolsFromTag_TakesTheTagAndEveryTagBelowIt()
        {
            // The GUID suffix keeps this category apart from tags left over in the shared TagBoss.
            string zoo = "Category:Zoo" + Guid.NewGuid().ToString("N");
            Symbol pet = AddDog(TagBoss.Instance.CreateTagCore(zoo + "\\Pets"));
            Symbol wild = AddDog(TagBoss.Instance.CreateTagCore(zoo + "\\Wild"));
            AddDog();
            _languageBoss.UpdateSymbolPreferences();

            // A parent tag collects the symbols of all its child tags in the order they were
            // added. The untagged dog is not included, and a child tag no symbol uses gives null.
            Assert.Equal(new[] { pet, wild }, _languageBoss.GetSymbolListFromTag(zoo, null));
            Assert.Equal(new[] { wild }, _languageBoss.GetSymbolListFromTag(zoo + "\\Wild", null));
            Assert.Null(_languageBoss.GetSymbolListFromTag(zoo + "\\Birds", null));
        }

        [Fact]
        public void WordSearch_KeepsOneWordInSeveralPartsOfSpeechTogetherAndNamesThem()
        {
            TagBoss.Instance.CreateTagCore("Generic:Custom");
            _languageBoss.AddSimpleParteme("runner", PartOfSpeech.Noun);
            _languageBoss.AddSimpleParteme("run", PartOfSpeech.Verb);
            _languageBoss.AddSimpleParteme("run", PartOfSpeech.Noun);
            _languageBoss.UpdateSymbolPreferences();

            var results = new List<global::PelteMex.LWData.SearchResult>();
            _languageBoss.GetPartemeMatches(results, new SearchEntry { LiteralSearchTerm = "run" });

            // Both "run" entries stay in the results with their part of speech in brackets, Noun
            // before Verb, and "runner" is found too, without a label.
            Assert.Equal(new[] { "run (Noun)", "run (Verb)", "runner" }, results.Select(r => r.BestString));
        }

        [Fact]
        public void SymbolSearchService_FindsTheSymbolByAWord()
        {
            Symbol dog = AddDog();
            _languageBoss.UpdateSymbolPreferences();

            // A capitalized "Puppy" still finds the label exactly, and the id is expected in
            // LanguageBoss's adjusted form.
            List<SymbolSearchResult> results = new SymbolSearchService(null)
                .Search("Puppy", new SymbolSearchFilterOptions { SearchType = SearchTypeEnum.LabelExact });

            SymbolSearchResult result = Assert.Single(results);
            Assert.Equal(_languageBoss.GetAdjustedIdentifier(dog), result.Id);
            Assert.Equal(global::PelteMex.LWData.SearchResultType.Symbol, result.Type);
        }
    }
}
