using Microsoft.Extensions.Logging.Abstractions;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

/// <summary>
/// Brains behind the New User Wizard. It will manage what's valid and invalid based on the user's selections
/// for both selecting an experience (<see cref="PageSetInfo"/>) and setting profile preferences (<see cref="AccessMethodType"/>).
/// </summary>
public class NewUserWizardContentEngine
{
	private readonly NewUserWizardViewModel.OnPageSetChanged _onPageSetChanged;
	private readonly NewUserWizardProductManager _productManager;

	private Dictionary<PageSetCategory, NewUserWizardPageSetCategoryGrouping>? _filteredPageSetsByCategory;
	private Dictionary<UserCommunicationType, List<PageSetInfo>>? _filteredPageSetsByCommunicationType;
	private IEnumerable<PageSetInfo>? _pageSetsForLanguage;
	private PageSetInfo _selectedPageSet;

	public NewUserWizardContentEngine(NewUserWizardProductManager productManager, NewUserWizardViewModel.OnPageSetChanged onPageSetChanged)
	{
		_productManager = productManager;
		_onPageSetChanged = onPageSetChanged;
	}

	public CultureInfo? SelectedLanguage { get; private set; }

	public UserCommunicationType SelectedCommunicationType { get; private set; }

	public AccessMethodType SelectedAccessMethod { get; private set; }

	public NewUserWizardPageSetCategoryGrouping? SelectedCategory { get; private set; }

	public IReadOnlyList<UserCommunicationType>? ApplicableCommunicationTypes { get; private set; }

	public IReadOnlyList<NewUserWizardPageSetCategoryGrouping>? ApplicablePageSetCategories { get; private set; }

	public IReadOnlyList<PageSetInfo>? ApplicablePageSets { get; private set; }

	/// <remarks>
	/// Will only return one value per logical set of page sets within the same category whose languages are completely equivalent.
	/// For example, Snap's "ELIS - Picture" provides both "en" and "en-GB" content. If the user selects English, this property will only
	/// return one of those two candidates.
	/// </remarks>
	public PageSetInfo SelectedPageSet
	{
		get => _selectedPageSet;
		// Every assignment invokes the callback, including resets to Empty. So each reset in the
		// methods below also notifies the listener.
		private set
		{
			_selectedPageSet = value;

			_onPageSetChanged.Invoke(_selectedPageSet);
		}
	}

	/// <summary>
	/// Returns false for an unknown key or the current language. Otherwise it clears the type,
	/// category and page set, then rebuilds the per-type index. A single applicable type is
	/// selected automatically, which can cascade into category and page set.
	/// </summary>
	public bool SetLanguageKey(string languageKey)
	{
		var cultureInfo = LanguageUtilities.TryGetCultureInfo(languageKey);
		if (cultureInfo == null || cultureInfo.Equals(SelectedLanguage))
		{
			return false;
		}

		SelectedCommunicationType = UserCommunicationType.Unspecified;
		SelectedCategory = null;
		SelectedPageSet = PageSetInfo.Empty;
		// Assigned after the resets and before filtering, because the filter and the
		// recommendation read it.
		SelectedLanguage = cultureInfo;

		_pageSetsForLanguage = FilterPageSetsByLanguage(SelectedLanguage);

		_filteredPageSetsByCommunicationType = _pageSetsForLanguage.GroupBy(ps => ps.Metadata.CommunicationType)
			.ToDictionary(group => group.Key, group => group.ToList());

		ApplicableCommunicationTypes = _filteredPageSetsByCommunicationType.Keys.ToList();

		// Auto-select single options
		if (ApplicableCommunicationTypes.Count == 1)
		{
			SetCommunicationType(ApplicableCommunicationTypes[0]);
		}

		return true;
	}

