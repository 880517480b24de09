/*
 * Keeps a fixed catalogue of metadata for the page sets shipped with the application and matches
 * it against the page-set files found in the read-only app data folder. The constructor builds the
 * whole catalogue at once by joining category lists, where each entry starts from a category
 * helper that seeds a PageSetMetadataBuilder and is then finished with names, languages and other
 * settings before Build. Reading the folder waits until the first query that needs file data; the
 * result is then cached in a BundledPageSetInfo that pairs each found descriptor with its
 * catalogue entry, if any. Lookups by content identifier, listing, descriptor membership tests and
 * licence filtering all read that cached snapshot. Licence checks ask the product manager whether
 * an entry's required product, and optionally its recommended product, is enabled.
 */
using System.Collections.Generic;

using System.IO;
using System.Linq;

using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.ProductManagement.Snap;

using Briteza.Access;

using static System.IO.Path;

namespace Snap.Core.Services.Impl
{
	/// <summary>
	/// Implements IBundledPageSetService with two layers of state: the metadata catalogue, fixed in
	/// the constructor, and the file-based page-set snapshot, built on first use and kept for the
	/// life of the instance.
	/// </summary>
	internal sealed class BundledPageSetService : IBundledPageSetService
	{
		/// <summary>
		/// Answers IsProductEnabled for the products named in an entry's RequiredProduct and
		/// RecommendedProduct; IsLicensed only calls it for products other than SnapProduct.None.
		/// </summary>
		private readonly Snap.Core.ProductManagement.Snap.ISnapProductManager _snapProductManager;
		/// <summary>
		/// Supplies ReadonlyAppDataDir, the root under which InitializePageSets looks for the
		/// bundled page-set files.
		/// </summary>
		private readonly IAppPaths _appPaths;
		/// <summary>
		/// Lists the files in the page-set folder; it is read once, when the cached snapshot is
		/// first built.
		/// </summary>
		private readonly IFileStore _fileStore;

		/// <summary>
		/// Grid sizes given to every entry built through CoreFirst; the CoreFirst scanning entry
		/// passes null to GridDimensions afterwards.
		/// </summary>
		private readonly IReadOnlyList<GridDimension> _coreFirstRecommendedGridDimensions;
		/// <summary>
		/// Grid sizes given to every entry built through Aphasia.
		/// </summary>
		private readonly IReadOnlyList<GridDimension> _aphasiaRecommendedGridDimensions;
		/// <summary>
		/// The full catalogue in category order; it is filled in the constructor, read by
		/// GetBundledPageSetMetadata and used as the metadata source when the file snapshot is
		/// built.
		/// </summary>
		private readonly IReadOnlyList<BundledPageSetMetadata> _bundledPageSets;
		/// <summary>
		/// Backing field for BundledPageSetInfos; it stays null until the first call that needs
		/// file data and is never reset, so the folder is scanned at most once per successful
		/// build.
		/// </summary>
		private BundledPageSetInfo _bundledPageSetInfos;

		/// <summary>
		/// Takes the three dependencies and builds the metadata catalogue straight away, but does
		/// not touch the file store; the first file access happens later, through
		/// BundledPageSetInfos.
		/// </summary>
		public BundledPageSetService(Snap.Core.ProductManagement.Snap.ISnapProductManager snapProductManager, IAppPaths appPaths, IFileStore fileStore)
		{
			_snapProductManager=snapProductManager;
			_appPaths=appPaths;
			_fileStore=fileStore;
			// Both grid lists must be assigned before BuildBundledPageSets runs, because the
			// Aphasia and CoreFirst helpers read these fields while the catalogue is being
			// enumerated.
			_coreFirstRecommendedGridDimensions = new GridDimension[] { new GridDimension(4, 3), new GridDimension(5, 5), new GridDimension(7, 7), new GridDimension(10, 8) };
			_aphasiaRecommendedGridDimensions = new GridDimension[] { new GridDimension(3, 4), new GridDimension(5, 6) };
			// This must stay after the grid assignments: ToArray inside BuildBundledPageSets runs
			// every iterator now, so moving it earlier would give the Aphasia and CoreFirst
			// entries a null grid list.
			_bundledPageSets = BuildBundledPageSets();
		}

		/// <summary>
		/// Joins the category iterators into one array. Because the yield-based methods are lazy,
		/// ToArray is what actually runs every helper and Build call, once, during construction.
		/// </summary>
		private IReadOnlyList<BundledPageSetMetadata> BuildBundledPageSets()
		{
			// The join order fixes the order callers of GetBundledPageSetMetadata see: Aphasia,
			// Blank, CoreFirst, Gateway, PODD, Text, MotorPlanning, then Express, each in its own
			// declared order.
			return AphasiaPageSets().
					Concat(BlankPageSets()).
					Concat(CoreFirstPageSets()).
					Concat(GatewayPageSets()).
					Concat(PoddPageSets()).
					Concat(TextPageSets()).
					Concat(MotorPlanningPageSets()).
					Concat(ExpressPageSets()).
					ToArray();
		}

		/// <summary>
		/// Lazy snapshot: the first read runs InitializePageSets and stores the result, and every
		/// later read returns the same object, so files added to or removed from the folder
		/// afterwards are not seen. If InitializePageSets throws, nothing is stored and the next
		/// read tries again.
		/// </summary>
		private BundledPageSetInfo BundledPageSetInfos => _bundledPageSetInfos ?? (_bundledPageSetInfos = InitializePageSets());

		/// <summary>
		/// Returns the catalogue without reading any files, so it includes entries whose page-set
		/// files may not exist on disk, and it is never filtered by licence.
		/// </summary>
		public IReadOnlyList<BundledPageSetMetadata> GetBundledPageSetMetadata()
		{
			return _bundledPageSets;
		}

		/// <summary>
		/// Returns the snapshot entry whose descriptor has this content identifier, or
		/// PageSetInfo.Empty when the identifier is null or no file with that identifier was found;
		/// it never returns null.
		/// </summary>
		public PageSetInfo GetBundledPageSet(string contentIdentifier)
		{
			// The null check comes first because Dictionary.TryGetValue throws on a null key; it
			// also stops a null identifier from triggering the folder scan.
			if (contentIdentifier != null &&
				BundledPageSetInfos.PageSetsByContentIdentifier.TryGetValue(contentIdentifier, out PageSetInfo result))
			{
				return result;
			}

			// Unknown identifiers, including catalogue entries whose file is missing, land here;
			// callers reach Empty's Metadata through the null-conditional reads below.
			return PageSetInfo.Empty;
		}

		/// <summary>
		/// Yields one item per page-set file found, not per catalogue entry; an item's Metadata is
		/// null when its file's content identifier has no catalogue entry. The Values view of the
		/// dictionary is returned directly, in unspecified order.
		/// </summary>
		public IEnumerable<PageSetInfo> GetBundledPageSets()
		{
			return BundledPageSetInfos.PageSetsByContentIdentifier.Values;
		}

