/*
 * Finds the buttons of a page set whose label matches a query and works out the shortest chain of
 * button presses from the current start pages to each one, then tracks that chain while the user
 * presses its buttons. Button labels, symbols, visibility and page layouts are read from SQLite
 * with hand-built SQL. Page-to-page navigation links are cached in a graph that is built lazily
 * and guarded by a lock. Label search runs one breadth-first pass from all start pages at once and
 * sorts hits by match quality and path length. A seeded ButtonSearchResult is stepped forward by
 * the command processor's post-process event until its target button is pressed or a wrong button
 * is pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Snap.Core.DataModel.SearchEngine.Impl
{
	public class PageSetSearchEngine : IPageSetSearchEngine, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Synthetic page id for the top bar node that BuildIndex adds. Buttons on it skip the
		/// layout visibility checks because it has no page layouts.
		/// </summary>
		private static readonly Int32 TopBarPageId = -1000;

		public static readonly Int32 TopBarGoHomeButtonId = -2000;

		public static readonly Int32 TopBarDashboardButtonId = -2001;

		/// <summary>
		/// Bound in DoButtonLinks: a link stored with this unique id resolves to the page set's
		/// active home page.
		/// </summary>
		public static readonly Guid SearchableHomePageUniqueId = new Guid("3ACAF8DF-164B-4C93-A40E-356C547E1D84");

		/// <summary>
		/// Bound in DoButtonLinks: a link stored with this unique id resolves to the page set's
		/// keyboard page.
		/// </summary>
		public static readonly Guid SearchableKeyboardPageUniqueId = new Guid("9617A618-7107-43E6-A5FB-CBFA077215D3");

		/// <summary>
		/// Passed as the destructor argument of BindText16; SQLite treats -1 as SQLITE_TRANSIENT
		/// and keeps its own copy of the bound text.
		/// </summary>
		private static readonly IntPtr NegativePointer = new IntPtr(-1);

		/// <summary>
		/// Library symbol ids checked by IsExplicitSymbol. When filterExplicitSymbols is set,
		/// buttons whose symbol resolves to one of these ids are left out of label search results.
		/// </summary>
		private static readonly HashSet<Int32> ExplicitSymbolIDs = new HashSet<Int32>() {
			1139, 1140,
			2744, 2748, 2749, 2757, 2758, 2759, 2762, 2765, 2769,
			10804, 10808, 10809, 10810,
			19145, 19146,
			31014, 31015, 31016, 31018, 31020, 31021, 31022, 31023, 31024, 31025, 31026, 31027, 31028, 31029, 31030, 31033, 31036, 31037,
			31038, 31039, 31042, 31047, 31048, 31059, 31067, 31068, 31070, 31071, 31073, 31074, 31076, 31079, 31080, 31083, 31085, 31087, 31088, 31093, 31095, 31242,
			31253, 31256, 31257, 31258, 31259, 31260, 31267, 31269, 31272, 31273, 31275, 31276, 31278, 31280, 31284, 31299, 31315, 31316, 31407, 44782, 45039, 45040,
			45042, 45053, 45059, 57281, 57338, 78933, 78934, 78935, 78936, 78937, 78943, 78944, 78945, 78946, 78947, 78951, 78952, 78953, 78954, 78955
		};

		/// <summary>
		/// These descriptors supply the table and column names that the SQL strings below are
		/// assembled from.
		/// </summary>
		private static readonly TableColumn PageIdTblCol = TableColumn.Factory<Page, Int32>(page => page.Id);

		private static readonly TableColumn PageUniqueIdTblCol = TableColumn.Factory<Page, Guid>(page => page.UniqueId);

		private static readonly TableColumn ButtonIdTblCol = TableColumn.Factory<EntityModel.Button, Int32>(button => button.Id);

		private static readonly TableColumn ButtonElementReferenceIdTblCol = TableColumn.Factory<EntityModel.Button, Int32>(button => button.ElementReferenceId);

		private static readonly TableColumn ButtonLabelTblCol = TableColumn.Factory<EntityModel.Button, String>(button => button.Label);

		private static readonly TableColumn ButtonStyleFlagsTblCol = TableColumn.Factory<EntityModel.Button, ButtonCommandFlags>(button => button.CommandFlags);

		private static readonly TableColumn ButtonLibrarySymbolIdTblCol = TableColumn.Factory<EntityModel.Button, Int32>(button => button.LibrarySymbolId);

		private static readonly TableColumn ButtonPageSetImageIdTblCol = TableColumn.Factory<EntityModel.Button, Int32>(button => button.PageSetImageId);

		private static readonly TableColumn ButtonActiveContentTypeTblCol = TableColumn.Factory<EntityModel.Button, ActiveContentType>(button => button.ActiveContentType);

		private static readonly TableColumn PageLayoutIdTblCol = TableColumn.Factory<PageLayout, Int32>(pageLayout => pageLayout.Id);

		private static readonly TableColumn PageLayoutPageIdTblCol = TableColumn.Factory<PageLayout, Int32>(pageLayout => pageLayout.PageId);

		private static readonly TableColumn PageLayoutSettingTblCol = TableColumn.Factory<PageLayout, PageLayoutSetting>(pageLayout => pageLayout.PageLayoutSetting);

		private static readonly TableColumn ElementPlacementVisibleTblCol = TableColumn.Factory<ElementPlacement, Boolean>(
			elementPlacement => elementPlacement.Visible
		);

		private static readonly TableColumn ElementPlacementPageLayoutIdTblCol = TableColumn.Factory<ElementPlacement, Int32>(
			elementPlacement => elementPlacement.PageLayoutId
		);

		private static readonly TableColumn ElementPlacementElementReferenceIdTblCol = TableColumn.Factory<ElementPlacement, Int32>(
			elementPlacement => elementPlacement.ElementReferenceId
		);

		private static readonly TableColumn ElementReferenceIdTblCol = TableColumn.Factory<ElementReference, Int32>(
			reference => reference.Id
		);

		private static readonly TableColumn ElementReferencePageIdTblCol = TableColumn.Factory<ElementReference, Int32>(
			reference => reference.PageId
		);

		/// <summary>
		/// Navigation graph keyed by source page id. Each node lists the button links leaving that
		/// page, and pages with no outgoing links have no entry. It stays null until Index is first
		/// read.
		/// </summary>
		private Dictionary<Int32, PageNode> _index;

		/// <summary>
		/// Set only by SeedSearchFromButtonCommand. Presses of this button neither advance nor
		/// clear the active search.
		/// </summary>
		private Int32? _searchInitiatorButtonId;

		private ButtonSearchResult _searchResult;

		/// <summary>
		/// Index into the current highlight list of the button the user is expected to press next.
		/// </summary>
		private Int32 _searchStep;

		/// <summary>
		/// Zero means no button is highlighted.
		/// </summary>
		private Int32 currentButtonHighlightId;

		private readonly Object _indexLock = new Object();

		public PageSetSearchEngine(IPageSetNavigator pageSetNavigator)
		{
			PageSet = pageSetNavigator.PageSet;
			// Every processed button command is fed back into the search so the highlight can
			// advance; Dispose removes this handler.
			PageSet.CommandProcessor.OnPostProcessButtonCommands += PostProcessButtonCommands;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Builds the graph on first use. The lock keeps concurrent readers from building it twice
		/// and pairs with ResetIndex, which clears it under the same lock.
		/// </summary>
		private Dictionary<Int32, PageNode> Index
		{
			get
			{
				lock (_indexLock)
				{
					if (_index == null)
						_index = BuildIndex();
					return _index;
				}
			}
		}

		public IPageSet PageSet { get; }

		public Int32 CurrentButtonHighlightId
		{
			get => currentButtonHighlightId;
			set
			{
				if (currentButtonHighlightId == value) return;
				currentButtonHighlightId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// True only while a search started by a button command is active; ClearSearchResult turns
		/// it off.
		/// </summary>
		public Boolean AccessibleSearchForceEnabled => _searchInitiatorButtonId.HasValue;

		public ButtonSearchResult SearchResult
		{
			get => _searchResult;
			private set
			{
				// Assigning a new result restarts at step 0 and highlights the first button of its
				// path, or nothing when the result or its highlights are null.
				if (Object.Equals(_searchResult, value)) return;
				_searchStep = 0;
				_searchResult = value;
				OnPropertyChanged();

				if (_searchResult?.Highlights != null)
					CurrentButtonHighlightId = _searchResult.Highlights.GetButtonIdAt(_searchStep);
				else
					CurrentButtonHighlightId = 0;
			}
		}

		public void PostProcessButtonCommands(EntityModel.Button button)
		{
			PostProcessButtonCommands(button.Id);
		}

		/// <summary>
		/// Steps through the highlighted path. For highlights [A, B, T] with target T: pressing A
		/// at step 0 moves to step 1 and highlights B, pressing B highlights T, and pressing T
		/// clears the search. Any other button clears it at once.
		/// </summary>
		public void PostProcessButtonCommands(Int32 buttonId)
		{
			if (_searchResult == null) return;

			// The button that launched the search also sends commands; without this check its own
			// press would be taken as a wrong step and end the search.
			if (_searchInitiatorButtonId == buttonId) return;

			if (_searchResult.Highlights.GetButtonIdAt(_searchStep) != buttonId)
			{
				ClearSearchResult();
				return;
			}

			// The target is the last entry of the path, so pressing it ends the search instead of
			// stepping past the end.
			if (_searchResult.TargetButtonId == buttonId)
			{
				ClearSearchResult();
				return;
			}

			_searchStep++;
			CurrentButtonHighlightId = _searchResult.Highlights.GetButtonIdAt(_searchStep);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void SeedSearch(ButtonSearchResult seedSearchResult)
		{
			SearchResult = seedSearchResult;
		}

		/// <summary>
		/// The initiator must be stored before the result is assigned so that
		/// AccessibleSearchForceEnabled is already true when the property change fires.
		/// </summary>
		public void SeedSearchFromButtonCommand(Int32 initiatorId, ButtonSearchResult searchResult)
		{
			_searchInitiatorButtonId = initiatorId;
			SearchResult = searchResult;
		}

		public void ClearSearchResult()
		{
			SearchResult = null;
			_searchInitiatorButtonId = null;
		}

		/// <summary>
		/// Forces the next Index read to rebuild the graph from the database, for instance after
		/// links change. The lock covers only the reset, and the search result is cleared unless
		/// the caller asks otherwise.
		/// </summary>
		public void ResetIndex(Boolean clearSearchResult = true)
		{
			lock (_indexLock)
				_index = null;

			if (clearSearchResult)
				ClearSearchResult();
		}

		public IEnumerable<ButtonSearchResult> ShortestButtonPathsByLabel(
			List<Int32> startPageIds, String labelQuery,
			Boolean searchFilterAllowDuplicateMatches,
			Boolean searchFilterShowHiddenPaths,
			Boolean filterExplicitSymbols = false,
			CancellationToken ct = default(CancellationToken)
		)
		{
			// DoShortestButtonPathsByLabel is an iterator, so its queries run only when the
			// returned sequence is enumerated.
			return PageSet.Execute(db => DoShortestButtonPathsByLabel(
				db,
				startPageIds,
				labelQuery,
				searchFilterAllowDuplicateMatches,
				searchFilterShowHiddenPaths,
				filterExplicitSymbols,
				ct
			));
		}

		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
				PageSet.CommandProcessor.OnPostProcessButtonCommands -= PostProcessButtonCommands;
		}

		protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Works in three stages. It loads all matching buttons grouped by page, takes direct hits
		/// on the start pages at distance 1, and then searches outward breadth-first through the
		/// link graph, recording each page's first-reached parent link so paths can be rebuilt.
		/// Results come back grouped into match tiers and ordered by key.
		/// </summary>
		private IEnumerable<ButtonSearchResult> DoShortestButtonPathsByLabel(
			SQLiteConnection db,
			List<Int32> startPageIds,
			String labelQuery,
			Boolean searchFilterAllowDuplicateMatches,
			Boolean searchFilterShowHiddenPaths,
			Boolean filterExplicitSymbols = false,
			CancellationToken ct = default(CancellationToken)
		)
		{
			// Adds the top bar to the caller's list, so its Go Home and Dashboard links become
			// starting links too.
			startPageIds.Add(TopBarPageId);

			labelQuery = labelQuery.Trim();

			// The backslash is escaped first so the backslashes added for _ and % are not doubled.
			// For example, 50%_x becomes 50\%\_x, which LIKE then reads literally.
			var escapedLabelQuery = labelQuery.Replace("\\", "\\\\");
			escapedLabelQuery = escapedLabelQuery.Replace("_", "\\_");
			escapedLabelQuery = escapedLabelQuery.Replace("%", "\\%");

			// The query keeps buttons whose label contains the query and whose active content type
			// is 0 or null. It sorts labels that begin with the query first, then by label
			// ignoring case, then by command flags, so later first-come checks favour those rows.
			var queryButtonsSql = String.Format(
				@"SELECT {0}, {1}, {2}, {3}, {4}
            FROM {5}
            WHERE {6} LIKE '%' || ? || '%' ESCAPE '\' AND ({7} == 0 OR {8} IS NULL)
            ORDER BY (CASE WHEN SUBSTR({9}, 1, {10}) = SUBSTR(?, 1, {11}) THEN 0 ELSE 1 END), {12} COLLATE NOCASE, {13} ASC",
				ButtonIdTblCol.ColumnName,
				ButtonLibrarySymbolIdTblCol.ColumnName,
				ButtonPageSetImageIdTblCol.ColumnName,
				ButtonLabelTblCol.ColumnName,
				ButtonStyleFlagsTblCol.ColumnName,
				ButtonIdTblCol.TableName,
				ButtonLabelTblCol.ColumnName,
				ButtonActiveContentTypeTblCol.ColumnName,
				ButtonActiveContentTypeTblCol.ColumnName,
				ButtonLabelTblCol.ColumnName,
				labelQuery.Length,
				labelQuery.Length,
				ButtonLabelTblCol.ColumnName,
				ButtonStyleFlagsTblCol.ColumnName
			);

			var statement = db.Platform.SQLiteApi.Prepare2(
				db.Handle,
				queryButtonsSql
			);

			try
			{
				// Parameter 1 is the escaped text for LIKE. Parameter 2 is the raw query compared
				// by SUBSTR for the prefix ordering.
				db.Platform.SQLiteApi.BindText16(statement, 1, escapedLabelQuery, -1, NegativePointer);
				db.Platform.SQLiteApi.BindText16(statement, 2, labelQuery, -1, NegativePointer);

				// buttonLabels holds one entry per distinct label, symbol and flags combination.
				// buttonPages maps each button to its entry, and pageButtons groups the matching
				// buttons by the page they sit on.
				var buttonLabels = new HashSet<Tuple<String, Int32, Int32>>();
				var buttonPages = new Dictionary<Int32, Tuple<String, Int32, Int32>>();
				var pageButtons = new Dictionary<Int32, HashSet<Int32>>();

				while (db.Platform.SQLiteApi.Step(statement) == Result.Row)
				{
					if (ct.IsCancellationRequested)
						break;
					
					var buttonId = db.Platform.SQLiteApi.ColumnInt(statement, 0);
					var librarySymbolId = db.Platform.SQLiteApi.ColumnInt(statement, 1);
					var pageSetImageId = db.Platform.SQLiteApi.ColumnInt(statement, 2);
					var buttonLabel = db.Platform.SQLiteApi.ColumnText16(statement, 3).Trim();
					var commandFlag = db.Platform.SQLiteApi.ColumnInt(statement, 4);

					// Filtered buttons never enter the maps, so neither direct hits nor the path
					// search can return them.
					if (filterExplicitSymbols && IsExplicitSymbol(PageSet, pageSetImageId, librarySymbolId))
						continue;

					// A symbol reference whose image is missing is zeroed so that the dedup key
					// below falls back to the page-set image id.
					var isSymbolNull = IsSymbolNull(PageSet, pageSetImageId, librarySymbolId);
					if (isSymbolNull)
					{
						librarySymbolId = 0;
					}

					var pageId = ButtonPage(buttonId);

					// Buttons hidden in the page's current layout are dropped here unless hidden
					// paths are wanted.
					if (!searchFilterShowHiddenPaths &&
					    pageId                != TopBarPageId &&
					    ButtonHidden(buttonId, CurrentPageLayoutId(pageId)))
						continue;

					// Two buttons with the same label, symbol and flags share one key, so with
					// duplicates off only the first one reached is returned.
					var buttonLabelTuple = new Tuple<String, Int32, Int32>(
						buttonLabel,
						librarySymbolId != 0 ? librarySymbolId : pageSetImageId,
						commandFlag
					);
					buttonLabels.Add(buttonLabelTuple);
					buttonPages.Add(buttonId, buttonLabelTuple);

					if (!pageButtons.TryGetValue(pageId, out var linkedButtons))
					{
						linkedButtons = new HashSet<Int32>();
						pageButtons.Add(pageId, linkedButtons);
					}
					linkedButtons.Add(buttonId);
				}

				// Stopping here yields nothing, because a partial scan would give an incomplete
				// ranking.
				if (ct.IsCancellationRequested)
					yield break;

				var loweredQuery = labelQuery.ToLowerInvariant();

				// Three tiers, yielded in order: label equals the query exactly, label equals it
				// once accents are removed, and every other hit. Each tier is sorted by the key
				// from PutIntoSortedResults.
				var sortedResults = new[] {
					new SortedDictionary<Int32, List<ButtonSearchResult>>(),
					new SortedDictionary<Int32, List<ButtonSearchResult>>(),
					new SortedDictionary<Int32, List<ButtonSearchResult>>()
				};

				var buttonLinksGraph = Index;
				// For each reached page, the link used to reach it first. Start pages get a
				// sentinel link whose source page id is 0, and that is where path rebuilding
				// stops.
				var pageParentLinks = new Dictionary<Int32, ButtonLink>();
				// Buttons known to be hidden. A path through any of them marks its results as
				// hidden paths.
				var hiddenButtonIds = new HashSet<Int32>();

				var startingButtonLinks = new List<ButtonLink>();

				foreach (var startPageId in startPageIds)
				{
					if (ct.IsCancellationRequested)
						break;

					if (pageButtons.TryGetValue(startPageId, out var buttonIds))
					{
						foreach (var buttonId in buttonIds)
						{
							// Removing the dedup key succeeds only the first time, so a later
							// button with the same label, symbol and flags is skipped.
							if (!searchFilterAllowDuplicateMatches && !buttonLabels.Remove(buttonPages[buttonId]))
								continue;

							// Hidden buttons are recorded even when they are kept, so their
							// results are flagged as hidden.
							if (startPageId != TopBarPageId && ButtonHidden(buttonId, CurrentPageLayoutId(startPageId)))
							{
								hiddenButtonIds.Add(buttonId);
								if (!searchFilterShowHiddenPaths)
									continue;
							}

							var buttonReference = new ButtonReference(buttonId, startPageId);
							var loweredLabel = buttonPages[buttonId].Item1.ToLowerInvariant();
							PutIntoSortedResults(sortedResults, 1, loweredQuery, loweredLabel, new ButtonSearchResult(
								buttonId,
								new ButtonHightlightSet(buttonReference),
								hiddenButtonIds.Contains(buttonId)
							));
						}
						// Removing the page keeps the breadth-first pass from reporting these
						// buttons again if the page is reached through a link.
						pageButtons.Remove(startPageId);
					}

					// The links of every start page are merged into the virtual starting node
					// below.
					if (buttonLinksGraph.TryGetValue(startPageId, out var pageNode))
						foreach (var buttonLink in pageNode.ButtonLinks)
							startingButtonLinks.Add(buttonLink);

					pageParentLinks[startPageId] = new ButtonLink(new ButtonReference(0, 0), startPageId);
				}

				if (ct.IsCancellationRequested)
					yield break;

				//Breadth-first search from all start pages at once
				var startingNode = new PageNode(0, startingButtonLinks);
				// The virtual node has page id 0 and holds the merged links. Because each start
				// page already has a parent entry, links that lead back to a start page are
				// ignored.
				var queue = new Queue<PageNode>();
				queue.Enqueue(startingNode);
				while (queue.Count != 0)
				{
					if (ct.IsCancellationRequested)
						break;

					var node = queue.Dequeue();

					foreach (var neighbor in node.ButtonLinks)
					{
						// A page already in the map was reached by a path at least as short, so
						// only its first arrival counts.
						if (pageParentLinks.ContainsKey(neighbor.LinkedPageId))
							continue;

						// The check is made on the link button itself. Hiding it hides the route
						// to the linked page, so that page is skipped unless hidden paths are
						// shown.
						if (hiddenButtonIds.Contains(neighbor.ButtonReference.ButtonId) ||
						    (neighbor.ButtonReference.PageId != TopBarPageId &&
						     ButtonHidden(neighbor.ButtonReference.ButtonId, CurrentPageLayoutId(neighbor.ButtonReference.PageId))))
						{
							hiddenButtonIds.Add(neighbor.ButtonReference.ButtonId);
							if (!searchFilterShowHiddenPaths)
								continue;
						}

						if (pageButtons.TryGetValue(neighbor.LinkedPageId, out var buttonIds))
						{
							//Path reconstruction
							var pathStack = new Stack<ButtonLink>();
							var isPathToHidden = false;
							var iterLink = neighbor;
							// Walks back from the link just found through each page's parent link
							// until reaching the sentinel with page id 0, so the stack pops in
							// order from the start page outward.
							while (iterLink.ButtonReference.PageId != 0)
							{
								pathStack.Push(iterLink);
								// The whole path is flagged if any link button on it is hidden.
								if (!isPathToHidden && hiddenButtonIds.Contains(iterLink.ButtonReference.ButtonId))
									isPathToHidden = true;
								iterLink = pageParentLinks[iterLink.ButtonReference.PageId];
							}

							var path = new Path(pathStack);

							foreach (var buttonId in buttonIds)
							{
								if (!searchFilterAllowDuplicateMatches && !buttonLabels.Remove(buttonPages[buttonId]))
									continue;

								if (neighbor.LinkedPageId != TopBarPageId && ButtonHidden(buttonId, CurrentPageLayoutId(neighbor.LinkedPageId)))
								{
									hiddenButtonIds.Add(buttonId);
									if (!searchFilterShowHiddenPaths)
										continue;
								}
								
								// The highlight set is the path's link buttons followed by the
								// matching button itself.
								var highlightSet = new ButtonHightlightSet();
								foreach (var link in path)
									highlightSet.Add(link.ButtonReference);
								var buttonReference = new ButtonReference(buttonId, neighbor.LinkedPageId);
								highlightSet.Add(buttonReference);

								// The distance counts buttons to press: two links plus the target
								// give 3.
								var distance = highlightSet.GetPathLength();
								var loweredLabel = buttonPages[buttonId].Item1.ToLowerInvariant();
								PutIntoSortedResults(sortedResults, distance, loweredQuery, loweredLabel, new ButtonSearchResult(
									buttonId,
									highlightSet,
									isPathToHidden || hiddenButtonIds.Contains(buttonId)
								));
							}
						}

						// The page is marked reached only after its matches are collected, and the
						// node is queued only if the page has outgoing links.
						pageParentLinks.Add(neighbor.LinkedPageId, neighbor);
						if (buttonLinksGraph.TryGetValue(neighbor.LinkedPageId, out var neighborNode))
							queue.Enqueue(neighborNode);
					}
				}

				if (ct.IsCancellationRequested)
					yield break;

				//Return the sorted results
				for (var i = 0;  i < sortedResults.Length; i++)
					foreach (var resultsPair in sortedResults[i])
						foreach (var res in resultsPair.Value)
							yield return res;
			}
			finally
			{
				// Runs when enumeration completes or the enumerator is disposed early, so the
				// prepared statement is released on every exit.
				db.Platform.SQLiteApi.Finalize(statement);
			}
		}

		/// <summary>
		/// Chooses a tier and a key. Tiers 0 and 1 are keyed by distance alone, while tier 2 packs
		/// five match grades into each distance: key = (distance - 1) * 5 + offset, with offset
		/// from 1 to 5, so any nearer hit sorts before any farther one.
		/// </summary>
		private static void PutIntoSortedResults(
			SortedDictionary<Int32, List<ButtonSearchResult>>[] sortedResults,
			Int32 distance,
			String loweredQuery,
			String loweredLabel,
			ButtonSearchResult shortestResult)
		{
			var results = sortedResults[0];
			var key = distance;

			if (loweredQuery != loweredLabel)
			{
				var noAccentsQuery = RemoveAccents(loweredQuery);
				var noAccentsLabel = RemoveAccents(loweredLabel);
				// Labels that differ from the query only by accents, such as café and cafe, go to
				// tier 1.
				if (noAccentsQuery == noAccentsLabel)
				{
					results = sortedResults[1];
				}
				else
				{
					results = sortedResults[2];
					var offset = 1;
					// Grades: 1 for an exact substring match and 2 for an accent-free match, with
					// 2 added when the match is not bounded by spaces or the label ends. Query cat
					// at distance 2 in a cat toy gives offset 1 and key 6; in category at distance
					// 1 it gives offset 3 and key 3.
					var indexInLabel = loweredLabel.IndexOf(loweredQuery);
					if (indexInLabel == -1)
					{
						offset++;
						indexInLabel = noAccentsLabel.IndexOf(noAccentsQuery);
					}

					// A label that contains the query in neither form gets the worst grade, 5.
					if (indexInLabel == -1)
						offset = 5;
					else if ((indexInLabel != 0 &&
					          loweredLabel[indexInLabel - 1] != ' ') ||
					         (indexInLabel + loweredQuery.Length != loweredLabel.Length &&
					          loweredLabel[indexInLabel + loweredQuery.Length] != ' '))
						offset += 2;
						
					key = (distance - 1) * 5 + offset;
				}
			}

			if (!results.TryGetValue(key, out var list))
			{
				list = new List<ButtonSearchResult>();
				results.Add(key, list);
			}
			list.Add(shortestResult);
		}

		/// <summary>
		/// Splits characters into base letters and combining marks with FormD, drops the marks and
		/// recomposes, so é becomes e.
		/// </summary>
		private static String RemoveAccents(String s)
		{
			return String.Concat(
				s.Normalize(NormalizationForm.FormD)
					.Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
			).Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// A button counts as having no symbol when it references none or when GetImage finds no
		/// image for its references.
		/// </summary>
		private static Boolean IsSymbolNull(IPageSet pageSet, Int32 pageSetSymbolId, Int32 librarySymbolId)
		{
			if (librarySymbolId == 0 && pageSetSymbolId == 0)
				return true;

			var rawImage = pageSet.GetImage(pageSetSymbolId, librarySymbolId);
			if (rawImage is null)
				return true;

			return false;
		}

		/// <summary>
		/// Tells whether a button's symbol is one of ExplicitSymbolIDs. A page-set image counts
		/// only if it embeds a library symbol, and that embedded id is what gets checked.
		/// </summary>
		private static Boolean IsExplicitSymbol(IPageSet pageSet, Int32 pageSetSymbolId, Int32 librarySymbolId)
		{
			if (librarySymbolId == 0 && pageSetSymbolId == 0)
				return false;

			if (librarySymbolId == 0 && pageSetSymbolId != 0)
			{
				var rawImage = pageSet.GetImage(pageSetSymbolId, librarySymbolId);
				if (rawImage is null)
					return false;

				if (rawImage.IsEmbeddedLibrarySymbol())
					librarySymbolId = rawImage.GetLibrarySymbolId();
				else
					return false;
			}

			return ExplicitSymbolIDs.Contains(librarySymbolId);
		}

		private IEnumerable<ButtonLink> ButtonLinks()
		{
			return PageSet.Execute(db => DoButtonLinks(db));
		}

		/// <summary>
		/// Yields one ButtonLink per navigation link: the linking button, the page that button sits
		/// on, and the target page. The target is matched by unique id, or by one of the two
		/// searchable ids mapped to the active home or keyboard page.
		/// </summary>
		private IEnumerable<ButtonLink> DoButtonLinks(SQLiteConnection db)
		{
			var sqliteApi = db.Platform.SQLiteApi;
			var sql = new[] {
				"SELECT " + EntityModel.ButtonPageLink.ButtonIdColumn + ", " + ElementReferencePageIdTblCol.FullColumnName + ", " + PageIdTblCol.FullColumnName,
				"FROM " + EntityModel.ButtonPageLink.TableName,
				"INNER JOIN " + ButtonIdTblCol.TableName + " ON " + EntityModel.ButtonPageLink.TableName + "." + EntityModel.ButtonPageLink.ButtonIdColumn + " = " + ButtonIdTblCol.FullColumnName,
				"INNER JOIN " + ElementReferenceIdTblCol.TableName + " ON " + ButtonElementReferenceIdTblCol.FullColumnName + " = " + ElementReferenceIdTblCol.FullColumnName,
				"INNER JOIN " + PageIdTblCol.TableName + " ON",
				EntityModel.ButtonPageLink.PageUniqueIdColumn + " = " + PageUniqueIdTblCol.FullColumnName + " OR",
				"(" + EntityModel.ButtonPageLink.PageUniqueIdColumn + " LIKE ? AND " + PageIdTblCol.FullColumnName + " = ?) OR",
				"(" + EntityModel.ButtonPageLink.PageUniqueIdColumn + " LIKE ? AND " + PageIdTblCol.FullColumnName + " = ?)"
			}.Combine("\n");

			// If Prepare2 returns null the sequence is empty and no links are produced.
			var statement = sqliteApi.Prepare2(db.Handle, sql);
			if (statement is null)
				yield break;
			try
			{
				sqliteApi.BindText16(statement, 1, SearchableHomePageUniqueId.ToString(), -1, NegativePointer);
				// Binding 0 when the page set has no such page leaves that mapping with no page id
				// to match.
				sqliteApi.BindInt64(statement, 2, PageSet.ActiveHomePage?.Id ?? 0);
				sqliteApi.BindText16(statement, 3, SearchableKeyboardPageUniqueId.ToString(), -1, NegativePointer);
				sqliteApi.BindInt64(statement, 4, PageSet.KeyboardPage?.Id ?? 0);

				while (sqliteApi.Step(statement) == Result.Row)
				{
					yield return new ButtonLink(new ButtonReference(sqliteApi.ColumnInt(statement, 0), sqliteApi.ColumnInt(statement, 1)), sqliteApi.ColumnInt(statement, 2));
				}
			}
			finally
			{
				sqliteApi.Finalize(statement);
			}
		}

		/// <summary>
		/// Looks up the page a button sits on, going through its element reference.
		/// </summary>
		private Int32 ButtonPage(Int32 buttonId)
		{
			return PageSet.Execute(db =>
			{
				var sql = new[] {
					"SELECT " + ElementReferencePageIdTblCol.FullColumnName + " FROM " + ElementReferenceIdTblCol.TableName,
					"INNER JOIN " + ButtonElementReferenceIdTblCol.TableName + " ON " + ButtonElementReferenceIdTblCol.FullColumnName + " = " + ElementReferenceIdTblCol.FullColumnName,
					"WHERE " + ButtonIdTblCol.FullColumnName + " = ?"
				}.Combine("\n");
				var result = db.ExecuteScalar<Int32>(sql, buttonId);
				return result;
			});
		}

		private IEnumerable<PageLayoutSetting> PageLayoutSettings(Int32 pageId)
		{
			return PageSet.Execute(db => DoPageLayoutSettings(db, pageId));
		}

		/// <summary>
		/// Each layout setting's Tag holds its PageLayout id, which CurrentPageLayoutId reads back
		/// after matching.
		/// </summary>
		private static IEnumerable<PageLayoutSetting> DoPageLayoutSettings(SQLiteConnection db, Int32 pageId)
		{
			var sqliteApi = db.Platform.SQLiteApi;
			var sql = String.Format(
				"SELECT {0}, {1} FROM {2} WHERE {3} == ?",
				PageLayoutIdTblCol.ColumnName,
				PageLayoutSettingTblCol.ColumnName,
				PageLayoutIdTblCol.TableName,
				PageLayoutPageIdTblCol.ColumnName
			);

			var statement = sqliteApi.Prepare2(db.Handle, sql);
			if (statement is null)
				yield break;
			try
			{
				sqliteApi.BindInt(statement, 1, pageId);

				while (sqliteApi.Step(statement) == Result.Row)
				{
					var pageLayoutId = sqliteApi.ColumnInt(statement, 0);
					var pageLayoutSetting = new PageLayoutSetting(sqliteApi.ColumnText16(statement, 1));
					pageLayoutSetting.Tag = pageLayoutId;
					yield return pageLayoutSetting;
				}
			}
			finally
			{
				sqliteApi.Finalize(statement);
			}
		}

		/// <summary>
		/// Picks the page layout that ClosestMatch finds nearest to the page set's active layout
		/// setting. The result is the id saved in Tag by DoPageLayoutSettings.
		/// </summary>
		private Int32 CurrentPageLayoutId(Int32 pageId)
		{
			var currentPageLayoutSetting = PageSet.ActivePageLayoutSetting;
			var closestPageLayoutSetting = currentPageLayoutSetting.ClosestMatch(PageLayoutSettings(pageId));
			return (Int32)closestPageLayoutSetting.Tag;
		}

		/// <summary>
		/// Reads the button's placement in the given page layout; a Visible value of 0 counts as
		/// hidden.
		/// </summary>
		private Boolean ButtonHidden(Int32 buttonId, Int32 pageLayoutId)
		{
			var sql = new[] {
				"SELECT " + ElementPlacementVisibleTblCol.ColumnName + " FROM " + ElementPlacementVisibleTblCol.TableName,
				"INNER JOIN " + ButtonElementReferenceIdTblCol.TableName + " ON " + ButtonElementReferenceIdTblCol.FullColumnName + " = " + ElementPlacementElementReferenceIdTblCol.FullColumnName,
				$"WHERE {ElementPlacementPageLayoutIdTblCol.FullColumnName} = ?",
				$"AND {ButtonIdTblCol.FullColumnName} = ?"
			}.Combine("\n");

			var visibleValue = PageSet.Execute(db => db.ExecuteScalar<Int32>(sql, pageLayoutId, buttonId));

			return visibleValue == 0;
		}

		/// <summary>
		/// Groups every navigation link by the page its button sits on, then adds the top bar node.
		/// BuildIndex reads ActiveHomePage.Id and Dashboard.Id directly, so both pages must exist
		/// when the index is built.
		/// </summary>
		private Dictionary<Int32, PageNode> BuildIndex()
		{
			var graph = new Dictionary<Int32, PageNode>();
			foreach (var buttonLink in ButtonLinks())
			{
				if (!graph.TryGetValue(buttonLink.ButtonReference.PageId, out var neighbors))
				{
					neighbors = new PageNode(buttonLink.ButtonReference.PageId, null);
					graph[buttonLink.ButtonReference.PageId] = neighbors;
				}
				neighbors.AddButtonLink(buttonLink);
			}

			// Assigned after the loop, so it replaces any node with this page id built from the
			// database.
			graph[TopBarPageId] = new PageNode(
				TopBarPageId,
				new[] {
					new ButtonLink(new ButtonReference(TopBarGoHomeButtonId, TopBarPageId), PageSet.ActiveHomePage.Id),
					new ButtonLink(new ButtonReference(TopBarDashboardButtonId, TopBarPageId), PageSet.Dashboard.Id)
				}
			);

			return graph;
		}

		/// <summary>
		/// Gives the highlight set for reaching one target button: just the target when it sits on
		/// the start page, the path's link buttons and then the target when a route exists, and an
		/// empty set when the target cannot be reached.
		/// </summary>
		private void ShortestPathSearch(Int32 targetButtonId, Int32 startPageId, out IButtonHighlightSet highlights)
		{
			var pageId = ButtonPage(targetButtonId);

			var buttonRef = new ButtonReference(targetButtonId, pageId);
			if (startPageId == pageId)
			{
				highlights = new ButtonHightlightSet(buttonRef);
				return;
			}

			var path = AShortestPath(startPageId, pageId);
			if (path is null)
			{
				highlights = new ButtonHightlightSet();
				return;
			}

			var buttonHighlightSet = new ButtonHightlightSet();
			foreach (var buttonLink in path)
				buttonHighlightSet.Add(buttonLink.ButtonReference);
			buttonHighlightSet.Add(buttonRef);

			highlights = buttonHighlightSet;
		}

		/// <summary>
		/// Same as the single-start overload, but any of several start pages may begin the path,
		/// and the nearest one wins through the multi-start AShortestPath.
		/// </summary>
		private void ShortestPathSearch(Int32 targetButtonId, List<Int32> startPageIds, out IButtonHighlightSet highlights)
		{
			var pageId = ButtonPage(targetButtonId);

			var buttonRef = new ButtonReference(targetButtonId, pageId);
			if (startPageIds.Contains(pageId))
			{
				highlights = new ButtonHightlightSet(buttonRef);
				return;
			}

			var path = AShortestPath(startPageIds, pageId);
			if (path is null)
			{
				highlights = new ButtonHightlightSet();
				return;
			}

			var buttonHighlightSet = new ButtonHightlightSet();
			foreach (var buttonLink in path)
				buttonHighlightSet.Add(buttonLink.ButtonReference);
			buttonHighlightSet.Add(buttonRef);

			highlights = buttonHighlightSet;
		}

		/// <summary>
		/// Depth-first search that lists routes from the start page to the target by backtracking.
		/// A route ends at the first link into the target, and a page can appear only once inside
		/// one route because of visitedPageIds.
		/// </summary>
		private List<Path> AllPaths(Int32 startPageId, Int32 targetPageId)
		{
			Action<PageNode> findPaths = null;
			var currentPath = new Path();
			var foundPaths = new List<Path>();
			var visitedPageIds = new HashSet<Int32>();
			var localIndex = Index;
			findPaths = currentNode =>
			{
				foreach (var link in currentNode.ButtonLinks)
					if (link.LinkedPageId == targetPageId)
					{
						var foundPath = new Path(currentPath) {link};
						foundPaths.Add(foundPath);
					}
					else if (localIndex.TryGetValue(link.LinkedPageId, out var nextNode) && !visitedPageIds.Contains(nextNode.PageId))
					{
						// The link and page are pushed before recursing and popped afterwards, so
						// sibling branches reuse the same path and visited set.
						currentPath.Add(link);
						visitedPageIds.Add(nextNode.PageId);
						findPaths(nextNode);
						currentPath.RemoveAt(currentPath.Count - 1);
						visitedPageIds.Remove(nextNode.PageId);
					}
			};
			if (localIndex.TryGetValue(startPageId, out var initNode))
				findPaths(initNode);

			return foundPaths;
		}

		/// <summary>
		/// Breadth-first search from one page that returns the first route found into the target,
		/// which has the fewest links. It returns null if the start page has no outgoing links or
		/// the target cannot be reached.
		/// </summary>
		private Path AShortestPath(Int32 startPageId, Int32 targetPageId)
		{
			var localIndex = Index;
			if (!localIndex.TryGetValue(startPageId, out var initNode))
				return null;

			var parent = new Dictionary<Int32, ButtonLink>();
			var queue = new Queue<PageNode>();
			queue.Enqueue(initNode);
			// A sentinel parent with source page id 0 ends the path walk below, in the same way as
			// in the label search.
			parent[initNode.PageId] = new ButtonLink(new ButtonReference(0, 0), startPageId);

			while (queue.Count != 0)
			{
				var node = queue.Dequeue();
				foreach (var link in node.ButtonLinks)
				{
					if (link.LinkedPageId == targetPageId)
					{
						var pathStack = new Stack<ButtonLink>();
						var iterLink = link;
						while (iterLink.ButtonReference.PageId != 0)
						{
							pathStack.Push(iterLink);
							iterLink = parent[iterLink.ButtonReference.PageId];
						}

						return new Path(pathStack);
					}
					else if (localIndex.TryGetValue(link.LinkedPageId, out var neighbor) && !parent.ContainsKey(link.LinkedPageId))
					{
						// A page's parent is recorded when it is first queued, so each page is
						// expanded once and keeps its shortest route.
						parent.Add(neighbor.PageId, link);
						queue.Enqueue(neighbor);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Multi-source version of AShortestPath: all start pages get sentinel parents, and their
		/// links are merged into one virtual node so the nearest start page wins.
		/// </summary>
		private Path AShortestPath(List<Int32> startPageIds, Int32 targetPageId)
		{
			var localIndex = Index;

			var queue = new Queue<PageNode>();
			var parent = new Dictionary<Int32, ButtonLink>();

			var startingButtonLinks = new List<ButtonLink>();
			foreach (var startPageId in startPageIds)
			{
				if (localIndex.TryGetValue(startPageId, out var pageNode))
					startingButtonLinks.AddRange(pageNode.ButtonLinks);
				parent[startPageId] = new ButtonLink(new ButtonReference(0, 0), startPageId);
			}

			var startingNode = new PageNode(0, startingButtonLinks);
			queue.Enqueue(startingNode);

			// With no starting links nothing can be reached, so the method returns null at once.
			if (startingNode.ButtonLinks.Any())
			{
				while (queue.Count != 0)
				{
					var node = queue.Dequeue();
					foreach (var link in node.ButtonLinks)
					{
						if (link.LinkedPageId == targetPageId)
						{
							var pathStack = new Stack<ButtonLink>();
							var iterLink = link;
							while (iterLink.ButtonReference.PageId != 0)
							{
								pathStack.Push(iterLink);
								iterLink = parent[iterLink.ButtonReference.PageId];
							}

							return new Path(pathStack);
						}

						if (localIndex.TryGetValue(link.LinkedPageId, out var neighbor) && !parent.ContainsKey(link.LinkedPageId))
						{
							parent.Add(neighbor.PageId, link);
							queue.Enqueue(neighbor);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Ordered button references along a route: the link buttons first and the target last.
		/// </summary>
		private class ButtonHightlightSet : IButtonHighlightSet
		{
			private List<ButtonReference> _highlightSet = new List<ButtonReference>();

			public ButtonHightlightSet()
			{
			}

			public ButtonHightlightSet(ButtonReference buttonRef)
			{
				_highlightSet.Add(buttonRef);
			}

			public Int32 GetPathLength()
			{
				return _highlightSet.Count;
			}

			/// <summary>
			/// Out-of-range steps return 0, so stepping past the end or reading an empty set simply
			/// clears the highlight.
			/// </summary>
			public Int32 GetButtonIdAt(Int32 index)
			{
				if (index < 0 || index >= _highlightSet.Count)
					return 0;

				return _highlightSet[index].ButtonId;
			}

			public void Add(ButtonReference buttonReference)
			{
				_highlightSet.Add(buttonReference);
			}
		}
	}
}