	/// <summary>
	/// Requires a prior successful SetLanguageKey; until then the index is null and this throws.
	/// Returns false when the type is already selected or has no page sets for the language.
	/// </summary>
	public bool SetCommunicationType(UserCommunicationType communicationType)
	{
		if (communicationType == SelectedCommunicationType
			|| !_filteredPageSetsByCommunicationType!.TryGetValue(communicationType, out var pageSetsForCommunicationType))
		{
			return false;
		}

		SelectedCategory = null;
		SelectedPageSet = PageSetInfo.Empty;
		SelectedCommunicationType = communicationType;

		// Categories are grouped only within the chosen communication type.
		_filteredPageSetsByCategory = pageSetsForCommunicationType.GroupBy(ps => ps.Metadata.Category)
			.ToDictionary(group => group.Key, group => new NewUserWizardPageSetCategoryGrouping(group.Key, group));

		ApplicablePageSetCategories = _filteredPageSetsByCategory.Values.ToList();

		// Auto-select single options
		if (ApplicablePageSetCategories.Count == 1)
		{
			SetCategory(ApplicablePageSetCategories[0]
				.Category);
		}

		return true;
	}

	public bool SetAccessMethod(AccessMethodType accessMethod)
	{
		if (accessMethod == SelectedAccessMethod)
		{
			return false;
		}

		SelectedAccessMethod = accessMethod;

		// If a page set is already selected it means the user re-navigated back to the first page
		// and selected a new access method. In that case, we don't want to override anything
		// they may have done before.
		// In the case of Hearing, no page sets will allow for selection, so don't run the recommendation logic
		if (_filteredPageSetsByCommunicationType == null || SelectedPageSet.Descriptor != null)
		{
			return false;
		}

		if (!_filteredPageSetsByCommunicationType.TryGetValue(SelectedCommunicationType, out var applicablePageSets))
		{
			return false;
		}

		var recommendedPageSet = MaybeRecommendPageSet(applicablePageSets);
		if (recommendedPageSet.Descriptor != null)
		{
			// This must come before the assignment below. SetCategory picks its own page set,
			// which would otherwise replace the recommendation.
			SetCategory(recommendedPageSet.Metadata.Category);
			SelectedPageSet = recommendedPageSet;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Requires a prior successful SetCommunicationType. Reselecting the current category returns
	/// false and leaves the page set untouched.
	/// </summary>
	public bool SetCategory(PageSetCategory pageSetCategory)
	{
		if (pageSetCategory == SelectedCategory?.Category || !_filteredPageSetsByCategory!.TryGetValue(pageSetCategory, out var grouping))
		{
			return false;
		}

		SelectedCategory = grouping;
		ApplicablePageSets = grouping.PageSets;

		if (ApplicablePageSets.Count == 1)
		{
			// Auto-select single options
			SelectedPageSet = ApplicablePageSets[0];
		}
		else
		{
			SelectedPageSet = MaybeRecommendPageSet(ApplicablePageSets);
		}

		return true;
	}

	/// <summary>
	/// Keeps only sets that list the selected access method and are licensed. SelectedLanguage must
	/// already be set. Lower category order wins. Within a category, sets whose first language code
	/// equals the conformed language name sort first.
	/// </summary>
	private PageSetInfo MaybeRecommendPageSet(IEnumerable<PageSetInfo> availablePageSets)
	{
		var pageSetsWithValidAccessMethod = new List<PageSetInfo>();
		pageSetsWithValidAccessMethod.AddRange(availablePageSets.Where(ps => ps.Metadata.RecommendedAccessMethods.Contains(SelectedAccessMethod)
			&& _productManager.IsPageSetLicensed(ps.Metadata)));

		var isoLanguageCode = SelectedLanguage!.Name.ConformToIso();

		// At this point, the page sets are pre-filtered for language and product availability.
		// We know we have at least one valid candidate here. If more than one, recommend the one in the user's cultural context.
		return pageSetsWithValidAccessMethod.OrderBy(ps => ps.Metadata.Category)
			.ThenBy(ps => ps.Metadata.OrderedLanguageCodes[0] == isoLanguageCode ? -1 : 0)
			.FirstOrDefault();
	}

	/// <summary>
	/// Each rule below returns on its first match. So the bilingual exceptions are accepted before
	/// the es-US exclusion or the primary-language test can reject them. Every set is expected to
	/// list at least one language code.
	/// </summary>
	private static IEnumerable<PageSetInfo> FilterPageSetsByLanguage(CultureInfo selectedLanguage)
	{
		// Split filtering logic into two steps: First, all page sets whose primary language matches that of the user.
		var matchingPageSets = GetAvailableBundledPageSets().Where(ps =>
			{
				if (selectedLanguage.TwoLetterISOLanguageName is "en" or "es")
				{
					// MultiPoint 30, 40, and 66 have a singular "Spanish-English Bilingual" page set that should show up for both languages
					if (ps.Descriptor.ContentIdentifier == PageSetContentIdentifiers.MP30SpanishEnglishBilingualIdentifier
						|| ps.Descriptor.ContentIdentifier == PageSetContentIdentifiers.MP40SpanishEnglishBilingualIdentifier
						|| ps.Descriptor.ContentIdentifier == PageSetContentIdentifiers.MP66SpanishEnglishBilingualIdentifier)
					{
						return true;
					}
				}

				if (selectedLanguage.TwoLetterISOLanguageName is "en" or "es")
				{
					// Express 18 has a singular "Spanish-English Bilingual" page set that should show up for both languages
					if (ps.Descriptor.ContentIdentifier == PageSetContentIdentifiers.ExpressSpanishEnglishBilingual18Identifier)
					{
						return true;
					}
				}

				// Selecting es-US hides participation-outcome sets whose primary code is es-ES.
				// Other Spanish sets still reach the primary-language test.
				if (ps.Metadata.Category == PageSetCategory.ParticipationOutcomes
					&& selectedLanguage.Name == "es-US"
					&& ps.Metadata.OrderedLanguageCodes.FirstOrDefault()!.Replace('_', '-') == "es-ES")
				{
					return false;
				}

				if (ps.Metadata.Category == PageSetCategory.Aphasia && selectedLanguage.TwoLetterISOLanguageName is "en" or "es")
				{
					// Aphasia has a singular "English-Spanish Bilingual" page set that should show up for both languages
					if (ps.Descriptor.ContentIdentifier == PageSetContentIdentifiers.AphasiaEnglishSpanishBilingualIdentifier)
					{
						return true;
					}
				}

				if (ps.Metadata.Category == PageSetCategory.Express && selectedLanguage.TwoLetterISOLanguageName is "en" or "fr")
				{
					// Express Canada has a singular "French-English Bilingual" page set that should show up for both languages
					if (ps.Descriptor.ContentIdentifier == PageSetContentIdentifiers.ExpressCanadaFrenchEnglishBilingual18Identifier)
					{
						return true;
					}
				}

				// Otherwise the neutral form of the first language code is compared, ignoring
				// case, with the selected two-letter code.
				var primaryLanguage = LanguageUtilities.GetNeutralLanguage(ps.Metadata.OrderedLanguageCodes.FirstOrDefault());

				return string.Equals(selectedLanguage.TwoLetterISOLanguageName, primaryLanguage, StringComparison.OrdinalIgnoreCase);
			})
			.ToList();

		// Second, of all the page sets whose primary language matches that of the user, if there's one with a corresponding bundled file for that
		// language's culture, prefer that page set over the "base" language.
		// Example: If a user selects "English", they may see a page set declared as having "en" or "en-GB" as its primary language,
		// and they will receive Snap's "en-GB" edition of the page set (e.g. - "Tuterov" vs. "Tutorial" or "Colour" vs. "Color").
		// Example: If a user selects "English" and a page set's OrderedLanguageCodes are ["es", "en"], don't show them the page because its primary language doesn't match.
		var pageSetsToFilterOut = new List<PageSetInfo>();
		// Each pair is compared once. A pair collapses only if one side's primary code, after
		// ConformToDotNet, equals the selected culture name and the two differ in nothing else.
		// Example: selecting en-GB with sets ["en"] and ["en-GB"] drops the "en" set. Selecting
		// en-US keeps both, since neither matches exactly.
		for (int i = 0; i < matchingPageSets.Count - 1; i++)
		{
			var possibleDuplicatePageSet1 = matchingPageSets[i];
			var possibleDuplicatePageSet1HasExactCultureMatch = possibleDuplicatePageSet1.Metadata.OrderedLanguageCodes[0].ConformToDotNet() == selectedLanguage.Name;

			for (int j = i + 1; j < matchingPageSets.Count; j++)
			{
				var possibleDuplicatePageSet2 = matchingPageSets[j];
				var possibleDuplicatePageSet2HasExactCultureMatch = possibleDuplicatePageSet2.Metadata.OrderedLanguageCodes[0].ConformToDotNet() == selectedLanguage.Name;

				if ((possibleDuplicatePageSet1HasExactCultureMatch || possibleDuplicatePageSet2HasExactCultureMatch)
					&& PageSetsAreEffectivelyEqualExceptUnilingualRegion(possibleDuplicatePageSet1.Metadata, possibleDuplicatePageSet2.Metadata))
				{
					if (!possibleDuplicatePageSet1HasExactCultureMatch)
					{
						pageSetsToFilterOut.Add(possibleDuplicatePageSet1);
					}
					else
					{
						pageSetsToFilterOut.Add(possibleDuplicatePageSet2);
					}
				}
			}
		}

		// A set flagged by several pairs is still removed once, and Except yields distinct
		// results.
		return matchingPageSets.Except(pageSetsToFilterOut);
	}

	private static IEnumerable<PageSetInfo> GetAvailableBundledPageSets()
	{
		// Read once, outside the filter. On that build the category checked below is withheld
		// entirely.
		var isIosEnterpriseApp = SnapProductHelper.IsIosEnterpriseApp;

		return CoreIoc.Provider.Resolve<IBundledPageSetService>()
			.GetBundledPageSets()
			.Where(ps =>
			{
				return !isIosEnterpriseApp || ps.Metadata.Category != PageSetCategory.MotorPlanning;
			});
	}

	private static bool PageSetsAreEffectivelyEqualExceptUnilingualRegion(BundledPageSetMetadata metadataX, BundledPageSetMetadata metadataY)
	{
		// Only single-language sets qualify, so bilingual sets are never collapsed. The codes must
		// differ, so two sets with the same code are never treated as regional variants. Access
		// methods and grid dimensions must match in the same order.
		return metadataX.OrderedLanguageCodes.Length == 1
			&& metadataY.OrderedLanguageCodes.Length == 1
			&& metadataX.OrderedLanguageCodes[0] != metadataY.OrderedLanguageCodes[0]
			&& metadataX.Category == metadataY.Category
			&& metadataX.CommunicationType == metadataY.CommunicationType
			&& metadataX.RecommendedAccessMethods.SequenceEqual(metadataY.RecommendedAccessMethods)
			&& metadataX.RecommendedGridDimensions.SequenceEqual(metadataY.RecommendedGridDimensions)
			&& metadataX.RecommendedProduct == metadataY.RecommendedProduct
			&& metadataX.RequiredProduct == metadataY.RequiredProduct
			&& metadataX.SpeakingGender == metadataY.SpeakingGender
			&& metadataX.SymbolType == metadataY.SymbolType
			&& metadataX.IsHighContrast == metadataY.IsHighContrast;
	}
}

/// <summary>
/// Wraps all of the page sets that fall under a single category.
/// </summary>
public class NewUserWizardPageSetCategoryGrouping
{
	public NewUserWizardPageSetCategoryGrouping(PageSetCategory category, IEnumerable<PageSetInfo> pageSets)
	{
		Category = category;
		PageSets = pageSets.ToList();

		// Categories without their own mapping fall back to the general product value.
		Product = ToSnapProduct(Category);
	}

	public PageSetCategory Category { get; }

	public IReadOnlyList<PageSetInfo> PageSets { get; }

	public SnapProduct Product { get; }

	private static SnapProduct ToSnapProduct(PageSetCategory category)
	{
		return category switch
		{
			PageSetCategory.Express => SnapProduct.Express,
			PageSetCategory.MotorPlanning => SnapProduct.MultiPoint,
			_ => SnapProduct.Snap,
		};
	}
}