		/// <summary>
		/// Filters the snapshot with checkRecommendedProduct set to false, so only the required
		/// product counts. For example, a Gateway file is left out when SnapProduct.Gateway is
		/// disabled, but a Metacom entry stays in even when Metacom is disabled, because Metacom is
		/// only its recommended product.
		/// </summary>
		public IEnumerable<PageSetInfo> GetLicensedBundledPageSets()
		{
			// Files with no catalogue entry have null Metadata, which IsLicensed treats as needing
			// no product, so they always pass this filter.
			return BundledPageSetInfos.PageSetsByContentIdentifier.Values.Where(ps => IsLicensed(ps.Metadata, false));
		}

		/// <summary>
		/// Gives the recommended symbol-set ids of the bundled page set with this identifier,
		/// falling back to an empty sequence when the set is unknown, has no metadata, or has a
		/// null id list.
		/// </summary>
		public IEnumerable<System.Guid> GetRelevantSymbolSetIds(string contentIdentifier)
		{
			var psInfo = GetBundledPageSet(contentIdentifier);
			// The ?? fallback means callers can enumerate the result without a null check, unlike
			// GetLanguageCodes.
			return psInfo.Metadata?.RecommendedSymbolSetIds ?? System.Linq.Enumerable.Empty<System.Guid>();
		}

		/// <summary>
		/// Returns the entry's ordered language codes, or null when the identifier is unknown or
		/// the page set has no metadata; callers must handle null here.
		/// </summary>
		public string[] GetLanguageCodes(string contentIdentifier)
		{
			var psInfo=GetBundledPageSet(contentIdentifier);
			return psInfo.Metadata?.OrderedLanguageCodes;
		}

		/// <summary>
		/// Decides whether an entry may be used under the enabled products. Null metadata, or a
		/// product of None, counts as no requirement and is not sent to the product manager.
		/// Example: a PODD entry (required PODD, no recommended product) returns
		/// IsProductEnabled(PODD) for either flag value. A Metacom entry (no required product,
		/// recommended Metacom) returns true when checkRecommendedProduct is false and
		/// IsProductEnabled(Metacom) when it is true.
		/// </summary>
		public bool IsLicensed(BundledPageSetMetadata metadata, bool checkRecommendedProduct)
		{
			// The null-conditional read yields a nullable value when metadata is null, and ??
			// turns that into None, so null metadata passes both checks.
			var requiredProduct=metadata?.RequiredProduct??SnapProduct.None;
			var recommendedProduct=metadata?.RecommendedProduct??SnapProduct.None;

			// Both clauses must hold. The first short-circuits on None, so the manager is only
			// asked about real products; the second is skipped entirely when
			// checkRecommendedProduct is false.
			return (requiredProduct==SnapProduct.None ||_snapProductManager.IsProductEnabled(requiredProduct)) &&
					(!checkRecommendedProduct || recommendedProduct==SnapProduct.None||_snapProductManager.IsProductEnabled(recommendedProduct));
		}

		/// <summary>
		/// Tests membership in the snapshot's descriptor set, so the answer depends on how the
		/// descriptor type implements equality and hashing; the first call triggers the folder
		/// scan.
		/// </summary>
		public bool IsBundledPageSet(IPageSetDescriptor descriptor)
		{
			return BundledPageSetInfos.PageSetDescriptors.Contains(descriptor);
		}

		/// <summary>
		/// Builds the file snapshot: lists every file in the read-only page-set folder, wraps each
		/// in a LocalPageSetDescriptor, then keys each descriptor by its content identifier
		/// together with the matching catalogue metadata, or null when there is none.
		/// </summary>
		private BundledPageSetInfo InitializePageSets()
		{
			// ToDictionary throws ArgumentException if two catalogue entries share a
			// ContentIdentifier, so every identifier across all category lists must be unique; a
			// duplicate only shows up on the first snapshot access, not during construction.
			var metadataLookup = _bundledPageSets.ToDictionary(ps => ps.ContentIdentifier);
			// The folder is LocalUserService.PageSetsFolder under the read-only app data
			// directory, so bundled sets are read from the application's own data, not from a user
			// folder.
			var folder = Combine(_appPaths.ReadonlyAppDataDir, LocalUserService.PageSetsFolder);
			var files = _fileStore.GetFilesIn(folder);

			// A HashSet drops any descriptor equal to one already added, and the same set later
			// answers IsBundledPageSet.
			var pageSetDescriptors = new HashSet<IPageSetDescriptor>();
			foreach (var currFile in files)
			{
				// Each file becomes a descriptor, and its ContentIdentifier is what gets matched
				// against the catalogue keys.
				pageSetDescriptors.Add(new LocalPageSetDescriptor(currFile));
			}

			var bundledPageSets = new Dictionary<string, PageSetInfo>();
			// HashSet enumeration order is unspecified, so the dictionary, and therefore
			// GetBundledPageSets, has no defined order.
			foreach (var currPs in pageSetDescriptors)
			{
				// On a miss TryGetValue sets md to null, so a file with no catalogue entry still
				// gets a PageSetInfo, just with null metadata.
				metadataLookup.TryGetValue(currPs.ContentIdentifier, out BundledPageSetMetadata md);
				// Add throws if two distinct descriptors report the same content identifier, which
				// makes the whole snapshot build fail.
				bundledPageSets.Add(currPs.ContentIdentifier, new PageSetInfo(md, currPs));
				metadataLookup.Remove(currPs.ContentIdentifier);
			}

			// Wraps both collections so that identifier lookups and descriptor membership tests
			// share one snapshot.
			return new BundledPageSetInfo(bundledPageSets, pageSetDescriptors);
		}


		#region Util
		/// <summary>
		/// Starts an Aphasia entry: Aphasia category and communication type, PCS_InContext symbols
		/// and the aphasia grid list. Every caller then goes on to DisplayName, Languages and
		/// Build.
		/// </summary>
		private IRequiresDisplayName Aphasia(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).Category(PageSetCategory.Aphasia).
				CommunicationType(UserCommunicationType.Aphasia).
				SymbolType(PageSetSymbolType.PCS_InContext).
				GridDimensions(_aphasiaRecommendedGridDimensions);
		}

