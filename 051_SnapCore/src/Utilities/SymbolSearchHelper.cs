/*
 * Turns typed search terms into symbol-library or web image results, reporting each search through
 * the willPerformSearch and didPerformSearch callbacks. PerformSearch starts a debounced task that
 * waits 750 ms and drops its term if a newer one arrived meanwhile. PerformConsolidatedSearch then
 * keeps at most one search running: a new term replaces the single pending search and cancels the
 * running one, and the loop that owns the running search starts the pending one when it ends.
 * Library searches merge images embedded in the page set with language-model symbol matches; other
 * modes query QuadaDorApi for web images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;
using Briteza.SenseModel;

namespace Snap.Core.Utilities
{

	public class SymbolSearchHelper
	{
		private readonly ILogger<SymbolSearchHelper> _logger;

		private readonly Action<SymbolSearchResult> _didPerformSearch;
		private readonly ILanguageModel _languageModel;

		/// <summary>
		/// Holds, per mode, the term of the last search that reached its finally block, whether it
		/// succeeded, failed or was cancelled.
		/// </summary>
		private readonly Dictionary<SymbolSearchMode, string> _lastSearchTermForMode;
		private readonly QuadaDorApi _quadaDorApi;
		private readonly string _ownerName;
		private readonly PageSet _pageSet;

		private readonly SenseModel _senseModel;

		private readonly ISymbolService _symbolService;

		private readonly IUser _user;
		private readonly Action<string> _willPerformSearch;

		/// <summary>
		/// Token source of the running search; only the loop in PerformConsolidatedSearch creates
		/// it, and a newer search or CancelSearch cancels it.
		/// </summary>
		private CancellationTokenSource _currentSearchCts;

		private Task _currentSearchTask;

		/// <summary>
		/// At most one queued search; a newer call overwrites it, so intermediate terms are never
		/// run.
		/// </summary>
		private Func<CancellationToken, Task> _pendingSearchTask;

		/// <summary>
		/// Latest trimmed term given to PerformDelayedSearch, compared after the delay to detect a
		/// newer call.
		/// </summary>
		private string _pendingSearchTerm;

		/// <summary>
		/// Every argument except ownerName must be non-null; ownerName only appears in log
		/// messages.
		/// </summary>
		public SymbolSearchHelper(string ownerName, IUser user, PageSet pageSet, ILanguageModel languageModel,ISymbolService symbolService, SenseModel senseModel, QuadaDorApi quadaDorApi, Action<string> willPerformSearch, Action<SymbolSearchResult> didPerformSearch)
		{
			_ownerName = ownerName;
			_logger = CoreIoc.Provider.Resolve<ILogger<SymbolSearchHelper>>();
			_user = user ?? throw new ArgumentNullException(nameof(user));
			_pageSet = pageSet ?? throw new ArgumentNullException(nameof(pageSet));
			_languageModel = languageModel ?? throw new ArgumentNullException(nameof(languageModel));
			_symbolService = symbolService ?? throw new ArgumentNullException(nameof(symbolService));
			_senseModel = senseModel ?? throw new ArgumentNullException(nameof(senseModel));
			_quadaDorApi = quadaDorApi ?? throw new ArgumentNullException(nameof(quadaDorApi));
			_willPerformSearch = willPerformSearch ?? throw new ArgumentNullException(nameof(willPerformSearch));
			_didPerformSearch = didPerformSearch ?? throw new ArgumentNullException(nameof(didPerformSearch));
			_lastSearchTermForMode = new Dictionary<SymbolSearchMode, string>();
		}

		public Task SearchTask { get; private set; }

		public void PerformSearch(string searchTerm, SymbolSearchMode searchMode)
		{
			_logger.LogInformation($@"PerformSearch, Owner: {_ownerName}");
			SearchTask = PerformDelayedSearch(searchTerm, searchMode);
			SearchTask.FireAndForget(_logger);
		}

		/// <summary>
		/// Drops the queued search and cancels the running one; once past its opening checks, a
		/// running search still reaches its finally block and calls didPerformSearch, with a
		/// cancellation result if its work observed the token.
		/// </summary>
		public void CancelSearch()
		{
			_pendingSearchTask = null;
			_currentSearchCts?.Cancel();
			_currentSearchCts = null;
		}

		public void ClearLastSearchTerm()
		{
			_lastSearchTermForMode.Clear();
		}

		private async Task PerformDelayedSearch(string searchTerm, SymbolSearchMode searchMode)
		{
			searchTerm = (searchTerm?.Trim()) ?? "";
			_pendingSearchTerm = searchTerm;
			var initialSearchTerm = _pendingSearchTerm;
			await Task.Delay(750);
			var latestSearchTerm = _pendingSearchTerm;
			// Debounce: typing "ca" then "cat" within 750 ms makes the first call find "cat" here
			// and return, so only "cat" is searched.
			if (!string.Equals(initialSearchTerm, latestSearchTerm))
				return;
			await PerformConsolidatedSearch(latestSearchTerm, searchMode);
		}

		private async Task PerformConsolidatedSearch(string searchTerm, SymbolSearchMode searchMode)
		{
			// Wrapped as a delegate so the loop below can start it with a fresh token; it returns
			// without calling either callback if already cancelled or if this term was the last
			// one recorded for the mode.
			_pendingSearchTask = async ct =>
			{
				if (ct.IsCancellationRequested) return;
				if (_lastSearchTermForMode.TryGetValue(searchMode, out var lastSearchTerm) && string.Equals(searchTerm, lastSearchTerm))
					return;

				_willPerformSearch(searchTerm);
				SymbolSearchResult result = null;
				try
				{
					// A blank term leaves result null, so didPerformSearch receives null and the
					// empty term is recorded for the mode.
					if (!string.IsNullOrWhiteSpace(searchTerm))
					{
						if (searchMode == SymbolSearchMode.SymbolLibrary)
						{
							_logger.LogInformation($@"DoPerformSearch in Symbol library and embedded content, Owner: {_ownerName}");
							var embeddedSymbolResults = SearchEmbeddedImages(searchTerm, _pageSet, ct);
							var languageModelSymbolSearchResults = await DoLanguageModelSymbolSearch(searchTerm, _pageSet, _languageModel, ct);
							// Embedded results are concatenated ahead of language-model results,
							// duplicates by image identifier are removed, and each remaining image
							// is colourised for the current page.
							var allSymbolResults = SnapExtensions.DistinctBy(embeddedSymbolResults.Concat(languageModelSymbolSearchResults), x => x.Image.Identifier)
								.Select(s => new SymbolLibrarySearchResult(TryColorizeImage(s.Image), s.SenseLabel)).AsReadOnlyList();
							result = new SymbolSearchResult(searchTerm, allSymbolResults);
						}
						else
						{
							_logger.LogInformation($@"DoPerformSearch in Web, Owner: {_ownerName}");
							// The language code is the model's name converted by ConformToIso;
							// cancellation is checked again after the request returns.
							var webImageSearchResult = await DoWebImageSearch(searchTerm, _languageModel.Name.ConformToIso(), ct);
							ct.ThrowIfCancellationRequested();

							result = new SymbolSearchResult(searchTerm, webImageSearchResult);
						}
					}
				}
				catch (OperationCanceledException ex)
				{
					_logger.LogTrace($@"DoPerformSearch canceled, Owner: {_ownerName}");
					result = new SymbolSearchResult(searchTerm, ex);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, $@"DoPerformSearch failed, Owner: {_ownerName}");
					result = new SymbolSearchResult(searchTerm, QuadaDor.MaybeTranslateQuadaDorException(ex));
				}
				finally
				{
					// Recorded even on failure or cancellation, so repeating the same term does
					// nothing until ClearLastSearchTerm runs or another term is searched in this
					// mode.
					_lastSearchTermForMode[searchMode] = searchTerm;
					_didPerformSearch(result);
				}
			};
			// If a search is running, only cancel it and return; the delegate set above is started
			// by the loop of the call that owns the running search once that search ends. The body
			// runs at most once.
			while (_currentSearchTask != null)
			{
				_currentSearchCts?.Cancel();
				_currentSearchCts = null;
				return;
			}

			// Runs queued searches one after another; each await lets a newer call replace
			// _pendingSearchTask, which this loop then starts with a new token source.
			while (_pendingSearchTask != null)
			{
				_currentSearchCts = new CancellationTokenSource();
				_currentSearchTask = _pendingSearchTask(_currentSearchCts.Token);
				_pendingSearchTask = null;
				await _currentSearchTask;
				_currentSearchTask = null;
				_currentSearchCts = null;
			}
		}

		/// <summary>
		/// Static, so the lock is shared by every helper instance.
		/// </summary>
		private static object _librarySearchSyncRoot = new object();
		private static readonly int _maxSymbolSearchTokens = 30;

		/// <summary>
		/// Matches buttons in the page set whose labels are like the term, ordered by the nullable
		/// first tuple item descending (nulls last), each paired with the button's string item as
		/// its label; safe search returns nothing.
		/// </summary>
		private IEnumerable<SymbolLibrarySearchResult> SearchEmbeddedImages(string searchTerm, PageSet pageSet, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			if (_user.Settings.SafeSearch)
				return Enumerable.Empty<SymbolLibrarySearchResult>();
			var orderedLibraries = _symbolService.LibrariesInstalled(_user.Settings?.PreferredLibraryOrder);

			var userFilterTags = _user.Settings?.FilterTags?.ToArray() ?? Array.Empty<Tag>();
			return pageSet.FindEmbeddedImagesOnButtonsWithLabelLike(searchTerm)
				.OrderByDescending(s => s.Item1)
				.Select(s => new
				{
					EmbeddedImage = s.Item3,
					embeddedImageInfo =
					new Tuple<int?, int, string>(s.Item1, s.Item2, s.Item3)
				})
				.Select(s =>
				  new
				  {
					  s.EmbeddedImage,
					  Image = GetSymbolFromEmbeddedImageInfo(s.embeddedImageInfo)
				  })
				.Where(result => result.Image != null)
				.Select(result => new SymbolLibrarySearchResult(result.Image, result.EmbeddedImage))
				.WithCancellation(ct);

			// Resolves a match: an embedded image when the first item has a value, else an
			// embedded symbol with the second item's id, else a library lookup. A single-character
			// term searches library ids and takes the first with an embedded symbol; longer terms
			// use the library symbol for that id if it passes the user's filter tags.
			IBritezaImage GetSymbolFromEmbeddedImageInfo(Tuple<int?, int, string> embeddedImageInfo)
			{
				if (embeddedImageInfo.Item1.HasValue)
				{
					return pageSet.FindEmbeddedImage(embeddedImageInfo.Item1.Value);
				}
				var embeddedSymbol = pageSet.FindEmbeddedSymbol(embeddedImageInfo.Item2);
				if (embeddedSymbol != null)
					return embeddedSymbol;
				if (searchTerm.Trim().Length == 1)
				{
					var matchingLibrarySymbolIds = _symbolService.SearchIds(searchTerm, pageSet.LanguageModel.CultureInfo, orderedLibraries, userFilterTags, true);
					if (matchingLibrarySymbolIds.Any())
					{
						return matchingLibrarySymbolIds.Select(pageSet.FindEmbeddedSymbol).SkipWhile(s => s == null).FirstOrDefault();
					}
				}
				else
				{
					if (_symbolService.SymbolExists(embeddedImageInfo.Item2, userFilterTags, true, null))
						return _symbolService.GetSymbolImage(embeddedImageInfo.Item2);
				}
				return null;
			}
		}

		/// <summary>
		/// Runs on the thread pool with the token. TextToSearch may swap the language model and
		/// term; the callbacks expand related senses, map senses to library-ordered symbol ids, and
		/// resolve each id to a library image, or to an embedded symbol when safe search is off.
		/// </summary>
		private Task<IReadOnlyList<SymbolLibrarySearchResult>> DoLanguageModelSymbolSearch(string searchTerm, PageSet pageSet, ILanguageModel languageModel, CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();
			return Task.Run<IReadOnlyList<SymbolLibrarySearchResult>>(() =>
			{
				var orderedLibraries = _symbolService.LibrariesInstalled(_user.Settings?.PreferredLibraryOrder);

				var userSymbolTags = _user.Settings?.FilterTags?.ToList() ?? new List<Tag>();
				var userSafeSearch = _user.Settings?.SafeSearch ?? false;

				var lookupLanguageModel = languageModel;
				var lookupSearchTerm = searchTerm;
				var parsedSearchTerm = TextToSearch(searchTerm, ref lookupLanguageModel, ref lookupSearchTerm);

				var results =
					lookupLanguageModel.SymbolSearchWithLabels(
					  parsedSearchTerm,
					  senseId => _senseModel.GetAllRelatedSenseIdsForSymbolSearch(senseId).WithCancellation(ct),
		  senseIdWithLabel =>
					  {
						  ct.ThrowIfCancellationRequested();
						  var (senseId, label) = senseIdWithLabel;
						  var symbolIds = _senseModel.GetSymbolIdsForSenseId(senseId);
						  return _symbolService.OrderSymbolsByLib(symbolIds, orderedLibraries, null).Select(symbolId => new Tuple<int, string>(symbolId, label)).WithCancellation(ct);
					  },
		  (symbolIdWithLabel, excludeTagsRgEx) =>
					  {
						  ct.ThrowIfCancellationRequested();
						  var (symbolId, label) = symbolIdWithLabel;
						  IBritezaImage matchingSymbol = null;
						  if (_symbolService.SymbolExists(symbolId, userSymbolTags, userSafeSearch, excludeTagsRgEx))
						  {
							  matchingSymbol = _symbolService.GetSymbolImage(symbolId);
						  }
						  else if (!userSafeSearch)
						  {
							  matchingSymbol = pageSet.FindEmbeddedSymbol(symbolId);
						  }
						  return new Tuple<IBritezaImage, string>(matchingSymbol, label);
					  },
		  null,
		  s =>
		  {
			  // Text fallback: library ids matching the string plus ids above zero from buttons
			  // with similar labels, each labelled with the string itself.
			  ct.ThrowIfCancellationRequested();
			  return _symbolService.SearchIds(s, lookupLanguageModel.CultureInfo, orderedLibraries, userSymbolTags, userSafeSearch).Concat(pageSet.FindEmbeddedImagesOnButtonsWithLabelLike(s).Select(x => x.Item2).Where(a => a > 0)).Select(x => new Tuple<int, string>(x, s)).WithCancellation(ct);
		  }
		  , _maxSymbolSearchTokens);

				// ILanguageModel's SymbolSearchWithLabels doesn't appear to be thread-safe; executing the search in parallel
				// tends to result in SymbolLibrarySearchResult instances having symbol image from the wrong language model.
				lock (_librarySearchSyncRoot)
				{
					// Entries with no resolved image are dropped; ToList enumerates the results
					// while the lock is held.
					return results.Where(result => result.Item1 != null).Select(result => new SymbolLibrarySearchResult(result.Item1, result.Item2)).ToList();
				}
			}, ct);
		}

		private Task<QuadaDorWebImageSearchResult> DoWebImageSearch(string searchTerm, string isoLanguageCode, CancellationToken ct)
		{
			return _quadaDorApi.SearchWebImages(searchTerm, 0, 100, isoLanguageCode, ct);
		}

		/// <summary>
		/// Colour replacement uses the navigator's current page when there is one, else the page
		/// set itself.
		/// </summary>
		private IBritezaImage TryColorizeImage(IBritezaImage image)
		{
			if(image == null)
				return null;

			var currentPage = _pageSet.Navigator?.CurrentPage;
			IColorReplacementInfoProvider colorReplacementInfoProvider = currentPage ?? (IColorReplacementInfoProvider)_pageSet;
			return _pageSet.TryColorizeImage(image, colorReplacementInfoProvider);
		}

		/// <summary>
		/// Returns the term to search and may replace languageModel through the ref. For "#en_us#
		/// cat" with an fr-FR model and an en-US model available to the user, the model becomes
		/// en-US and "cat" is returned; otherwise the original text is searched unchanged.
		/// </summary>
		private string TextToSearch(string requestedSearchTerm, ref ILanguageModel languageModel, ref string sanitizedSearchTerm)
		{
			var components = ParseSearchComponents(requestedSearchTerm);
			// Switching needs a parsed prefix, a culture name differing case-sensitively from the
			// current model's, a known culture matching it ignoring case, and a language model the
			// user has for it.
			if (components.colorInLanguage != null && components.sanitizedSearchTerm != null && components.colorInLanguage != languageModel.CultureInfo.Name && CultureInfo.GetCultures(CultureTypes.AllCultures).Any(c => string.Equals(c.Name, components.colorInLanguage, StringComparison.OrdinalIgnoreCase)))
			{
				var maybeLanguageModel = _user.GetLanguageModel(components.colorInLanguage);

				if (maybeLanguageModel != null)
				{
					languageModel = maybeLanguageModel;
					sanitizedSearchTerm = components.sanitizedSearchTerm;
				}
			}

			return requestedSearchTerm == sanitizedSearchTerm ? requestedSearchTerm : sanitizedSearchTerm;
		}

		private static (string colorInLanguage, string sanitizedSearchTerm) ParseSearchComponents(string searchTerm)
		{
			// Matches "#", two letters, an optional "-" or "_", letters or digits, "#",
			// whitespace, then the term; "#FR# chat" gives ("fr", "chat").
			var match = Regex.Match(searchTerm, @"^#([a-zA-Z]{2})([-_]?)([a-zA-Z\d]*)#[\s]+([\s\S]+)$");
			if (!match.Success)
				return (null, null);
			//normalize culture  input ( capital 2nd member + '-' (i.e. en-US)
			return (match.Groups[1].Value.ToLower() + match.Groups[2].Value.Replace('_', '-') + match.Groups[3].Value.ToUpper(), match.Groups[4].Value);
		}
	}

}
