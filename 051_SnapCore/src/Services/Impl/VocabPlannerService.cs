/*
 * Keeps page-set buttons masked or shown according to the current vocabulary list, and manages the
 * stored lists. Construction reads each page's matching layout and its buttons straight from
 * SQLite. It walks visible links from the home page and the message bar to build per-page,
 * per-label and per-link-target lookups, then loads the lists. The enabled flag and current list
 * id arrive by one-way binding from the PageSet, and the setters only store and notify until
 * initialization finishes. Each edit (showing or masking pages, toggling a button, searching)
 * becomes list entries that are added or removed and saved, followed by a recomputation of
 * link-button masking.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using SQLite.Net;
using SQLite.Net.Interop;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Acts as the button-mode delegate owner: the button layer asks it for a per-button state
    /// object and sends presses through PerformButtonModeAction, which decides whether the button's
    /// normal actions run.
    /// </summary>
    public class VocabPlannerService : IVocabPlannerService, IButtonModeStateDelegateOwner, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Every button read for each reached page, keyed by page unique id, including invisible
        /// ones; the Get*OnPage helpers filter these down to visible buttons.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<IVocabPlannerButton>> _allButtonsByPageDictionary;
        /// <summary>
        /// Keyed by lowercased label and holding only visible word buttons with nonblank text, so
        /// lookups must lowercase first: a button "Dog" is found under "dog". One label can map to
        /// several buttons on different pages.
        /// </summary>
        private readonly Dictionary<string, HashSet<IVocabPlannerWordButton>> _buttonLabelDictionary;
        /// <summary>
        /// Page unique id to the one layout id whose stored setting matches the current grid,
        /// navigation and language level; pages without a matching layout are absent, and the
        /// content walk stops at them.
        /// </summary>
        private readonly Dictionary<Guid, int> _cachedPageLayoutIds;
        /// <summary>
        /// Link buttons sitting on forced-visible pages or their descendants; link masking neither
        /// masks nor unmasks these.
        /// </summary>
        private readonly HashSet<IVocabPlannerLinkButton> _forcedVisibleLinkButtons;
        /// <summary>
        /// Language to a label dictionary for that language; each inner set is the same HashSet
        /// instance stored in _buttonLabelDictionary, so both views always hold the same buttons.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, HashSet<IVocabPlannerWordButton>>> _languageButtonLabelDictionaries;
        /// <summary>
        /// Keyed by the target page: for each page, the visible link buttons that lead to it, which
        /// lets link masking walk upward from a page to its parents.
        /// </summary>
        private readonly Dictionary<Guid, HashSet<IVocabPlannerLinkButton>> _pageLinkDictionary;
        private readonly PageSet _pageSet;

        private VocabList _currentVocabList;
        /// <summary>
        /// Only the pages the page set lists directly; ApplyMasking stops at these before touching
        /// their buttons or following their links.
        /// </summary>
        private HashSet<Guid> _forcedVisiblePages;
        /// <summary>
        /// Kept false while Initialize runs so the property setters only store and notify instead
        /// of reapplying masking on half-built lookups.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Carries the PageSet's enabled flag and current list id into this service's properties,
        /// as described by PageSetBindingDescription; released in Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<VocabPlannerService, PageSet> _pageSetBindingContext;
        private Guid _vocabPlannerCurrentListUniqueId;
        private bool _vocabPlannerEnabled;

        public VocabPlannerService(PageSet pageSet)
        {
            _pageSet = pageSet;
            _allButtonsByPageDictionary = new Dictionary<Guid, HashSet<IVocabPlannerButton>>();
            _buttonLabelDictionary = new Dictionary<string, HashSet<IVocabPlannerWordButton>>();
            _languageButtonLabelDictionaries = new Dictionary<string, Dictionary<string, HashSet<IVocabPlannerWordButton>>>();
            _pageLinkDictionary = new Dictionary<Guid, HashSet<IVocabPlannerLinkButton>>();
            _forcedVisibleLinkButtons = new HashSet<IVocabPlannerLinkButton>();
            _cachedPageLayoutIds = new Dictionary<Guid, int>();

            // The binding is made before Initialize, so any values it assigns at this point only
            // set fields and notify because _initialized is still false; the call after Initialize
            // then applies them once.
            _pageSetBindingContext = new SimpleOneWayBindingContext<VocabPlannerService, PageSet>(this, _pageSet, PageSetBindingDescription, true);

            Initialize();
            MaybeApplyCurrentVocabList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// The change notifications this service raises, one shared instance per property.
        /// </summary>
        private static class BindingSupport
        {
            public static readonly PropertyChangedEventArgs CurrentVocabList = new PropertyChangedEventArgs(nameof(VocabPlannerService.CurrentVocabList));
            public static readonly PropertyChangedEventArgs VocabLists = new PropertyChangedEventArgs(nameof(VocabPlannerService.VocabLists));
            public static readonly PropertyChangedEventArgs VocabPlannerCurrentListUniqueId = new PropertyChangedEventArgs(nameof(VocabPlannerService.VocabPlannerCurrentListUniqueId));
            public static readonly PropertyChangedEventArgs VocabPlannerEnabled = new PropertyChangedEventArgs(nameof(VocabPlannerService.VocabPlannerEnabled));
        }

        /// <summary>
        /// These three ids are read from the page set on each use, so they follow its current home
        /// page, navigator page and message bar.
        /// </summary>
        private Guid HomePageUniqueId { get { return _pageSet.ActiveHomePage.UniqueId; } }
        private Guid CurrentPageUniqueId { get { return _pageSet.Navigator.CurrentPage.UniqueId; } }
        private Guid MessageBarUniqueId { get { return _pageSet.MessageBar.UniqueId; } }

        public bool VocabPlannerEnabled
        {
            get { return _vocabPlannerEnabled; }
            set
            {
                if (_vocabPlannerEnabled == value)
                    return;

                // The old value matters only when turning off: masks are cleared only if the
                // planner really was on.
                bool wasVocabPlannerEnabled = _vocabPlannerEnabled;
                _vocabPlannerEnabled = value;
                OnPropertyChanged(BindingSupport.VocabPlannerEnabled);

                if (!_initialized)
                    return;

                // Ensures a list exists before applying. A new default list becomes current only
                // by writing its id to the PageSet, whose binding maps it onto
                // VocabPlannerCurrentListUniqueId here.
                MaybeCreateDefaultVocabList();

                if (value)
                {
                    ApplyVocabList(CurrentVocabList);
                }
                else if (wasVocabPlannerEnabled)
                {
                    // Disabling unmasks every word button reachable from home and on the message
                    // bar, skipping forced-visible pages; the home pass still recomputes link
                    // masking from the current list, while the message-bar pass leaves its link
                    // buttons as they are.
                    ApplyMasking(HomePageUniqueId, b => false);
                    ApplyMasking(MessageBarUniqueId, b => false, maskLinkButtons: false);
                }
            }
        }

        private ObservableCollection<VocabList> _vocabLists;
        public ObservableCollection<VocabList> VocabLists
        {
            get { return _vocabLists; }
            private set
            {
                // Replacing the collection notifies only when it is a different instance; edits
                // inside the collection raise its own change events instead.
                if (Equals(_vocabLists, value))
                    return;
                _vocabLists = value;
                OnPropertyChanged(BindingSupport.VocabLists);
            }
        }

        public Guid VocabPlannerCurrentListUniqueId
        {
            get { return _vocabPlannerCurrentListUniqueId; }
            set
            {
                if (_vocabPlannerCurrentListUniqueId == value)
                    return;
                _vocabPlannerCurrentListUniqueId = value;
                OnPropertyChanged(BindingSupport.VocabPlannerCurrentListUniqueId);

                // Before initialization the id is only stored; InitializeVocabLists resolves it to
                // a list afterwards.
                if (!_initialized)
                    return;

                // FirstOrDefault leaves the current list null if no list has this id.
                CurrentVocabList = VocabLists.FirstOrDefault(vl => vl.UniqueId == _vocabPlannerCurrentListUniqueId);
            }
        }

        public VocabList CurrentVocabList
        {
            get { return _currentVocabList; }
            set
            {
                // Setting the same list again is a no-op, so masking is not recomputed needlessly.
                if (Equals(_currentVocabList, value))
                    return;
                _currentVocabList = value;
                OnPropertyChanged(BindingSupport.CurrentVocabList);

                if (!_initialized)
                    return;

                // Reapplies masking only when the planner is enabled; otherwise the new list just
                // becomes current.
                MaybeApplyCurrentVocabList();
            }
        }

        /// <summary>
        /// Splits a comma-separated search into terms. A term matching a visible word button
        /// (ignoring case) unmasks every button with that label and adds the entry. A term with no
        /// button, and not already in the list, is stored as an invalid entry. Example: "dog, zzz"
        /// with "Dog" on some page shows all "Dog" buttons and saves "zzz" as invalid.
        /// </summary>
        public void SearchAndShow(string searchText)
        {
            var buttonsToSetMasked = new List<IVocabPlannerWordButton>();
            var wordsToAdd = new List<string>();

            // RemoveEmptyEntries drops pieces like the empty one in "a,,b"; pieces of only spaces
            // survive the split and are dropped by the blank check after trimming.
            var splits = searchText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var split in splits)
            {
                var trimmedSplit = split.Trim();
                // Skips repeats: a term already gathered through a button (compared ignoring case)
                // or already queued as a new word (exact comparison).
                if (string.IsNullOrWhiteSpace(trimmedSplit)
                    || buttonsToSetMasked.Any(wb => wb.Text.Equals(trimmedSplit, StringComparison.OrdinalIgnoreCase))
                    || wordsToAdd.Contains(trimmedSplit))
                    continue;

                HashSet<IVocabPlannerWordButton> buttons;
                // The dictionary keys are lowercase, so the trimmed term is lowercased before
                // lookup.
                if (!_buttonLabelDictionary.TryGetValue(trimmedSplit.ToLower(), out buttons))
                {
                    // We didn't find a word button on any visible page
                    // Check to see if it's on the current vocab list and skip if so
                    if (CurrentVocabList.FindEntryWithText(trimmedSplit) == null)
                        wordsToAdd.Add(trimmedSplit);
                }
                else if (buttons != null)
                {
                    buttonsToSetMasked.AddRange(buttons);
                }
            }

            if (wordsToAdd.Count > 0)
                AddEntries(wordsToAdd, valid: false);

            if (buttonsToSetMasked.Count > 0)
                SetButtonMasking(buttonsToSetMasked, false);
        }

        /// <summary>
        /// Suggests hidden words for a query in tiers: exact, case and accent insensitive,
        /// language-model forms, prefix, then substring. Each tier skips labels already chosen.
        /// maxPredictions of 0 means no limit; otherwise the list is cut with Take after a tier
        /// fills it, and the forms tier returns as soon as the limit is reached.
        /// </summary>
        public IEnumerable<string> GetPredictions(string queryText, IReadOnlyList<string> existingWords, int maxPredictions = 0)
        {
            var resultList = new List<string>();
            // Null, empty or whitespace queries yield an empty result rather than matching
            // everything.
            if (string.IsNullOrWhiteSpace(queryText?.Trim()))
                return resultList;

            // The lowercased query is used for the language-model lookup; every label comparison
            // below ignores case anyway.
            queryText = queryText.ToLower();

            // Search only available words (those currently masked on page set)
            var maskedButtonLabels = _buttonLabelDictionary
                                    .Where(kvp => kvp.Value.Any(b => b.IsMasked))
                                    .Select(kvp => kvp.Value.First().Text);
            // Candidates are, for each label key with at least one masked button, the Text of that
            // set's first button, so original casing is returned; words in existingWords are
            // excluded ignoring case. The query is lazy, so each tier re-reads the current masks.
            maskedButtonLabels = maskedButtonLabels.Where(m =>
                                                            !existingWords.Any(ew =>
                                                                                string.Equals(ew, m, StringComparison.OrdinalIgnoreCase)));

            // Exact match
            var exactButtonMatch = maskedButtonLabels.FirstOrDefault(cw => string.Equals(cw, queryText, StringComparison.OrdinalIgnoreCase));
            // Only one exact hit is taken; FirstOrDefault returns null when the query matches no
            // candidate.
            if (exactButtonMatch != null)
                resultList.Add(exactButtonMatch);

            // Case insensitive match
            var compareInfo = CultureInfo.InvariantCulture.CompareInfo;
            // IgnoreNonSpace makes accents irrelevant, so the query "cafe" equals the label "Café"
            // in the next tier even though the exact tier missed it.
            var compareOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;

            // Labels equal to the query under these options, minus the exact hit already in the
            // result.
            var caseInsensitiveButtonMatches = maskedButtonLabels.Where(cw => compareInfo.Compare(cw, queryText, compareOptions) == 0);
            caseInsensitiveButtonMatches = caseInsensitiveButtonMatches.Where(cw => !resultList.Contains(cw));

            resultList.AddRange(caseInsensitiveButtonMatches);

            // Returning here when the first two tiers already fill the limit avoids asking the
            // language models for forms.
            if (maxPredictions > 0 && resultList.Count >= maxPredictions)
                return resultList.Take(maxPredictions);

            // Forms match
            foreach (var kvp in _languageButtonLabelDictionaries)
            {
                // Forms are matched per language, using only labels from buttons of that language.
                var language = kvp.Key;
                var maskedFormsLabels = kvp.Value
                                        .Where(kvp2 => kvp2.Value.Any(b => b.IsMasked))
                                        .Select(kvp2 => kvp2.Value.First().Text);
                maskedFormsLabels = maskedFormsLabels.Where(m =>
                                                            !existingWords.Any(ew =>
                                                                                string.Equals(ew, m, StringComparison.OrdinalIgnoreCase)));
                // Each form the language model returns for the query is matched against masked
                // labels of that language, exact apart from case, and added once.
                var allForms = _pageSet.GetLanguageModel(language).GetAllForms(queryText);
                foreach (var formsMatch in allForms)
                {
                    var formsMatchLabel = maskedFormsLabels.FirstOrDefault(cw => string.Equals(cw, formsMatch, StringComparison.OrdinalIgnoreCase));
                    if (formsMatchLabel != null && !resultList.Contains(formsMatchLabel))
                    {
                        resultList.Add(formsMatchLabel);
                        if (maxPredictions > 0 && resultList.Count >= maxPredictions)
                            return resultList.Take(maxPredictions);
                    }
                }
            }

            // Prefix match
            var prefixButtonMatches = maskedButtonLabels.Where(cw => compareInfo.IsPrefix(cw, queryText, compareOptions) && !resultList.Contains(cw));

            // Prefix tier: labels starting with the query under the same options, so "ca" yields
            // "cat" and "Café" if not already chosen.
            resultList.AddRange(prefixButtonMatches);

            if (maxPredictions > 0 && resultList.Count >= maxPredictions)
                return resultList.Take(maxPredictions);

            // Substring match
            var subStringButtonMatches = maskedButtonLabels.Where(cw => compareInfo.IndexOf(cw, queryText, compareOptions) >= 0 && !resultList.Contains(cw));

            // Substring tier: the query may sit anywhere in the label, so "at" yields "cat";
            // labels from earlier tiers are skipped.
            resultList.AddRange(subStringButtonMatches);

            if (maxPredictions > 0 && resultList.Count >= maxPredictions)
                return resultList.Take(maxPredictions);

            return resultList;
        }

        /// <summary>
        /// Upper bound GetUnusedListName keeps generated copy names within.
        /// </summary>
        public int MaxVocabListNameLength { get { return 100; } }

        /// <summary>
        /// The Show variants cover the current page alone, the current page plus every page
        /// reachable through its visible links, or the whole set starting from home.
        /// </summary>
        public void ShowCurrentPage()
        {
            ShowPage(CurrentPageUniqueId, false);
        }

        public void ShowCurrentAndLinkedPages()
        {
            ShowPage(CurrentPageUniqueId, true);
        }

        public void ShowPageSet()
        {
            ShowPage(HomePageUniqueId, true);
        }

        /// <summary>
        /// The Mask variants use the same three scopes as the Show ones; masking from home with
        /// links followed also empties the current list.
        /// </summary>
        public void MaskCurrentPage()
        {
            MaskPage(CurrentPageUniqueId, false);
        }

        public void MaskCurrentAndLinkedPages()
        {
            MaskPage(CurrentPageUniqueId, true);
        }

        public void MaskPageSet()
        {
            MaskPage(HomePageUniqueId, true);
        }

        /// <summary>
        /// A word is valid when a visible word button carries it as its label, compared after
        /// trimming and lowercasing; InitializeVocabLists uses this to mark loaded entries.
        /// </summary>
        public bool IsWordValid(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
                return false;

            word = word.Trim();

            return _buttonLabelDictionary.ContainsKey(word.ToLower());
        }

        /// <summary>
        /// Returns null for a null button or one this service did not read, such as a button on a
        /// page the walk never reached.
        /// </summary>
        public IButtonModeStateDelegate GetButtonModeStateDelegate(Button button)
        {
            return GetVocabPlannerButtonFromButton(button);
        }

        /// <summary>
        /// In modes other than Use and VocabPlannerEdit, and for unknown buttons, the button
        /// behaves normally. In Use mode it acts only when unmasked and visible. In edit mode, word
        /// buttons toggle their list membership instead of acting.
        /// </summary>
        public void PerformButtonModeAction(Button button)
        {
            if (_pageSet.Mode != PageSetMode.Use && _pageSet.Mode != PageSetMode.VocabPlannerEdit)
            {
                button.PerformButtonActions();
                return;
            }

            var vocabPlannerButton = GetVocabPlannerButtonFromButton(button);
            if (vocabPlannerButton == null)
            {
                button.PerformButtonActions();
                return;
            }

            if (_pageSet.Mode == PageSetMode.Use)
            {
                if (!vocabPlannerButton.IsMasked && vocabPlannerButton.IsVisible)
                    button.PerformButtonActions();
                return;
            }

            // In edit mode non-participating buttons do nothing, and forced-visible buttons of
            // type VocabPlannerWordButton do nothing, since they cannot be hidden.
            if (vocabPlannerButton is VocabPlannerNonParticipatingButton ||
                (vocabPlannerButton is VocabPlannerWordButton && vocabPlannerButton.IsForcedVisible))
                return;

            var wordButton = vocabPlannerButton as IVocabPlannerWordButton;
            // Toggles membership: a masked word button is unmasked and its text added to the list;
            // an unmasked one is masked and its entry removed.
            if (wordButton != null && !vocabPlannerButton.IsForcedVisible)
            {
                SetButtonMasking(new[] { wordButton }, !wordButton.IsMasked);
                return;
            }

            // Link, go-home and go-back buttons, and forced-visible word buttons of other types,
            // keep their normal actions so the editor can still navigate.
            button.PerformButtonActions();
        }

        public void Dispose()
        {
            // Only the binding is released; nulling the field makes a second Dispose a no-op
            // through the null-conditional call.
            _pageSetBindingContext?.Dispose();
            _pageSetBindingContext = null;
        }

        public VocabList AddVocabList(string name, IEnumerable<string> entryTexts)
        {
            // entryTexts may be null, as MaybeCreateDefaultVocabList passes; the list is saved
            // before it is appended, and adding it does not make it current.
            var vocabList = VocabList.Factory(_pageSet, name, entryTexts, false);
            vocabList.Save();
            VocabLists.Add(vocabList);
            return vocabList;
        }

        public void RemoveVocabList(VocabList vocabList)
        {
            // Removed from storage first, then from the observable collection; the current list is
            // not changed even if it was this one.
            vocabList.Remove();
            VocabLists.Remove(vocabList);
        }

        public void DuplicateVocabList(VocabList vocabList)
        {
            // The copy gets a name no stored list uses, so duplicating "Foods" never yields a
            // second "Foods".
            var duplicatedList = vocabList.DeepCopy();
            duplicatedList.Name = GetUnusedListName(duplicatedList.Name);
            duplicatedList.Save();
            VocabLists.Add(duplicatedList);
        }

        public void RenameVocabList(VocabList vocabList, string newName)
        {
            // The new name is saved as given; neither its length nor its uniqueness is checked
            // here.
            vocabList.Name = newName;
            vocabList.Save();
        }

        /// <summary>
        /// Removes an entry from the current list and masks every visible button with that label.
        /// persist passes through to the list; updateLinks chooses whether link masking is
        /// recomputed now or left to the caller. A null entry is ignored.
        /// </summary>
        public void RemoveEntry(VocabListEntry entryToRemove, bool updateLinks, bool persist = true)
        {
            if (entryToRemove == null)
                return;
            CurrentVocabList.RemoveEntry(entryToRemove, persist);
            HashSet<IVocabPlannerWordButton> buttons;
            if (_buttonLabelDictionary.TryGetValue(entryToRemove.Text.ToLower(), out buttons))
            {
                foreach (var button in buttons)
                    button.SetMasked(true);
            }
            if (updateLinks)
                UpdateLinkButtonMasking();
        }

        /// <summary>
        /// Searches one list's entries in tiers: exact via FindEntryWithText, then prefix, then
        /// substring, with accents and case ignored. Example: "ap" finds "apple" as a prefix and
        /// "grape" as a substring, each once.
        /// </summary>
        public IEnumerable<VocabListEntry> SearchVocabList(VocabList vocabList, string searchText)
        {
            var resultList = new List<VocabListEntry>();

            // Clean off any extraneous space
            searchText = searchText.Trim();

            if (string.IsNullOrWhiteSpace(searchText))
                return resultList;

            // Exact match
            var exactMatch = vocabList.FindEntryWithText(searchText);
            // FindEntryWithText returns null when no entry has this text, so nothing is added for
            // this tier.
            if (exactMatch != null)
                resultList.Add(exactMatch);

            var compareInfo = CultureInfo.InvariantCulture.CompareInfo;
            var compareOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace;

            // Prefix
            var prefixMatches = vocabList.Entries.Where(e => compareInfo.IsPrefix(e.Text, searchText, compareOptions) && !resultList.Contains(e));
            // Entries already in the result are skipped, so the exact hit is not listed twice.
            resultList.AddRange(prefixMatches);

            // Substring
            var subStringMatches = vocabList.Entries.Where(e => compareInfo.IndexOf(e.Text, searchText, compareOptions) >= 0 && !resultList.Contains(e));
            // Substring matches also include prefix ones, so the Contains filter keeps each entry
            // to its first tier.
            resultList.AddRange(subStringMatches);

            return resultList;
        }

        /// <summary>
        /// Names are compared exactly, including case, against the lists stored in the page set. A
        /// taken name gets " " plus the copy title appended again and again until one is free, so
        /// with copy title C, "Foods" becomes "Foods C", then "Foods C C".
        /// </summary>
        public string GetUnusedListName(string listName)
        {
            var vocabLists = _pageSet.GetVocabLists();
            if (!vocabLists.Any(vl => string.Equals(vl.Name, listName)))
                return listName;

            var nameAttempt = listName;
            var copyText = " " + Strings.CopyTitle;
            // Appending stops once the next try would reach MaxVocabListNameLength, so every name
            // tried here stays below 100 characters.
            while (nameAttempt.Length + copyText.Length < MaxVocabListNameLength)
            {
                nameAttempt += copyText;
                if (!vocabLists.Any(vl => string.Equals(vl.Name, nameAttempt)))
                    return nameAttempt;
            }

            // When every copy name within the length limit is taken, a new GUID makes the name
            // unique.
            return $"{listName} {Guid.NewGuid()}";
        }

        /// <summary>
        /// Builds the button lookups, then loads the lists, with _initialized false throughout so
        /// setters triggered along the way do not apply masking.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806")]
        private void Initialize()
        {
            _initialized = false;

            // The lookups must come first: InitializeVocabLists marks entries valid through
            // IsWordValid, which reads _buttonLabelDictionary.
            InitializeContentDictionaries();
            InitializeVocabLists();

            _initialized = true;
        }

        /// <summary>
        /// Fills the page, label, language and link-target lookups by walking links from home and
        /// the message bar, then marks forced-visible pages and their descendants.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502")]
        private void InitializeContentDictionaries()
        {
            // Layout ids must be cached before the walk, which skips any page without one.
            CachePageLayoutIds();

            var visitedPages = new HashSet<Guid>();

            // Depth-first walk over visible links. The shared visited set stops link cycles, and a
            // page is marked visited even when it has no cached layout, so it is tried only once.
            void InitializeContentDictionariesRecursive(Guid pageUniqueId)
            {
                if (visitedPages.Contains(pageUniqueId))
                    return;
                visitedPages.Add(pageUniqueId);

                int pageLayoutId;
                if (!_cachedPageLayoutIds.TryGetValue(pageUniqueId, out pageLayoutId))
                    return;

                foreach (var button in GetPageButtons(_pageSet, pageUniqueId, pageLayoutId))
                {
                    HashSet<IVocabPlannerButton> pageButtonsList;
                    if (_allButtonsByPageDictionary.TryGetValue(pageUniqueId, out pageButtonsList))
                        pageButtonsList.Add(button);
                    else
                        _allButtonsByPageDictionary.Add(pageUniqueId, new HashSet<IVocabPlannerButton> { button });

                    // Invisible buttons are stored per page but add no labels or links, so they
                    // are never masked, matched or followed.
                    if (!button.IsVisible)
                        continue;

                    var wordButton = button as IVocabPlannerWordButton;
                    if (wordButton != null && !string.IsNullOrWhiteSpace(wordButton.Text))
                    {
                        var buttonWordLabel = wordButton.Text.ToLower();

                        HashSet<IVocabPlannerWordButton> buttonsList;
                        if (!_buttonLabelDictionary.TryGetValue(buttonWordLabel, out buttonsList))
                        {
                            buttonsList = new HashSet<IVocabPlannerWordButton>();
                            _buttonLabelDictionary.Add(buttonWordLabel, buttonsList);
                        }

                        buttonsList.Add(wordButton);

                        Dictionary<string, HashSet<IVocabPlannerWordButton>> buttonLabelDic;
                        if (!_languageButtonLabelDictionaries.TryGetValue(wordButton.Language, out buttonLabelDic))
                        {
                            buttonLabelDic = new Dictionary<string, HashSet<IVocabPlannerWordButton>>();
                            _languageButtonLabelDictionaries.Add(wordButton.Language, buttonLabelDic);
                        }
                        // The same set object is stored in both dictionaries, so buttons added for
                        // this label later are seen through either.
                        buttonLabelDic[buttonWordLabel] = buttonsList;
                    }

                    var linkButton = button as IVocabPlannerLinkButton;
                    if (linkButton == null)
                        continue;

                    var linkedPageUniqueId = linkButton.TargetPageUniqueId;

                    HashSet<IVocabPlannerLinkButton> linkButtonsList;
                    if (_pageLinkDictionary.TryGetValue(linkedPageUniqueId, out linkButtonsList))
                        linkButtonsList.Add(linkButton);
                    else
                        _pageLinkDictionary.Add(linkedPageUniqueId, new HashSet<IVocabPlannerLinkButton> { linkButton });

                    // Recursion depth equals the longest chain of links, since each link is
                    // followed as soon as it is found.
                    InitializeContentDictionariesRecursive(linkedPageUniqueId);
                }
            }

            // For each page the page set lists, every visible non-go-home button on it and on
            // every page reachable through its visible links is forced visible, children first.
            // Their link buttons are recorded in _forcedVisibleLinkButtons.
            void InitializeForcedVisiblePages()
            {
                var visitedForcedVisiblePages = new HashSet<Guid>();

                void SetForcedVisibleRecursive(Guid pageUniqueId)
                {
                    if (visitedForcedVisiblePages.Contains(pageUniqueId))
                        return;
                    visitedForcedVisiblePages.Add(pageUniqueId);

                    foreach (var button in GetLinkButtonsOnPage(pageUniqueId))
                        SetForcedVisibleRecursive(button.TargetPageUniqueId);

                    var allButtonsOnPage = GetAllButtonsOnPage(pageUniqueId).Where(g => !(g is VocabPlannerGoHomeButton));
                    foreach (var button in allButtonsOnPage)
                    {
                        button.SetForcedVisible(true);

                        var linkButton = button as IVocabPlannerLinkButton;
                        if (linkButton != null)
                            _forcedVisibleLinkButtons.Add(linkButton);
                    }
                }

                // Only the directly listed pages go into _forcedVisiblePages; their descendants
                // get forced-visible buttons but are not in the set.
                _forcedVisiblePages = new HashSet<Guid>(_pageSet.GetVocabPlannerForcedVisiblePages());
                foreach (var page in _forcedVisiblePages)
                    SetForcedVisibleRecursive(page);
            }

            // Home is walked before the message bar and both share the visited set, so pages
            // reachable from both are read once. Forced visibility runs last because it reads the
            // finished per-page sets.
            InitializeContentDictionariesRecursive(HomePageUniqueId);
            InitializeContentDictionariesRecursive(MessageBarUniqueId);
            InitializeForcedVisiblePages();
        }

        private void InitializeVocabLists()
        {
            // Materialized once so entries are updated and the collection built from the same
            // objects.
            var databaseLists = _pageSet.GetVocabLists().ToList();

            foreach (var vl in databaseLists)
            {
                foreach (var e in vl.Entries)
                {
                    // Validity is recomputed against the buttons just read and Recent is cleared;
                    // these changes are not saved here.
                    e.Valid = IsWordValid(e.Text);
                    e.Recent = false;
                }
            }

            VocabLists = new ObservableCollection<VocabList>(databaseLists);

            // At this point _currentVocabList is still null on first construction, so an empty
            // store gets a saved default list.
            if (VocabLists.Count == 0)
                MaybeCreateDefaultVocabList();

            // FirstOrDefault leaves the current list null when no list has the current id.
            CurrentVocabList = VocabLists.FirstOrDefault(vl => vl.UniqueId == _vocabPlannerCurrentListUniqueId);
        }

        /// <summary>
        /// Applies only after initialization and while enabled, creating a default list first if
        /// none is current.
        /// </summary>
        private void MaybeApplyCurrentVocabList()
        {
            if (!_initialized)
                return;

            if (VocabPlannerEnabled)
            {
                MaybeCreateDefaultVocabList();
                ApplyVocabList(_currentVocabList);
            }
        }

        private void MaybeCreateDefaultVocabList()
        {
            // A default list is made only when no list is current; its name is made unique against
            // stored lists.
            if (_currentVocabList == null)
            {
                var defaultVocabList = AddVocabList(GetUnusedListName(Strings.VocabFilterListDefaultName), null);
                _pageSet.VocabPlannerCurrentListUniqueId = defaultVocabList.UniqueId;
            }
        }

        /// <summary>
        /// A word button is masked exactly when its text has no entry in the list. The home pass
        /// also recomputes link masking; the message-bar pass leaves its link buttons alone.
        /// </summary>
        private void ApplyVocabList(VocabList vocabList)
        {
            ApplyMasking(HomePageUniqueId, button => vocabList.FindEntryWithText(button.Text) == null);
            ApplyMasking(MessageBarUniqueId, button => vocabList.FindEntryWithText(button.Text) == null, maskLinkButtons: false);
        }

        /// <summary>
        /// Depth-first from the start page. Each page's linked pages are handled before its own
        /// word buttons, so mask functions see child pages' buttons first. With recurse false only
        /// the start page is touched. Link masking is recomputed once after the whole walk when
        /// maskLinkButtons is set.
        /// </summary>
        private void ApplyMasking(Guid startPageUniqueId, Func<IVocabPlannerWordButton, bool> buttonMaskFunc, bool recurse = true, bool maskLinkButtons = true)
        {
            var visitedPages = new HashSet<Guid>();

            void ApplyMaskingRecursive(Guid pageUniqueId, Func<IVocabPlannerWordButton, bool> maskFunc)
            {
                if (visitedPages.Contains(pageUniqueId))
                    return;
                visitedPages.Add(pageUniqueId);

                // Checked after marking visited, so a forced-visible start page changes nothing
                // and pages reachable only through it are not reached.
                if (_forcedVisiblePages.Contains(pageUniqueId))
                    return;

                // Only visible links are followed, matching how the lookups were built.
                if (recurse)
                {
                    foreach (var linkButton in GetLinkButtonsOnPage(pageUniqueId))
                        ApplyMaskingRecursive(linkButton.TargetPageUniqueId, maskFunc);
                }

                // Only visible word buttons are set; invisible ones were never put into the label
                // lookups.
                foreach (var button in GetWordButtonsOnPage(pageUniqueId))
                    button.SetMasked(maskFunc(button));
            }

            ApplyMaskingRecursive(startPageUniqueId, buttonMaskFunc);

            if (maskLinkButtons)
                UpdateLinkButtonMasking();
        }

        /// <summary>
        /// Recomputes link-button masks in three phases. First, links to forced-visible pages, and
        /// recursively the links leading to each such link's page, are forced visible. Second, the
        /// remaining link buttons are masked, link word buttons by list membership. Third, links on
        /// the path to any page holding a listed word are unmasked. Example: home links Animals,
        /// Animals links Pets, "dog" on Pets is listed, so both links are unmasked.
        /// </summary>
        private void UpdateLinkButtonMasking()
        {
            var forcedVisiblePathLinkButtons = new HashSet<IVocabPlannerLinkButton>();
            void SetForcedVisibleLinkButtonsRecursive(IEnumerable<IVocabPlannerLinkButton> linkButtonsToForceVisible)
            {
                foreach (var linkButton in linkButtonsToForceVisible)
                {
                    if (forcedVisiblePathLinkButtons.Contains(linkButton))
                        continue;

                    // Force the current path link button to be visible and set up to be processed next loop
                    forcedVisiblePathLinkButtons.Add(linkButton);
                    linkButton.SetForcedVisible(true);

                    // Parents of a link are the links targeting the page it sits on; every link is
                    // scanned for each newly forced one.
                    var parentButtons = _pageLinkDictionary
                        .SelectMany(kvp => kvp.Value)
                        .Where(lb => lb.TargetPageUniqueId == linkButton.PageUniqueId);
                    SetForcedVisibleLinkButtonsRecursive(parentButtons);
                }
            }

            // Seeds the upward walk with every link whose target page is directly listed as forced
            // visible.
            var forcedVisibleLinkButtonsNotInForcedVisiblePaths = _pageLinkDictionary.SelectMany(kvp => kvp.Value)
                                                                                     .Where(lb => _forcedVisiblePages.Contains(lb.TargetPageUniqueId));
            // The visited set stops the walk when links form a cycle.
            SetForcedVisibleLinkButtonsRecursive(forcedVisibleLinkButtonsNotInForcedVisiblePaths);

            // No need to do anything for the forced visible option for filter list buttons
            var linkButtonsToMask = _pageLinkDictionary.SelectMany(kvp => kvp.Value)
                                                       .Where(lb => lb is IVocabPlannerWordButton && !lb.IsForcedVisible);

            // First, mask out any buttons which should actually be masked
            foreach (IVocabPlannerWordButton wordButton in linkButtonsToMask)
                wordButton.SetMasked(CurrentVocabList.FindEntryWithText(wordButton.Text) == null);

            // All other link buttons start masked: everything except links on forced-visible
            // paths, links on forced-visible pages and link word buttons, whose list-based mask
            // from the previous step stands.
            foreach (var linkButton in _pageLinkDictionary.SelectMany(kvp => kvp.Value).Except(forcedVisiblePathLinkButtons).Except(_forcedVisibleLinkButtons).Except(linkButtonsToMask))
                linkButton.SetMasked(true);

            // Second, keep track of pages that we need to unmask to prevent an infinite loop
            var unmaskVisitedPages = new HashSet<Guid>();
            var linkButtonsToUnmaskedPages = new HashSet<IVocabPlannerLinkButton>();
            // Walks upward one level per call: unmasks the links leading to the given pages,
            // excluding those on forced-visible pages, then repeats for the pages those links sit
            // on. The visited set prevents endless loops on link cycles.
            void UnmaskPagesRecursive(IEnumerable<Guid> pagesToProcess)
            {
                var pagesToUnmask = new HashSet<Guid>();
                foreach (var pageUniqueId in pagesToProcess)
                {
                    if (unmaskVisitedPages.Contains(pageUniqueId))
                        continue;
                    unmaskVisitedPages.Add(pageUniqueId);

                    HashSet<IVocabPlannerLinkButton> linkButtonsToUnmask;
                    // A page no link leads to, such as home, ends its branch of the walk.
                    if (!_pageLinkDictionary.TryGetValue(pageUniqueId, out linkButtonsToUnmask))
                        continue;

                    // Remove the forced visible pages so we don't unmask pages outside our vocab list
                    linkButtonsToUnmask.ExceptWith(_forcedVisibleLinkButtons);
                    linkButtonsToUnmaskedPages.UnionWith(linkButtonsToUnmask);
                    foreach (var linkButton in linkButtonsToUnmask)
                    {
                        linkButton.SetMasked(false);
                        pagesToUnmask.Add(linkButton.PageUniqueId);
                    }
                }

                // Recursion ends when a level unmasks no links, which happens at the roots.
                if (pagesToUnmask.Any())
                    UnmaskPagesRecursive(pagesToUnmask);
            }

            // Label keys are lowercase, so list entries are looked up in that form; every visible
            // button whose label is listed contributes its page.
            var wordButtonsInUnmaskedPages = _buttonLabelDictionary.Where(kvp => CurrentVocabList.FindEntryWithText(kvp.Key) != null)
                                                                   .SelectMany(kvp => kvp.Value);
            var wordButonPages = wordButtonsInUnmaskedPages.Select(wb => wb.PageUniqueId).Distinct();
            // Starts the upward unmasking from each such page once, Distinct removing repeats.
            UnmaskPagesRecursive(wordButonPages);
        }

        /// <summary>
        /// With mask true, entries for the buttons' texts are removed; with mask false, texts
        /// missing from the list are added, deduplicated ignoring case. Either way the buttons
        /// change through the entry methods, which update every button sharing a label.
        /// </summary>
        private void SetButtonMasking(IEnumerable<IVocabPlannerWordButton> wordButtons, bool mask)
        {
            var entriesToRemove = new List<VocabListEntry>();
            var entriesToAdd = new List<string>();
            foreach (var wordButton in wordButtons)
            {
                var vocabListEntry = CurrentVocabList.FindEntryWithText(wordButton.Text);
                if (mask && vocabListEntry != null)
                    entriesToRemove.Add(vocabListEntry);
                else if (!mask && vocabListEntry == null)
                    entriesToAdd.Add(wordButton.Text);
            }

            // Runs even when nothing was collected, so link masking is recomputed on every call.
            if (mask)
                RemoveEntries(entriesToRemove);
            else
                AddEntries(entriesToAdd.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Unmasks every word button in scope while collecting texts not yet listed, then adds them
        /// once each ignoring case. Example: "Dog" on one page and "dog" on another give one entry.
        /// </summary>
        private void ShowPage(Guid pageUniqueId, bool recurse)
        {
            var entryTextsToAdd = new List<string>();
            ApplyMasking(pageUniqueId, b =>
            {
                if (CurrentVocabList.FindEntryWithText(b.Text) == null)
                    entryTextsToAdd.Add(b.Text);
                return false;
            }, recurse);

            if (entryTextsToAdd.Count > 0)
                AddEntries(entryTextsToAdd.Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Masks every word button in scope while collecting the entries they match, then removes
        /// those entries and recomputes link masking.
        /// </summary>
        private void MaskPage(Guid pageUniqueId, bool recurse)
        {
            var entriesToRemove = new List<VocabListEntry>();
            ApplyMasking(pageUniqueId, b =>
            {
                var vocabListEntry = CurrentVocabList.FindEntryWithText(b.Text);
                if (vocabListEntry != null)
                    entriesToRemove.Add(vocabListEntry);
                return true;
            }, recurse);

            // Masking the whole set from home also removes entries with no button, such as invalid
            // ones from SearchAndShow; ToList takes a copy because removal changes Entries.
            if (pageUniqueId == HomePageUniqueId && recurse)
                RemoveEntries(CurrentVocabList.Entries.ToList());
            else if (entriesToRemove.Count > 0)
                RemoveEntries(entriesToRemove);
        }

        /// <summary>
        /// Adds each text without saving or link updates per entry, then saves the list once. Link
        /// masking is recomputed only for valid entries, since invalid ones have no button to show.
        /// </summary>
        private void AddEntries(IEnumerable<string> entryTextsToAdd, bool recent = true, bool valid = true)
        {
            foreach (var entryTextToAdd in entryTextsToAdd)
                AddEntry(entryTextToAdd, false, recent, valid, false);
            CurrentVocabList.Save();

            if (valid)
                UpdateLinkButtonMasking();
        }

        /// <summary>
        /// Blank texts are ignored. Invalid entries are stored without touching buttons; valid ones
        /// unmask every visible button whose label matches ignoring case.
        /// </summary>
        private void AddEntry(string entryTextToAdd, bool updateLinks, bool recent = true, bool valid = true, bool persist = true)
        {
            if (string.IsNullOrWhiteSpace(entryTextToAdd))
                return;
            CurrentVocabList.FactoryEntry(entryTextToAdd, recent, persist, valid);

            // No need to update the UI since we're not displaying any invalid entries
            if (!valid)
                return;

            // Lowercased because label keys are lowercase.
            HashSet<IVocabPlannerWordButton> buttons;
            if (_buttonLabelDictionary.TryGetValue(entryTextToAdd.ToLower(), out buttons))
            {
                foreach (var button in buttons)
                    button.SetMasked(false);
            }

            if (updateLinks)
                UpdateLinkButtonMasking();
        }

        /// <summary>
        /// Each entry goes through RemoveEntry without persisting or link updates, which masks its
        /// buttons. The whole batch is then passed to CurrentVocabList.RemoveEntries, and link
        /// masking is recomputed once.
        /// </summary>
        private void RemoveEntries(IEnumerable<VocabListEntry> entriesToRemove)
        {
            foreach (var entryToRemove in entriesToRemove)
                RemoveEntry(entryToRemove, false, false);
            CurrentVocabList.RemoveEntries(entriesToRemove);
            UpdateLinkButtonMasking();
        }

        /// <summary>
        /// Reads every page layout joined to its page and keeps, per page, the layout whose stored
        /// setting equals the one this device would use now. That setting is built from the page's
        /// own grid or the set's default, whether navigation buttons are used, and the user's
        /// language level, or 0 without a user or settings.
        /// </summary>
        private void CachePageLayoutIds()
        {
            _cachedPageLayoutIds.Clear();

            _pageSet.Execute(db =>
            {
                // Four columns per row: the page unique id, the layout id, the stored layout
                // setting and the page's own grid dimension.
                var queryString = SnapExtensions.Combine(new[] { "SELECT " + PageUniqueIdTblCol.FullColumnName + ", " + PageLayoutIdTblCol.FullColumnName + ", " + PageLayoutPageLayoutSettingTblCol.FullColumnName + ", " + PageGridDimensionTblCol.ColumnName,
                                          "FROM " + PageLayoutIdTblCol.TableName,
                                          "JOIN " + PageIdTblCol.TableName + " ON " + PageLayoutPageIdTblCol.FullColumnName + " == " + PageIdTblCol.FullColumnName }, "\n");
                var queryStmt = db.Platform.SQLiteApi.Prepare2(db.Handle, queryString);
                // If preparing the statement fails nothing is cached, and the content walk then
                // reads no pages at all.
                if (queryStmt == null)
                    return;

                // The message bar is one row wide with an extra column when a toolbar is shown: a
                // 5-column set with the toolbar on looks for 6 by 1.
                var additionalButtonCol = new GridDimension(_pageSet.GridDimension.Columns + (_pageSet.ActiveToolBarLocation != ToolbarLocation.Off ? 1 : 0), 1);

                while (db.Platform.SQLiteApi.Step(queryStmt) == Result.Row)
                {
                    var pageId = db.Platform.SQLiteApi.ColumnText16(queryStmt, 0);
                    var pageLayoutId = db.Platform.SQLiteApi.ColumnInt(queryStmt, 1);
                    var pageLayoutSettingsStr = db.Platform.SQLiteApi.ColumnText16(queryStmt, 2);
                    var gridDimensionStr = db.Platform.SQLiteApi.ColumnText16(queryStmt, 3);
                    // A page without its own grid dimension falls back to the page set's grid.
                    var gridDimension = gridDimensionStr != null ? new GridDimension(gridDimensionStr) : _pageSet.GridDimension;
                    var useNavigationButtons = _pageSet.ShouldUseNavigationButtons(gridDimension);

                    var pageLayoutSetting = new PageLayoutSetting(gridDimension, useNavigationButtons, _pageSet.User?.Settings?.LanguageLevel ?? 0);
                    var pageUniqueId = new Guid(pageId);
                    var defaultPageLayoutSetting = new PageLayoutSetting(pageLayoutSettingsStr);
                    // The message bar is matched on grid size alone, not the full layout setting,
                    // and skips the general comparison below.
                    if ((pageUniqueId == MessageBarUniqueId) && defaultPageLayoutSetting.GridDimension.Equals(additionalButtonCol))
                    {
                        _cachedPageLayoutIds.Add(pageUniqueId, pageLayoutId);
                        continue;
                    }
                    if (defaultPageLayoutSetting.Equals(pageLayoutSetting))
                        _cachedPageLayoutIds.Add(pageUniqueId, pageLayoutId);
                }
                // Finalize releases the prepared statement after all rows are stepped.
                db.Platform.SQLiteApi.Finalize(queryStmt);
            });
        }

        /// <summary>
        /// Visible link buttons on a page, or an empty sequence for a page that was never read.
        /// </summary>
        private IEnumerable<IVocabPlannerLinkButton> GetLinkButtonsOnPage(Guid pageUniqueId)
        {
            if (!_allButtonsByPageDictionary.ContainsKey(pageUniqueId))
                return new List<IVocabPlannerLinkButton>();
            return _allButtonsByPageDictionary[pageUniqueId].Where(b => b is IVocabPlannerLinkButton && b.IsVisible).Cast<IVocabPlannerLinkButton>();
        }

        /// <summary>
        /// Visible word buttons on a page, or an empty sequence for a page that was never read.
        /// </summary>
        private IEnumerable<IVocabPlannerWordButton> GetWordButtonsOnPage(Guid pageUniqueId)
        {
            if (!_allButtonsByPageDictionary.ContainsKey(pageUniqueId))
                return new List<IVocabPlannerWordButton>();
            return _allButtonsByPageDictionary[pageUniqueId].Where(b => b is IVocabPlannerWordButton && b.IsVisible).Cast<IVocabPlannerWordButton>();
        }

        /// <summary>
        /// Every visible button on a page, or an empty sequence for a page that was never read.
        /// </summary>
        private IEnumerable<IVocabPlannerButton> GetAllButtonsOnPage(Guid pageUniqueId)
        {
            if (!_allButtonsByPageDictionary.ContainsKey(pageUniqueId))
                return new List<VocabPlannerNonParticipatingButton>();
            return _allButtonsByPageDictionary[pageUniqueId].Where(b => b.IsVisible);
        }

        /// <summary>
        /// Finds the planner wrapper for a button by its page id, then by button unique id; returns
        /// null for a null button, an unread page or an unknown button.
        /// </summary>
        private IVocabPlannerButton GetVocabPlannerButtonFromButton(Button button)
        {
            if (button == null)
                return null;
            if (!_allButtonsByPageDictionary.ContainsKey(button.Page.UniqueId))
                return null;

            return _allButtonsByPageDictionary[button.Page.UniqueId].FirstOrDefault(b => b.ButtonUniqueId == button.UniqueId);
        }

        /// <summary>
        /// Reads the buttons placed on one page in one layout and wraps each by its role: word,
        /// link, link word, go home, go back or non-participating. The role comes from content
        /// type, active content and the serialized command text.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private static IEnumerable<IVocabPlannerButton> GetPageButtons(PageSet pageSet, Guid pageUniqueId, int pageLayoutId)
        {
            // Joins each button to its command sequence, element reference, page and placement;
            // the first parameter filters by page unique id and the second by layout id.
            var buttonQuery = new []{ "SELECT " + ButtonUniqueIdTblCol.FullColumnName + ", ",
                                      ButtonLabelTblCol.FullColumnName + ", ",
                                      ButtonMessageTblCol.FullColumnName + ", ",
                                      ButtonContentTypeTblCol.FullColumnName + ", ",
                                      ButtonActiveContentTypeTblCol.FullColumnName + ", ",
                                      CommandSequenceSerializedCommandsTblCol.FullColumnName + ", ",
                                      ElementPlacementIdTblCol.FullColumnName + ", ",
                                      ElementPlacementVisibleTblCol.FullColumnName + ", ",
                                      ElementReferenceLanguageTblCol.FullColumnName + ", ",
                                      PageLanguageTblCol.FullColumnName + " ",
                                      "FROM " + ButtonLabelTblCol.TableName,
                                      "JOIN " + CommandSequenceButtonIdTblCol.TableName + " ON " + ButtonIdTblCol.FullColumnName + " == " + CommandSequenceButtonIdTblCol.FullColumnName,
                                      "JOIN " + ElementReferenceIdTblCol.TableName + " ON " + ButtonElementReferenceIdTblCol.FullColumnName + " == " + ElementReferenceIdTblCol.FullColumnName,
                                      "JOIN " + PageIdTblCol.TableName + " ON " + ElementReferencePageIdTblCol.FullColumnName + " == " + PageIdTblCol.FullColumnName + " AND " + PageUniqueIdTblCol.FullColumnName + " == ?",
                                      "JOIN " + ElementPlacementIdTblCol.TableName + " ON " + ElementPlacementElementReferenceIdTblCol.FullColumnName + " == " + ButtonElementReferenceIdTblCol.FullColumnName + " AND " + ElementPlacementPageLayoutIdTblCol.FullColumnName + " == ?" };

            var buttonQueryString = SnapExtensions.Combine(buttonQuery, "\n");
            var buttons = new HashSet<IVocabPlannerButton>();

            pageSet.Execute(db =>
            {
                var queryStmt = db.Platform.SQLiteApi.Prepare2(db.Handle, buttonQueryString);
                if (queryStmt == null)
                    return;

                // In SQLite, a length of -1 reads the text up to its terminator and a destructor
                // value of -1 means SQLITE_TRANSIENT, so SQLite keeps its own copy of the string.
                db.Platform.SQLiteApi.BindText16(queryStmt, 1, pageUniqueId.ToString(), -1, new IntPtr(-1));
                db.Platform.SQLiteApi.BindInt(queryStmt, 2, pageLayoutId);

                // Rows are read in the order SQLite returns them; the HashSet then keeps one
                // wrapper per row.
                while (db.Platform.SQLiteApi.Step(queryStmt) == Result.Row)
                {
                    var buttonUniqueId = new Guid(db.Platform.SQLiteApi.ColumnText16(queryStmt, 0));
                    var buttonLabel = db.Platform.SQLiteApi.ColumnText16(queryStmt, 1)?.Trim();
                    var buttonMessage = db.Platform.SQLiteApi.ColumnText16(queryStmt, 2)?.Trim();
                    var buttonContentType = (ButtonContentType)db.Platform.SQLiteApi.ColumnInt(queryStmt, 3);
                    var buttonActiveContentType = (ActiveContentType)db.Platform.SQLiteApi.ColumnInt(queryStmt, 4);
                    var serializedCommands = db.Platform.SQLiteApi.ColumnText16(queryStmt, 5);
                    var buttonIndex = db.Platform.SQLiteApi.ColumnInt(queryStmt, 6);
                    var visible = db.Platform.SQLiteApi.ColumnInt(queryStmt, 7) == 1;
                    var buttonLanguage = db.Platform.SQLiteApi.ColumnText16(queryStmt, 8)?.Trim();
                    var pageLanguage = db.Platform.SQLiteApi.ColumnText16(queryStmt, 9)?.Trim();
                    // The spoken message wins when it is nonblank: label "Hi" with message "Hello
                    // there" gives "Hello there".
                    var participatingText = string.IsNullOrWhiteSpace(buttonMessage) ? buttonLabel : buttonMessage;

                    var doesNotActivateContent = buttonActiveContentType == ActiveContentType.None;
                    // Commands are recognized by searching the serialized JSON for a "$type"
                    // marker; a speaking button also needs nonblank text.
                    var doesDoWord = serializedCommands.Contains(DoMessageSerializedCommand) && !string.IsNullOrWhiteSpace(participatingText);
                    // Link, open-dashboard and open-keyboard commands count as links only when no
                    // conditional-navigation command is present.
                    var doesLinkingSubcategoryCommand =
                           (serializedCommands.Contains(LinkSerializedCommand)
                            || serializedCommands.Contains(OpenDashboardSerializedCommand)
                            || serializedCommands.Contains(OpenKeyboardSerializedCommand))
                            && !serializedCommands.Contains(ConditionalNavigationSerializedCommand);

                    // Regular buttons take part only with no active content and a word or link
                    // command; grammar and implied-subject buttons always take part.
                    if ((buttonContentType == ButtonContentType.Regular && doesNotActivateContent && (doesDoWord || doesLinkingSubcategoryCommand)) ||
                        buttonContentType == ButtonContentType.Grammar ||
                        buttonContentType == ButtonContentType.ImpliedSubject)
                    {
                        // A button that both links and speaks becomes a link word button, so it is
                        // both masked by the list and followed as a link.
                        if (doesLinkingSubcategoryCommand)
                        {
                            var linkedPageUniqueId = GetLinkCommandTargetPageUniqueId(pageSet, serializedCommands);
                            if (doesDoWord)
                            {
                                // Language falls back from the element reference to the page, then
                                // to the page set.
                                var language = buttonLanguage ?? pageLanguage ?? pageSet.Language;
                                buttons.Add(new VocabPlannerLinkWordButton(buttonUniqueId, buttonIndex, pageUniqueId, language, participatingText, linkedPageUniqueId, true, visible));
                            }
                            else
                            {
                                buttons.Add(new VocabPlannerLinkButton(buttonUniqueId, buttonIndex, pageUniqueId, linkedPageUniqueId, true, visible));
                            }
                        }
                        else
                        {
                            var language = buttonLanguage ?? pageLanguage ?? pageSet.Language;
                            buttons.Add(new VocabPlannerWordButton(buttonUniqueId, buttonIndex, pageUniqueId, language, participatingText, true, visible));
                        }
                    }
                    else
                    {
                        // Other buttons are sorted as go home, go back or non-participating,
                        // checked in that order.
                        if (serializedCommands.Contains(GoHomeSerializedCommand))
                            buttons.Add(new VocabPlannerGoHomeButton(buttonUniqueId, buttonIndex, pageUniqueId, visible));
                        else if (serializedCommands.Contains(GoBackSerializedCommand))
                            buttons.Add(new VocabPlannerGoBackButton(buttonUniqueId, buttonIndex, pageUniqueId, visible));
                        else
                            buttons.Add(new VocabPlannerNonParticipatingButton(buttonUniqueId, buttonIndex, pageUniqueId, visible));
                    }
                }

                db.Platform.SQLiteApi.Finalize(queryStmt);
            });

            return buttons;
        }

        /// <summary>
        /// Dashboard wins over keyboard, and keyboard over a plain link. For a link, the 36
        /// characters after the "LinkedPageId" key are read as a hyphenated GUID.
        /// </summary>
        private static Guid GetLinkCommandTargetPageUniqueId(PageSet pageSet, string serializedCommands)
        {
            if (serializedCommands.Contains(OpenDashboardSerializedCommand))
                return pageSet.Dashboard.UniqueId;

            if (serializedCommands.Contains(OpenKeyboardSerializedCommand))
                return pageSet.KeyboardPageId;

            var startIndex = serializedCommands.IndexOf(LinkedPageIdString, StringComparison.OrdinalIgnoreCase) + LinkedPageIdString.Length;
            return new Guid(serializedCommands.Substring(startIndex, 36));
        }

        /// <summary>
        /// Each marker is the JSON fragment "$type":"value" with the value the command serializer
        /// gives that command type, matched by substring search.
        /// </summary>
        private static readonly string LinkSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(Link))}\"";
        private static readonly string DoMessageSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(DoMessage))}\"";
        private static readonly string GoHomeSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(GoHome))}\"";
        private static readonly string GoBackSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(GoBack))}\"";
        private static readonly string OpenDashboardSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(OpenDashboard))}\"";
        private static readonly string OpenKeyboardSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(OpenKeyboard))}\"";
        private static readonly string ConditionalNavigationSerializedCommand = $"\"$type\":\"{CommandSerializer.GetValueForCommandType(typeof(ConditionalNavigation))}\"";
        /// <summary>
        /// The JSON key whose string value is the linked page's GUID.
        /// </summary>
        private static readonly string LinkedPageIdString = "\"LinkedPageId\":\"";


        /// <summary>
        /// One-way: the PageSet's enabled flag and current list id flow into this service's
        /// properties of the same names.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabPlannerService, PageSet> PageSetBindingDescription = new SimpleOneWayBindingDescription<VocabPlannerService, PageSet>
        {
            {vps => vps.VocabPlannerEnabled, ps => ps.VocabPlannerEnabled},
            {vps => vps.VocabPlannerCurrentListUniqueId, ps => ps.VocabPlannerCurrentListUniqueId}
        };

        /// <summary>
        /// Table and column descriptors used to build the raw SQL text in CachePageLayoutIds and
        /// GetPageButtons.
        /// </summary>
        private static readonly TableColumn PageIdTblCol = TableColumn.Factory<Page, int>(page => page.Id);
        private static readonly TableColumn PageUniqueIdTblCol = TableColumn.Factory<Page, Guid>(page => page.UniqueId);
        private static readonly TableColumn PageGridDimensionTblCol = TableColumn.Factory<Page, GridDimension?>(page => page.GridDimension);
        private static readonly TableColumn PageLanguageTblCol = TableColumn.Factory<Page, string>(page => page.Language);
        private static readonly TableColumn PageLayoutIdTblCol = TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.Id);
        private static readonly TableColumn PageLayoutPageIdTblCol = TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.PageId);
        private static readonly TableColumn PageLayoutPageLayoutSettingTblCol = TableColumn.Factory<PageLayout, PageLayoutSetting>(pageLayout => pageLayout.PageLayoutSetting);
        private static readonly TableColumn ElementReferenceIdTblCol = TableColumn.Factory<ElementReference, int>(elementReference => elementReference.Id);
        private static readonly TableColumn ElementReferencePageIdTblCol = TableColumn.Factory<ElementReference, int>(elementReference => elementReference.PageId);
        private static readonly TableColumn ElementReferenceLanguageTblCol = TableColumn.Factory<ElementReference, string>(elementReference => elementReference.Language);
        private static readonly TableColumn ButtonIdTblCol = TableColumn.Factory<Button, int>(button => button.Id);
        private static readonly TableColumn ButtonElementReferenceIdTblCol = TableColumn.Factory<Button, int>(button => button.ElementReferenceId);
        private static readonly TableColumn ButtonUniqueIdTblCol = TableColumn.Factory<Button, Guid>(button => button.UniqueId);
        private static readonly TableColumn ButtonLabelTblCol = TableColumn.Factory<Button, string>(button => button.Label);
        private static readonly TableColumn ButtonMessageTblCol = TableColumn.Factory<Button, string>(button => button.Message);
        private static readonly TableColumn ButtonContentTypeTblCol = TableColumn.Factory<Button, ButtonContentType>(button => button.ContentType);
        private static readonly TableColumn ButtonActiveContentTypeTblCol = TableColumn.Factory<Button, ActiveContentType>(button => button.ActiveContentType);
        private static readonly TableColumn CommandSequenceButtonIdTblCol = TableColumn.Factory<CommandSequence, int>(commandSequence => commandSequence.ButtonId);
        private static readonly TableColumn CommandSequenceSerializedCommandsTblCol = TableColumn.Factory<CommandSequence, string>(commandSequence => commandSequence.SerializedCommands);
        private static readonly TableColumn ElementPlacementIdTblCol = TableColumn.Factory<ElementPlacement, int>(elementPlacement => elementPlacement.Id);
        private static readonly TableColumn ElementPlacementElementReferenceIdTblCol = TableColumn.Factory<ElementPlacement, int>(elementPlacement => elementPlacement.ElementReferenceId);
        private static readonly TableColumn ElementPlacementVisibleTblCol = TableColumn.Factory<ElementPlacement, bool>(elementPlacement => elementPlacement.Visible);
        private static readonly TableColumn ElementPlacementPageLayoutIdTblCol = TableColumn.Factory<ElementPlacement, int>(elementPlacement => elementPlacement.PageLayoutId);
    }
}