		/// <summary>
		/// Starts a Blank entry with the BlankTemplate communication type and PCS symbols; it sets
		/// no grid dimensions, no product and no settings.
		/// </summary>
		private IRequiresDisplayName Blank(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).Category(PageSetCategory.Blank).
				CommunicationType(UserCommunicationType.BlankTemplate).
				SymbolType(PageSetSymbolType.PCS);
		}

		/// <summary>
		/// Starts a CoreFirst entry with symbol communication, PCS symbols and the CoreFirst grid
		/// list. Some callers call SymbolType, GridDimensions or Settings again later in the chain
		/// for Metacom, scanning and similar variants.
		/// </summary>
		private IRequiresDisplayName CoreFirst(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).Category(PageSetCategory.CoreFirst).
				CommunicationType(UserCommunicationType.Symbols).
				SymbolType(PageSetSymbolType.PCS).
				GridDimensions(_coreFirstRecommendedGridDimensions);
		}

		/// <summary>
		/// Starts a Gateway entry that requires SnapProduct.Gateway, so these sets only pass
		/// IsLicensed when that product is enabled, whatever the checkRecommendedProduct flag.
		/// </summary>
		private IRequiresDisplayName Gateway(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).Category(PageSetCategory.Gateway).
				CommunicationType(UserCommunicationType.Symbols).
				SymbolType(PageSetSymbolType.PCS).
				RequiredProduct(SnapProduct.Gateway);
		}

		/// <summary>
		/// Starts a PODD entry that requires SnapProduct.PODD and hands
		/// BundledPageSetSettings.SetPoddSettings to Settings; as with Gateway, licensing depends
		/// on that product being enabled.
		/// </summary>
		private IRequiresDisplayName Podd(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).
				Category(PageSetCategory.PODD).
				CommunicationType(UserCommunicationType.Symbols).
				SymbolType(PageSetSymbolType.PCS).
				RequiredProduct(SnapProduct.PODD).
				Settings(BundledPageSetSettings.SetPoddSettings);
		}

		/// <summary>
		/// Starts a text-only entry: Text communication, no symbol type, and
		/// BundledPageSetSettings.SetTextSettings passed to Settings; it requires no product.
		/// </summary>
		private IRequiresDisplayName Text(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).
				Category(PageSetCategory.Text).
				CommunicationType(UserCommunicationType.Text).
				SymbolType(PageSetSymbolType.None).
				Settings(BundledPageSetSettings.SetTextSettings);
		}

		/// <summary>
		/// Starts a motor-planning entry with symbol communication, PCS symbols and
		/// BundledPageSetSettings.SetMotorPlanningSettings; callers also give each entry a
		/// FullDisplayName.
		/// </summary>
		private IRequiresDisplayName MotorPlanning(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).
				Category(PageSetCategory.MotorPlanning).
				CommunicationType(UserCommunicationType.Symbols).
				SymbolType(PageSetSymbolType.PCS).
				Settings(BundledPageSetSettings.SetMotorPlanningSettings);
		}

		/// <summary>
		/// Starts an Express entry with symbol communication and PCS symbols only; no grid list,
		/// product or settings are set here, and callers also give each entry a FullDisplayName.
		/// </summary>
		private IRequiresDisplayName Express(string contentId)
		{
			return new PageSetMetadataBuilder(contentId).
					Category(PageSetCategory.Express).
					CommunicationType(UserCommunicationType.Symbols).
					SymbolType(PageSetSymbolType.PCS);
		}

		#endregion

		#region Page set metadata collections

		/// <summary>
		/// Aphasia entries: each gives a display-name key and a language array. None calls
		/// RecommendedSymbolSets, so their symbol-set list is whatever Build produces by default.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> AphasiaPageSets()
		{
			// Entries are yielded one by one as BuildBundledPageSets enumerates them, so each
			// Build runs during construction, in the order written here.
			yield return Aphasia(PageSetContentIdentifiers.AphasiaEnglishUSIdentifier).
						DisplayName("BundledPageSet_Aphasia_English_US_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Aphasia(PageSetContentIdentifiers.AphasiaEnglishUKIdentifier).
						DisplayName("BundledPageSet_Aphasia_English_UK").
						Languages(new[] { "en_GB" }).
						Build();

			yield return Aphasia(PageSetContentIdentifiers.AphasiaGermanIdentifier).
						DisplayName("BundledPageSet_Aphasia_German").
						Languages(new[] { "de_DE" }).
						Build();

			yield return Aphasia(PageSetContentIdentifiers.AphasiaSpainSpanishIdentifier).
						DisplayName("BundledPageSet_Aphasia_SpainSpanish").
						Languages(new[] { "es_ES" }).
						Build();

			yield return Aphasia(PageSetContentIdentifiers.AphasiaLatinAmericanSpanishIdentifier).
						DisplayName("BundledPageSet_Aphasia_LatinAmericanSpanish").
						Languages(new[] { "es_MX" }).
						Build();

			// The only Aphasia entry with two languages; the array lists en_US before es_US, and
			// that order is what the builder receives.
			yield return Aphasia(PageSetContentIdentifiers.AphasiaEnglishSpanishBilingualIdentifier).
						DisplayName("BundledPageSet_Aphasia_English_Spanish_Bilingual").
						Languages(new[] { "en_US", "es_US" }).
						Build();

			yield return Aphasia(PageSetContentIdentifiers.AphasiaFrenchIdentifier).
						DisplayName("BundledPageSet_Aphasia_French_France").
						Languages(new[] { "fr_FR" }).
						Build();

			yield return Aphasia(PageSetContentIdentifiers.AphasiaItalianIdentifier).
						DisplayName("BundledPageSet_Aphasia_Italian").
						Languages(new[] { "it_IT" }).
						Build();
		}

		/// <summary>
		/// Blank templates, one per language. All but the US English entry name one or more
		/// recommended symbol sets, which GetRelevantSymbolSetIds returns for that identifier.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> BlankPageSets()
		{
			// No recommended symbol sets are given for this entry, unlike the other Blank entries
			// below it.
			yield return Blank(PageSetContentIdentifiers.BlankEnglishUSIdentifier).
						DisplayName("BundledPageSet_Blank_EN_US").
						Languages(new[] { "en_US" }).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankCzechIdentifier).
						DisplayName("BundledPageSet_Blank_CS_CZ").
						Languages(new[] { "cs_CZ" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCzechRepublic).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankDanishIdentifier).
						DisplayName("BundledPageSet_Blank_DA_DK").
						Languages(new[] { "da_DK" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsDenmark).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankGermanIdentifier).
						DisplayName("BundledPageSet_Blank_DE_DE").
						Languages(new[] { "de_DE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Build();

			// RecommendedSymbolSets takes several ids in one call; here four UK and Ireland symbol
			// sets are offered for en_GB.
			yield return Blank(PageSetContentIdentifiers.BlankEnglishUKIdentifier).
						DisplayName("BundledPageSet_Blank_EN_UK").
						Languages(new[] { "en_GB" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUk, SymbolSetIdentifiers.PcsUkNewcastle, SymbolSetIdentifiers.PcsScotland, SymbolSetIdentifiers.PcsIreland).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankSpainSpanishIdentifier).
						DisplayName("BundledPageSet_Blank_ES_ES").
						Languages(new[] { "es_ES" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSpain).
						Build();

			// Three Latin American symbol sets are recommended together for es_MX; the same trio
			// appears on the Latin American CoreFirst entries.
			yield return Blank(PageSetContentIdentifiers.BlankLatinAmericanSpanishIdentifier).
						DisplayName("BundledPageSet_Blank_ES_MX").
						Languages(new[] { "es_MX" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico, SymbolSetIdentifiers.PcsChile, SymbolSetIdentifiers.PcsArgentina).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankFinnishIdentifier).
						DisplayName("BundledPageSet_Blank_FI_FI").
						Languages(new[] { "fi_FI" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsFinland).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankFrenchIdentifier).
						DisplayName("BundledPageSet_Blank_FR_FR").
						Languages(new[] { "fr_FR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsFrance).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankIcelandicIdentifier).
						DisplayName("BundledPageSet_Blank_IS_IS").
						Languages(new[] { "is_IS" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsIceland).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankItalianIdentifier).
						DisplayName("BundledPageSet_Blank_IT_IT").
						Languages(new[] { "it_IT" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsItaly).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankJapaneseIdentifier).
						DisplayName("BundledPageSet_Blank_JA_JP").
						Languages(new[] { "ja_JP" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsJapan).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankNorwegianIdentifier).
						DisplayName("BundledPageSet_Blank_NB_NO").
						Languages(new[] { "nb_NO" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsNorway).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankDutchIdentifier).
						DisplayName("BundledPageSet_Blank_NL_NL").
						Languages(new[] { "nl_NL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsNetherlands).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankBrazilianPortugueseIdentifier).
						DisplayName("BundledPageSet_Blank_PT_BR").
						Languages(new[] { "pt_BR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsBrazil).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankPortugalPortugueseIdentifier).
						DisplayName("BundledPageSet_Blank_PT_PT").
						Languages(new[] { "pt_PT" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsPortugal).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankSwedishIdentifier).
						DisplayName("BundledPageSet_Blank_SV_SE").
						Languages(new[] { "sv_SE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSweden).
						Build();

			// The language code is written zh_Hans here, in mixed case.
			yield return Blank(PageSetContentIdentifiers.BlankSimplifiedChineseIdentifier).
						DisplayName("BundledPageSet_Blank_ZH_HANS").
						Languages(new[] { "zh_Hans" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsChina).
						Build();

			// This entry uses the bare language code ar with no region part.
			yield return Blank(PageSetContentIdentifiers.BlankArabicIdentifier).
						DisplayName("BundledPageSet_Blank_AR").
						Languages(new[] { "ar" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsArabic).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankHebrewIdentifier).
						DisplayName("BundledPageSet_Blank_HE_IL").
						Languages(new[] { "he_IL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsIsrael).
						Build();

			yield return Blank(PageSetContentIdentifiers.BlankTurkishIdentifier).
						DisplayName("BundledPageSet_Blank_TR_TR").
						Languages(new[] { "tr_TR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsTurkey).
						Build();
		}

		/// <summary>
		/// CoreFirst entries, all sharing the CoreFirst grid list unless a chain calls
		/// GridDimensions again. Some add Gender, Metacom symbols, scanning access or high
		/// contrast.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> CoreFirstPageSets()
		{
			// English-first bilingual set: en_US is listed before es_US, the reverse of the
			// Spanish-first entry that follows.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstEnglishSpanishBilingualIdentifier).
						DisplayName("BundledPageSet_English_Spanish_Bilingual_3").
						Languages(new[] { "en_US", "es_US" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico, SymbolSetIdentifiers.PcsChile, SymbolSetIdentifiers.PcsArgentina).
						Build();

			// Spanish-first counterpart of the previous entry, with es_MX listed before en_US and
			// the same three Latin American symbol sets.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstSpanishEnglishBilingualIdentifier).
						DisplayName("BundledPageSet_Spanish_English_LatinAmerican_Bilingual_2").
						Languages(new[] { "es_MX", "en_US" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico, SymbolSetIdentifiers.PcsChile, SymbolSetIdentifiers.PcsArgentina).
						Build();

			// The Czech pair differ only in identifier, display-name key and the Gender value; the
			// same pattern is used for the Icelandic pair below.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstCzechFemaleIdentifier).
						DisplayName("BundledPageSet_Czech_Female_2").
						Languages(new[] { "cs_CZ" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCzechRepublic).
						Gender(PageSetSpeakingGender.Female).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstCzechMaleIdentifier).
						DisplayName("BundledPageSet_Czech_Male_2").
						Languages(new[] { "cs_CZ" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCzechRepublic).
						Gender(PageSetSpeakingGender.Male).
						Build();

			// Swiss German Metacom variant: SymbolType is called again with METACOM, Metacom
			// settings are applied, and Metacom is only a recommended product, so this entry
			// passes IsLicensed when checkRecommendedProduct is false even if Metacom is disabled.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstGermanSwitzerlandMetacomIdentifier).
						DisplayName("BundledPageSet_German_Switzerland_Metacom_2").
						Languages(new[] { "de_CH" }).
						SymbolType(PageSetSymbolType.METACOM).
						Settings(BundledPageSetSettings.SetMetacomSettings).
						RecommendedProduct(SnapProduct.Metacom).
						Build();

			// The PCS counterpart of the Swiss Metacom entry; it names no recommended symbol sets
			// and no product.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstGermanSwitzerlandPCSIdentifier).
						DisplayName("BundledPageSet_German_Switzerland_PCS_2").
						Languages(new[] { "de_CH" }).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstGermanPCSIdentifier).
						DisplayName("BundledPageSet_German_PCS_3").
						Languages(new[] { "de_DE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstLatinAmericanSpanishIdentifier).
						DisplayName("BundledPageSet_Spanish_LatinAmerican_2").
						Languages(new[] { "es_MX" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico, SymbolSetIdentifiers.PcsChile, SymbolSetIdentifiers.PcsArgentina).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstIcelandicFemaleIdentifier).
						DisplayName("BundledPageSet_Icelandic_Female_2").
						Languages(new[] { "is_IS" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsIceland).
						Gender(PageSetSpeakingGender.Female).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstIcelandicMaleIdentifier).
						DisplayName("BundledPageSet_Icelandic_Male_2").
						Languages(new[] { "is_IS" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsIceland).
						Gender(PageSetSpeakingGender.Male).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstItalianIdentifier).
						DisplayName("BundledPageSet_Italian_2").
						Languages(new[] { "it_IT" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsItaly).
						Build();

			// The US English CoreFirst entry names no recommended symbol sets.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstEnglishUSIdentifier).
						DisplayName("BundledPageSet_English_US_3").
						Languages(new[] { "en_US" }).
						Build();

			// English-first Canadian bilingual set; the French-first entry further down lists
			// fr_CA before en_CA and shares PcsCanada.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstEnglishFrenchCanadianBilingualIdentifier).
						DisplayName("BundledPageSet_English_French_Canadian_Bilingual_3").
						Languages(new[] { "en_CA", "fr_CA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCanada).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstSpainSpanishIdentifier).
						DisplayName("BundledPageSet_Spanish_ES_2").
						Languages(new[] { "es_ES" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSpain).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstFrenchEnglishCanadianBilingualIdentifier).
						DisplayName("BundledPageSet_French_English_Canadian_Bilingual_3").
						Languages(new[] { "fr_CA", "en_CA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCanada).
						Build();

			// German Metacom variant: like the Swiss one it switches to METACOM symbols with a
			// recommended Metacom product, but it also recommends the German PCS symbol set.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstGermanMetacomIdentifier).
						DisplayName("BundledPageSet_German_Metacom_3").
						Languages(new[] { "de_DE" }).
						SymbolType(PageSetSymbolType.METACOM).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Settings(BundledPageSetSettings.SetMetacomSettings).
						RecommendedProduct(SnapProduct.Metacom).
						Build();

			// UK English recommends five symbol sets, adding the Wales set to the four used by the
			// UK Blank entry.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstEnglishUKIdentifier).
						DisplayName("BundledPageSet_English_UK_3").
						Languages(new[] { "en_GB" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUk, SymbolSetIdentifiers.PcsUkNewcastle, SymbolSetIdentifiers.PcsScotland, SymbolSetIdentifiers.PcsIreland, SymbolSetIdentifiers.PcsUkWales).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstFranceFrenchIdentifier).
						DisplayName("BundledPageSet_French_FR_3").
						Languages(new[] { "fr_FR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsFrance).
						Build();

			// The Hiragana and Kanji entries share language ja_JP and the Japan symbol set; only
			// the identifier and display-name key tell them apart.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstJapaneseHiraganaIdentifier).
						DisplayName("BundledPageSet_Japanese_Hiragana_2").
						Languages(new[] { "ja_JP" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsJapan).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstJapaneseKanjiIdentifier).
						DisplayName("BundledPageSet_Japanese_Kanji_2").
						Languages(new[] { "ja_JP" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsJapan).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstDanishIdentifier).
						DisplayName("BundledPageSet_Danish_3").
						Languages(new[] { "da_DK" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsDenmark).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstBrazilianPortugueseIdentifier).
						DisplayName("BundledPageSet_Portuguese_Brazil_2").
						Languages(new[] { "pt_BR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsBrazil).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstSimplifiedChineseIdentifier).
						DisplayName("BundledPageSet_SimplifiedChinese_3").
						Languages(new[] { "zh_Hans" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsChina).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstNorwegianIdentifier).
						DisplayName("BundledPageSet_Norwegian_3").
						Languages(new[] { "nb_NO" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsNorway).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstDutchIdentifier).
						DisplayName("BundledPageSet_Dutch_3").
						Languages(new[] { "nl_NL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsNetherlands).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstPortugalPortugueseIdentifier).
						DisplayName("BundledPageSet_Portuguese_Portugal_2").
						Languages(new[] { "pt_PT" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsPortugal).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstSwedishIdentifier).
						DisplayName("BundledPageSet_Swedish_3").
						Languages(new[] { "sv_SE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSweden).
						Build();

			// Scanning variant: GridDimensions(null) is called after the CoreFirst helper already
			// set the grid list, scanning is set as the access method, and
			// BundledPageSetSettings.SetCoreFirstScanningAccessMethod is passed to Settings.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstScanningUSIdentifier).
						DisplayName("BundledPageSet_English_US_Scanning_2").
						Languages(new[] { "en_US" }).
						GridDimensions(null).
						AccessMethods(AccessMethodType.Scanning).
						Settings(BundledPageSetSettings.SetCoreFirstScanningAccessMethod).
						Build();

			// High-contrast variant: HighContrast() is called on the builder and the recommended
			// symbol set is PcsHighContrast rather than a regional one.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstHighContrastEnglishUSIdentifier).
						DisplayName("BundledPageSet_English_US_HighContrast").
						Languages(new[] { "en_US" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsHighContrast).
						HighContrast().
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstFinnishIdentifier).
						DisplayName("BundledPageSet_Finnish_2").
						Languages(new[] { "fi_FI" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsFinland).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstArabicIdentifier).
						DisplayName("BundledPageSet_Arabic").
						Languages(new[] { "ar" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsArabic).
						Build();

			// The Hebrew male and female entries differ only in identifier and display-name key;
			// neither calls Gender.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstHebrewMaleIdentifier).
						DisplayName("BundledPageSet_Hebrew_Male").
						Languages(new[] { "he_IL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsIsrael).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstHebrewFemaleIdentifier).
						DisplayName("BundledPageSet_Hebrew_Female").
						Languages(new[] { "he_IL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsIsrael).
						Build();

			// Polish and Turkish close the CoreFirst list and follow the plain single-language
			// pattern with one regional symbol set.
			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstPolishIdentifier).
						DisplayName("BundledPageSet_Polish").
						Languages(new[] { "pl_PL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsPoland).
						Build();

			yield return CoreFirst(PageSetContentIdentifiers.CoreFirstTurkishIdentifier).
						DisplayName("BundledPageSet_Turkish").
						Languages(new[] { "tr_TR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsTurkey).
						Build();
		}

		/// <summary>
		/// Gateway entries, all en_US and all needing the Gateway product through the helper. The
		/// text-only ones call CommunicationType and SymbolType again with Text and None.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> GatewayPageSets()
		{
			yield return Gateway(PageSetContentIdentifiers.GatewayUSAdvancedCommunicatorIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Advanced_Communicator_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Gateway(PageSetContentIdentifiers.GatewayUSChildFunctionalIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Child_Functional_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Gateway(PageSetContentIdentifiers.GatewayUSChildLanguageAndLiteracyIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Child_Language_And_Literacy_2").
						Languages(new[] { "en_US" }).
						Build();

			// The Pro entry calls CommunicationType(Text) and SymbolType(None) after the Gateway
			// helper set Symbols and PCS.
			yield return Gateway(PageSetContentIdentifiers.GatewayUSProIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Pro_2").
						Languages(new[] { "en_US" }).
						CommunicationType(UserCommunicationType.Text).
						SymbolType(PageSetSymbolType.None).
						Build();

			// Text-only like Pro, and also calls AccessMethods with scanning; the Gateway helper
			// sets no grid dimensions, so none are set here either.
			yield return Gateway(PageSetContentIdentifiers.GatewayUSScanningProIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Scanning_Pro_2").
						Languages(new[] { "en_US" }).
						CommunicationType(UserCommunicationType.Text).
						SymbolType(PageSetSymbolType.None).
						AccessMethods(AccessMethodType.Scanning).
						Build();

			yield return Gateway(PageSetContentIdentifiers.GatewayUSTeenToAdultIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Teen_To_Adult_2").
						Languages(new[] { "en_US" }).
						Build();

			// Another text-only Gateway entry, with the same CommunicationType and SymbolType
			// calls as the Pro entry.
			yield return Gateway(PageSetContentIdentifiers.GatewayUSTextIdentifier).
						DisplayName("BundledPageSet_Gateway_US_Text_2").
						Languages(new[] { "en_US" }).
						CommunicationType(UserCommunicationType.Text).
						SymbolType(PageSetSymbolType.None).
						Build();
		}

		/// <summary>
		/// PODD entries, all needing the PODD product. The en_AU ones recommend the Australian
		/// symbol set; the en_US ones recommend none.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> PoddPageSets()
		{
			// The four 15 variants (P Preschool, Preschool, P School, School) and the two 60
			// variants (Complex, Ekw) repeat for each region, differing only in identifier and
			// display-name key.
			yield return Podd(PageSetContentIdentifiers.PoddAus15PPreschoolIdentifier).
						DisplayName("BundledPageSet_Podd_Aus_15_P_Preschool_2").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddAus15PreschoolIdentifier).
						DisplayName("BundledPageSet_Podd_Aus_15_Preschool_2").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddAus15PSchoolIdentifier).
						DisplayName("BundledPageSet_Podd_Aus_15_P_School_2").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddAus15SchoolIdentifier).
						DisplayName("BundledPageSet_Podd_Aus_15_School_2").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddAus60ComplexIdentifier).
						DisplayName("BundledPageSet_Podd_Aus_60_Complex_2").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddAus60EkwIdentifier).
						DisplayName("BundledPageSet_Podd_Aus_60_Ekw_2").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			// US PODD entries start here; they reuse the same variant list as the Australian block
			// but with en_US and no RecommendedSymbolSets call.
			yield return Podd(PageSetContentIdentifiers.PoddUS15PPreschoolIdentifier).
						DisplayName("BundledPageSet_Podd_US_15_P_Preschool_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddUS15PreschoolIdentifier).
						DisplayName("BundledPageSet_Podd_US_15_Preschool_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddUS15PSchoolIdentifier).
						DisplayName("BundledPageSet_Podd_US_15_P_School_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddUS15SchoolIdentifier).
						DisplayName("BundledPageSet_Podd_US_15_School_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddUS60ComplexIdentifier).
						DisplayName("BundledPageSet_Podd_US_60_Complex_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Podd(PageSetContentIdentifiers.PoddUS60EkwIdentifier).
						DisplayName("BundledPageSet_Podd_US_60_Ekw_2").
						Languages(new[] { "en_US" }).
						Build();
		}

		/// <summary>
		/// Text-based entries, one per language. All take SymbolType None from the Text helper and
		/// none call RecommendedSymbolSets.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> TextPageSets()
		{
			// The single-language pattern is the same throughout: identifier, display-name key,
			// one language code, Build.
			yield return Text(PageSetContentIdentifiers.TextBased_English_US_Identifier).
						DisplayName("BundledPageSet_Text_Based_English_US_2").
						Languages(new[] { "en_US" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Danish_Identifier).
						DisplayName("BundledPageSet_Text_Based_Danish_2").
						Languages(new[] { "da_DK" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_German_Identifier).
						DisplayName("BundledPageSet_Text_Based_German_2").
						Languages(new[] { "de_DE" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_English_UK_Identifier).
						DisplayName("BundledPageSet_Text_Based_English_UK_2").
						Languages(new[] { "en_GB" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Spanish_LA_Identifier).
						DisplayName("BundledPageSet_Text_Based_Spanish_LatinAmerica_2").
						Languages(new[] { "es_MX" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Norwegian_Identifier).
						DisplayName("BundledPageSet_Text_Based_Norwegian_2").
						Languages(new[] { "nb_NO" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Dutch_Identifier).
						DisplayName("BundledPageSet_Text_Based_Dutch_2").
						Languages(new[] { "nl_NL" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Swedish_Identifier).
						DisplayName("BundledPageSet_Text_Based_Swedish_2").
						Languages(new[] { "sv_SE" }).
						Build();

			// The later entries in this list use display-name keys without the _2 suffix carried
			// by the earlier ones.
			yield return Text(PageSetContentIdentifiers.TextBased_Spanish_Spain_Identifier).
						DisplayName("BundledPageSet_Text_Based_Spanish_Spain").
						Languages(new[] { "es_ES" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Portuguese_Portugal_Identifier).
						DisplayName("BundledPageSet_Text_Based_Portuguese_Portugal").
						Languages(new[] { "pt_PT" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_Italian_Identifier).
						DisplayName("BundledPageSet_Text_Based_Italian").
						Languages(new[] { "it_IT" }).
						Build();

			yield return Text(PageSetContentIdentifiers.TextBased_French_France_Identifier).
						DisplayName("BundledPageSet_Text_Based_French_France").
						Languages(new[] { "fr_FR" }).
						Build();
		}

		/// <summary>
		/// Motor-planning entries grouped by language, each in 30, 40 and 66 variants. Every entry
		/// sets both DisplayName and a FullDisplayName key that is the same key with _Full added.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> MotorPlanningPageSets()
		{

			// Australian English variants recommend the Australian symbol set; the US English
			// variants further down recommend none.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30EnglishAUIdentifier).
						DisplayName("BundledPageSet_MP_English_AU_30").
						FullDisplayName("BundledPageSet_MP_English_AU_30_Full").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40EnglishAUIdentifier).
						DisplayName("BundledPageSet_MP_English_AU_40").
						FullDisplayName("BundledPageSet_MP_English_AU_40_Full").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66EnglishAUIdentifier).
						DisplayName("BundledPageSet_MP_English_AU_66").
						FullDisplayName("BundledPageSet_MP_English_AU_66_Full").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			// UK English variants recommend the same five UK and Ireland symbol sets as the UK
			// CoreFirst entry.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30EnglishUKIdentifier).
						DisplayName("BundledPageSet_MP_English_UK_30").
						FullDisplayName("BundledPageSet_MP_English_UK_30_Full").
						Languages(new[] { "en_GB" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUk, SymbolSetIdentifiers.PcsUkNewcastle, SymbolSetIdentifiers.PcsScotland, SymbolSetIdentifiers.PcsIreland, SymbolSetIdentifiers.PcsUkWales).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40EnglishUKIdentifier).
						DisplayName("BundledPageSet_MP_English_UK_40").
						FullDisplayName("BundledPageSet_MP_English_UK_40_Full").
						Languages(new[] { "en_GB" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUk, SymbolSetIdentifiers.PcsUkNewcastle, SymbolSetIdentifiers.PcsScotland, SymbolSetIdentifiers.PcsIreland, SymbolSetIdentifiers.PcsUkWales).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66EnglishUKIdentifier).
						DisplayName("BundledPageSet_MP_English_UK_66").
						FullDisplayName("BundledPageSet_MP_English_UK_66_Full").
						Languages(new[] { "en_GB" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUk, SymbolSetIdentifiers.PcsUkNewcastle, SymbolSetIdentifiers.PcsScotland, SymbolSetIdentifiers.PcsIreland, SymbolSetIdentifiers.PcsUkWales).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP30EnglishUSIdentifier).
						DisplayName("BundledPageSet_MP_English_US_30").
						FullDisplayName("BundledPageSet_MP_English_US_30_Full").
						Languages(new[] { "en_US" }).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40EnglishUSIdentifier).
						DisplayName("BundledPageSet_MP_English_US_40").
						FullDisplayName("BundledPageSet_MP_English_US_40_Full").
						Languages(new[] { "en_US" }).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66EnglishUSIdentifier).
						DisplayName("BundledPageSet_MP_English_US_66").
						FullDisplayName("BundledPageSet_MP_English_US_66_Full").
						Languages(new[] { "en_US" }).
						Build();

			// Bilingual variants list es_US before en_US and name no recommended symbol sets; here
			// they are declared in the order 30, 66, 40.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30SpanishEnglishBilingualIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_US_English_US_30").
						FullDisplayName("BundledPageSet_MP_Spanish_US_English_US_30_Full").
						Languages(new[] { "es_US", "en_US" }).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66SpanishEnglishBilingualIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_US_English_US_66").
						FullDisplayName("BundledPageSet_MP_Spanish_US_English_US_66_Full").
						Languages(new[] { "es_US", "en_US" }).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40SpanishEnglishBilingualIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_US_English_US_40").
						FullDisplayName("BundledPageSet_MP_Spanish_US_English_US_40_Full").
						Languages(new[] { "es_US", "en_US" }).
						Build();

			// Spain Spanish variants recommend the Spain symbol set, and Mexican Spanish variants
			// below recommend only PcsMexico, not the three-set Latin American group used
			// elsewhere.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30SpanishESIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_ES_30").
						FullDisplayName("BundledPageSet_MP_Spanish_ES_30_Full").
						Languages(new[] { "es_ES" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSpain).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40SpanishESIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_ES_40").
						FullDisplayName("BundledPageSet_MP_Spanish_ES_40_Full").
						Languages(new[] { "es_ES" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSpain).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66SpanishESIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_ES_66").
						FullDisplayName("BundledPageSet_MP_Spanish_ES_66_Full").
						Languages(new[] { "es_ES" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSpain).
						Build();

			// The Mexican block is also declared 30, 66, 40, so catalogue order does not follow
			// the numeric suffix.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30SpanishMXIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_MX_30").
						FullDisplayName("BundledPageSet_MP_Spanish_MX_30_Full").
						Languages(new[] { "es_MX" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66SpanishMXIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_MX_66").
						FullDisplayName("BundledPageSet_MP_Spanish_MX_66_Full").
						Languages(new[] { "es_MX" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40SpanishMXIdentifier).
						DisplayName("BundledPageSet_MP_Spanish_MX_40").
						FullDisplayName("BundledPageSet_MP_Spanish_MX_40_Full").
						Languages(new[] { "es_MX" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico).
						Build();

			// German PCS variants, followed by Metacom variants that keep the same language and
			// recommended symbol set.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30GermanDEIdentifier).
						DisplayName("BundledPageSet_MP_German_DE_30").
						FullDisplayName("BundledPageSet_MP_German_DE_30_Full").
						Languages(new[] { "de_DE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40GermanDEIdentifier).
						DisplayName("BundledPageSet_MP_German_DE_40").
						FullDisplayName("BundledPageSet_MP_German_DE_40_Full").
						Languages(new[] { "de_DE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66GermanDEIdentifier).
						DisplayName("BundledPageSet_MP_German_DE_66").
						FullDisplayName("BundledPageSet_MP_German_DE_66_Full").
						Languages(new[] { "de_DE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Build();

			// Metacom variant: calls SymbolType again with METACOM, applies Metacom settings and
			// recommends, rather than requires, the Metacom product, exactly as the Metacom
			// CoreFirst entries do.
			yield return MotorPlanning(PageSetContentIdentifiers.MP30GermanDEMetacomIdentifier).
						DisplayName("BundledPageSet_MP_German_DE_Metacom_30").
						FullDisplayName("BundledPageSet_MP_German_DE_Metacom_30_Full").
						Languages(new[] { "de_DE" }).
						SymbolType(PageSetSymbolType.METACOM).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Settings(BundledPageSetSettings.SetMetacomSettings).
						RecommendedProduct(SnapProduct.Metacom).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP40GermanDEMetacomIdentifier).
						DisplayName("BundledPageSet_MP_German_DE_Metacom_40").
						FullDisplayName("BundledPageSet_MP_German_DE_Metacom_40_Full").
						Languages(new[] { "de_DE" }).
						SymbolType(PageSetSymbolType.METACOM).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Settings(BundledPageSetSettings.SetMetacomSettings).
						RecommendedProduct(SnapProduct.Metacom).
						Build();

			yield return MotorPlanning(PageSetContentIdentifiers.MP66GermanDEMetacomIdentifier).
						DisplayName("BundledPageSet_MP_German_DE_Metacom_66").
						FullDisplayName("BundledPageSet_MP_German_DE_Metacom_66_Full").
						Languages(new[] { "de_DE" }).
						SymbolType(PageSetSymbolType.METACOM).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Settings(BundledPageSetSettings.SetMetacomSettings).
						RecommendedProduct(SnapProduct.Metacom).
						Build();
		}

		/// <summary>
		/// Express entries, all in an 18 variant, each with DisplayName and a FullDisplayName
		/// ending in _Full. All name recommended symbol sets except the US English entry.
		/// </summary>
		private IEnumerable<BundledPageSetMetadata> ExpressPageSets()
		{
			yield return Express(PageSetContentIdentifiers.ExpressGermanPCS18Identifier).
						DisplayName("BundledPageSet_Express_German_PCS_18").
						FullDisplayName("BundledPageSet_Express_German_PCS_18_Full").
						Languages(new[] { "de_DE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Build();

			// German Metacom Express entry: same pattern as the other Metacom entries, with
			// METACOM symbols, Metacom settings and a recommended Metacom product.
			yield return Express(PageSetContentIdentifiers.ExpressGermanMetacom18Identifier).
						DisplayName("BundledPageSet_Express_German_Metacom_18").
						FullDisplayName("BundledPageSet_Express_German_Metacom_18_Full").
						Languages(new[] { "de_DE" }).
						SymbolType(PageSetSymbolType.METACOM).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsGermany).
						Settings(BundledPageSetSettings.SetMetacomSettings).
						RecommendedProduct(SnapProduct.Metacom).
						Build();

			// The US English Express entry names no recommended symbol sets.
			yield return Express(PageSetContentIdentifiers.ExpressEnglishUS18Identifier).
						DisplayName("BundledPageSet_Express_English_US_18").
						FullDisplayName("BundledPageSet_Express_English_US_18_Full").
						Languages(new[] { "en_US" }).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressEnglishUK18Identifier).
						DisplayName("BundledPageSet_Express_English_UK_18").
						FullDisplayName("BundledPageSet_Express_English_UK_18_Full").
						Languages(new[] { "en_GB" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUk, SymbolSetIdentifiers.PcsUkNewcastle, SymbolSetIdentifiers.PcsScotland, SymbolSetIdentifiers.PcsIreland, SymbolSetIdentifiers.PcsUkWales).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressEnglishAU18Identifier).
						DisplayName("BundledPageSet_Express_English_AU_18").
						FullDisplayName("BundledPageSet_Express_English_AU_18_Full").
						Languages(new[] { "en_AU" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsAustralia).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressSpanishMX18Identifier).
						DisplayName("BundledPageSet_Express_Spanish_MX_18").
						FullDisplayName("BundledPageSet_Express_Spanish_MX_18_Full").
						Languages(new[] { "es_MX" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico).
						Build();

			// Bilingual entry listing es_US before en_US; unlike the bilingual motor-planning sets
			// it recommends PcsMexico.
			yield return Express(PageSetContentIdentifiers.ExpressSpanishEnglishBilingual18Identifier).
						DisplayName("BundledPageSet_Express_Spanish_English_Bilingual_18").
						FullDisplayName("BundledPageSet_Express_Spanish_English_Bilingual_18_Full").
						Languages(new[] { "es_US", "en_US" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsMexico).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressDutch18Identifier).
						DisplayName("BundledPageSet_Express_Dutch_18").
						FullDisplayName("BundledPageSet_Express_Dutch_18_Full").
						Languages(new[] { "nl_NL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsNetherlands).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressFrench18Identifier).
						DisplayName("BundledPageSet_Express_French_18").
						FullDisplayName("BundledPageSet_Express_French_18_Full").
						Languages(new[] { "fr_FR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsFrance).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressFrenchCanada18Identifier).
						DisplayName("BundledPageSet_Express_French_Canada_18").
						FullDisplayName("BundledPageSet_Express_French_Canada_18_Full").
						Languages(new[] { "fr_CA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCanada).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressBrazilianPortuguese18Identifier).
						DisplayName("BundledPageSet_Express_Portuguese_Brazil_18").
						FullDisplayName("BundledPageSet_Express_Portuguese_Brazil_18_Full").
						Languages(new[] { "pt_BR" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsBrazil).
						Build();

			// Language code written zh_HANS here, in upper case.
			yield return Express(PageSetContentIdentifiers.ExpressSimplifiedChinese18Identifier).
						DisplayName("BundledPageSet_Express_SimplifiedChinese_18").
						FullDisplayName("BundledPageSet_Express_SimplifiedChinese_18_Full").
						Languages(new[] { "zh_HANS" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsChina).
						Build();

			// Language code ar_SA, with a region part, is used here.
			yield return Express(PageSetContentIdentifiers.ExpressArabic18Identifier).
						DisplayName("BundledPageSet_Express_Arabic_18").
						FullDisplayName("BundledPageSet_Express_Arabic_18_Full").
						Languages(new[] { "ar_SA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsArabic).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressItalian18Identifier).
						DisplayName("BundledPageSet_Express_Italian_18").
						FullDisplayName("BundledPageSet_Express_Italian_18_Full").
						Languages(new[] { "it_IT" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsItaly).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressSpanishES18Identifier).
						DisplayName("BundledPageSet_Express_Spanish_ES_18").
						FullDisplayName("BundledPageSet_Express_Spanish_ES_18_Full").
						Languages(new[] { "es_ES" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSpain).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressDanish18Identifier).
						DisplayName("BundledPageSet_Express_Danish_18").
						FullDisplayName("BundledPageSet_Express_Danish_18_Full").
						Languages(new[] { "da_DK" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsDenmark).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressSwedish18Identifier).
						DisplayName("BundledPageSet_Express_Swedish_18").
						FullDisplayName("BundledPageSet_Express_Swedish_18_Full").
						Languages(new[] { "sv_SE" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSweden).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressPolish18Identifier).
						DisplayName("BundledPageSet_Express_Polish_18").
						FullDisplayName("BundledPageSet_Express_Polish_18_Full").
						Languages(new[] { "pl_PL" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsPoland).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressJapaneseHiragana18Identifier).
						DisplayName("BundledPageSet_Express_Japanese_Hiragana_18").
						FullDisplayName("BundledPageSet_Express_Japanese_Hiragana_18_Full").
						Languages(new[] { "ja_JP" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsJapan).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressJapaneseKanji18Identifier).
						DisplayName("BundledPageSet_Express_Japanese_Kanji_18").
						FullDisplayName("BundledPageSet_Express_Japanese_Kanji_18_Full").
						Languages(new[] { "ja_JP" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsJapan).
						Build();

			// French-first Canadian bilingual entry, listing fr_CA before en_CA.
			yield return Express(PageSetContentIdentifiers.ExpressCanadaFrenchEnglishBilingual18Identifier).
						DisplayName("BundledPageSet_Express_Canada_French_English_Bilingual_18").
						FullDisplayName("BundledPageSet_Express_Canada_French_English_Bilingual_18_Full").
						Languages(new[] { "fr_CA", "en_CA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsCanada).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressNorwegianBokmal18Identifier).
						DisplayName("BundledPageSet_Express_Norwegian_Bokmal_18").
						FullDisplayName("BundledPageSet_Express_Norwegian_Bokmal_18_Full").
						Languages(new[] { "nb_NO" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsNorway).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressPortuguesePortugal18Identifier).
						DisplayName("BundledPageSet_Express_Portuguese_Portugal_18").
						FullDisplayName("BundledPageSet_Express_Portuguese_Portugal_18_Full").
						Languages(new[] { "pt_PT" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsPortugal).
						Build();

			// The Slovenian and Ukrainian pairs are split into female and male entries by
			// identifier and display-name key only; none of these calls Gender.
			yield return Express(PageSetContentIdentifiers.ExpressSlovenian18FemaleIdentifier).
						DisplayName("BundledPageSet_Express_Slovenian_18_Female").
						FullDisplayName("BundledPageSet_Express_Slovenian_18_Female_Full").
						Languages(new[] { "sl_SI" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSlovenia).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressSlovenian18MaleIdentifier).
						DisplayName("BundledPageSet_Express_Slovenian_18_Male").
						FullDisplayName("BundledPageSet_Express_Slovenian_18_Male_Full").
						Languages(new[] { "sl_SI" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsSlovenia).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressUkrainian18MaleIdentifier).
						DisplayName("BundledPageSet_Express_Ukrainian_18_Male").
						FullDisplayName("BundledPageSet_Express_Ukrainian_18_Male_Full").
						Languages(new[] { "uk_UA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUkraine).
						Build();

			yield return Express(PageSetContentIdentifiers.ExpressUkrainian18FemaleIdentifier).
						DisplayName("BundledPageSet_Express_Ukrainian_18_Female").
						FullDisplayName("BundledPageSet_Express_Ukrainian_18_Female_Full").
						Languages(new[] { "uk_UA" }).
						RecommendedSymbolSets(SymbolSetIdentifiers.PcsUkraine).
						Build();
		}
		#endregion

		/// <summary>
		/// Holds the result of one folder scan: the identifier-to-page-set map used for lookups and
		/// the descriptor set used for membership tests. The outer class creates it once and only
		/// reads it afterwards.
		/// </summary>
		private class BundledPageSetInfo
		{
			/// <summary>
			/// Stores the two collections as given, without copying, so the map and set built in
			/// InitializePageSets are the ones queried later.
			/// </summary>
			public BundledPageSetInfo(Dictionary<string, PageSetInfo> pageSetsByContentIdentifier, HashSet<IPageSetDescriptor> pageSetDescriptors)
			{
				PageSetsByContentIdentifier=pageSetsByContentIdentifier;
				PageSetDescriptors=pageSetDescriptors;
			}

			/// <summary>
			/// Keyed by each found file's content identifier; a value's Metadata is null when the
			/// catalogue has no entry for that identifier.
			/// </summary>
			public Dictionary<string, PageSetInfo> PageSetsByContentIdentifier { get; }
			/// <summary>
			/// Every descriptor created from the folder scan, including those whose identifiers
			/// have no catalogue metadata.
			/// </summary>
			public HashSet<IPageSetDescriptor> PageSetDescriptors { get; }
		}
	}
}
