/*
 * Builds the command picker. It reads the command library's categories for the editor's page set,
 * filters them, and wraps each command in a CommandPickerItem held in _allCategories. The
 * Categories collection, which the view shows, either shares those same category objects or holds
 * one synthetic search-results category. Typing a search term rebuilds Categories from ranked
 * copies, and clearing the term restores the shared objects. Favoriting keeps a favorites category
 * in both collections, links each original item with its favorite copy, and writes the favorite
 * command handlers back to the user settings after every toggle. Picking an item passes its
 * command to the callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.Common;
using BritezaCommand = Snap.Core.Commands.Command;


namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class CommandPickerViewModel : SnapViewModelBase, IEditorViewModel, ICommandPickerCallback
    {
        /// <summary>
        /// Holds a list of categories kept in the order set by CommandCategoryOrder. Items are
        /// routed to the category whose NameKey equals the item's CategoryNameKey.
        /// </summary>
        public class CategoryObservableCollection : ObservableCollection<CommandPickerCategory>
        {
            #region Private Member Vars

            private ICommandPickerCallback _callback;

            #endregion

            #region Constructor

            public CategoryObservableCollection(ICommandPickerCallback callback)
            {
                _callback = callback;
            }

            #endregion

            #region Public Properties

            public IEnumerable<string> Keys => this.Select(i => i.Key);

            #endregion

            #region Public Methods

            /// <summary>
            /// Adds an item to the current categories. If the category does not exist, a new category will be created.
            /// </summary>
            /// <param name="item"></param>
            /// <returns></returns>
            public CommandPickerCategory Add(CommandPickerItem item, bool inOrder = true)
            {
                CommandPickerCategory category = TryFindCategory(item);
                if (category == null)
                {
                    // The new category starts with this item in it and is localized before it is
                    // placed in order.
                    var newCategory = new CommandPickerCategory(item.CategoryNameKey, _callback) {item};
                    newCategory.Localize();
                    AddInOrder(newCategory);

                    // Returning the new category lets the caller add the same instance to another
                    // collection. The method returns null when the item went into a category that
                    // already existed.
                    return newCategory;
                }

                if (inOrder)
                {
                    // With inOrder false the item is appended. Search results rely on this to keep
                    // their ranking.
                    category.AddInOrder(item);
                }
                else
                {
                    category.Add(item);
                }

                return null;
            }

            public void AddInOrder(CommandPickerCategory category)
            {
                for (int i = 0; i < Count; ++i)
                {
                    // Inserts before the first category whose rank is the same or later. For
                    // example, with [Navigation, Media], a Device category has rank 5, Navigation
                    // has rank 1 and Media has rank 8, so Device goes in at index 1. IndexOf gives
                    // the first match. Each NameKey must already be in NameKeyToCategoryType, or
                    // the lookup throws.
                    if (CommandCategoryOrder.IndexOf(NameKeyToCategoryType[this[i].NameKey]) >=
                            CommandCategoryOrder.IndexOf(NameKeyToCategoryType[category.NameKey]))
                    {
                        Insert(i, category);
                        return;
                    }
                }

                // Nothing has a later rank, so the category goes at the end.
                Add(category);
            }

            public IEnumerable<CommandPickerItem> EnumerateItems()
            {
                return this.SelectMany(g => g);
            }

            /// <summary>
            /// Removes an item from the current categories. If the category empties out, then it is also removed.
            /// </summary>
            /// <param name="item"></param>
            /// <returns>Returns the category that was removed, or null if no category was removed.</returns>
            public CommandPickerCategory Remove(CommandPickerItem item)
            {
                CommandPickerCategory category = TryFindCategory(item);
                if (category != null)
                {
                    // When the item is the only one left, the whole category is removed and
                    // returned, so the caller can remove that same category from another
                    // collection.
                    if (category.Count == 1 && category[0].Equals(item))
                    {
                        Remove(category);
                        return category;
                    }
                    else
                    {
                        category.Remove(item);
                    }
                }

                return null;
            }

            public void ReplaceWith(CategoryObservableCollection replacementCollection)
            {
                // Skips the rebuild when both collections hold exactly one category and
                // HasSameItems reports a match. This avoids clearing and refilling the view for a
                // search that gives the same results again.
                if (Count != 1 || replacementCollection.Count != 1 || !this[0].HasSameItems(replacementCollection[0]))
                {
                    for (int i = Count - 1; i >= 0; --i)
                    {
                        // Clears from the end backwards, so the indexes still to be removed do not
                        // shift.
                        RemoveAt(i);
                    }

                    // Necessary to maintain category sorting
                    foreach (var category in replacementCollection)
                    {
                        // The same category objects are inserted, not copies. After this, the two
                        // collections share categories, and a change to one category shows in
                        // both.
                        AddInOrder(category);
                    }
                }
            }

            #endregion

            #region Private Methods

            private CommandPickerCategory TryFindCategory(CommandPickerItem item)
            {
                return this.FirstOrDefault(x => x.NameKey.Equals(item.CategoryNameKey));
            }

            #endregion
        }

        #region Private Member Vars

        /// <summary>
        /// Category types ranked by their position in this list. AddInOrder uses the position to
        /// order categories. Types that appear twice are ranked by their first position.
        /// </summary>
        private static readonly List<CommandCategoryType> CommandCategoryOrder = new List<CommandCategoryType>{
            CommandCategoryType.Favorites,
            CommandCategoryType.Navigation,
            CommandCategoryType.AccessMethod,
            CommandCategoryType.VolumeControl,
            CommandCategoryType.BoardmakerActivities,
            CommandCategoryType.Device,
            CommandCategoryType.EnvironmentalControl,
            CommandCategoryType.VocabularyPlanner,
            CommandCategoryType.Media,
            CommandCategoryType.AccessIt,
            CommandCategoryType.Speaking,
            CommandCategoryType.MessageWindow,
            CommandCategoryType.BehaviorSupports,
            CommandCategoryType.LaunchApps,
            CommandCategoryType.PartnerWindow,
            CommandCategoryType.PartnerWindow,
            CommandCategoryType.SearchResults,
            CommandCategoryType.PowerUser
        };

        /// <summary>
        /// Maps a category NameKey to its type so AddInOrder can rank categories. It is static, so
        /// every picker instance reads and writes the same map. FilterCommandsByScope fills it,
        /// including the synthetic favorites and search-result keys.
        /// </summary>
        private static Dictionary<string, CommandCategoryType> NameKeyToCategoryType = new Dictionary<string, CommandCategoryType> { };
        
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IGlobalSettings _globalSettings;
        private readonly Action<BritezaCommand> _onCommandSelected;
        private readonly string _parentTitleKey;
        private readonly CommandScope[] _scopeFilter;

        /// <summary>
        /// Every command that passed the filters, plus the favorites category. Search mode never
        /// replaces this collection; it is only swapped into Categories by sharing its category
        /// objects.
        /// </summary>
        private CategoryObservableCollection _allCategories;
        private string _parentTitle;
        private string _searchActionsPlaceholderText;
        private string _searchTerm;
        /// <summary>
        /// True while a non-blank search term is active. It tells FavoriteDidToggle and Localize
        /// that Categories holds search copies rather than the shared categories.
        /// </summary>
        private bool _searchMode;
        private CommandCategoryDialogViewModel _commandCategoryDialogViewModel;
        private CommandPickerItem _selectedCommandPickerItem;
        private IPageSetEditor _editor;
        private string _titleLabel;

        #endregion

        #region Constructor

        public CommandPickerViewModel(
            IPageSetEditor editor,
            string parentTitleKey,
            Action<BritezaCommand> onCommandSelected,
            CommandScope[] scopeFilter = null)
            : base()
        {
            // The order of steps below matters. Setting Editor builds _allCategories. Loading
            // favorites needs both Editor and _allCategories. Categories is then filled from the
            // finished _allCategories, and Localize goes through _allCategories.
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            _scopeFilter = scopeFilter;
            Editor = editor;

            _parentTitleKey = parentTitleKey;
            _onCommandSelected = onCommandSelected;

            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            InfoImage = resourceService.GetImage("info_midnight.emf");
            FavoriteOnImage = resourceService.GetImage("favorite_on.emf");
            FavoriteOffImage = resourceService.GetImage("favorite_off.emf");
            

            LoadFavoritesFromUserSettings();

            CategoryObservableCollection categories = new CategoryObservableCollection(this);
            // A new collection is always empty, so ReplaceWith here copies every category from
            // _allCategories, sharing the same objects.
            categories.ReplaceWith(_allCategories);
            Categories = categories;

            Localize();
        }

        #endregion

        #region Public Properties

        public CategoryObservableCollection Categories { get; }

        public string ParentTitle
        {
            get => _parentTitle;

            private set
            {
                if(string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                this.RaisePropertyChanged(nameof(ParentTitle));
            }
        }

        public string SearchActionsPlaceholderText
        {
            get => _searchActionsPlaceholderText;

            private set
            {
                if (string.Equals(_searchActionsPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _searchActionsPlaceholderText = value;
                this.RaisePropertyChanged(nameof(SearchActionsPlaceholderText));
            }
        }

        public string SearchTerm
        {
            get => _searchTerm;

            set
            {
                if (_searchTerm == value) return;

                // A null term is stored as an empty string. Filtering runs after the change
                // notification.
                _searchTerm = value ?? "";
                this.RaisePropertyChanged(nameof(SearchTerm));
                FilterWithSearchTerm(_searchTerm);
            }
        }
        
        public CommandPickerItem SelectedCommandPickerItem
        {
            get => _selectedCommandPickerItem;

            set
            {
                // CommandPickerItem does not override Equals(object), so this check compares
                // references. A different copy of the same command therefore counts as a new
                // selection.
                if (Equals(_selectedCommandPickerItem, value))
                {
                    return;
                }

                _selectedCommandPickerItem = value;
                this.RaisePropertyChanged(nameof(SelectedCommandPickerItem));
                if (_selectedCommandPickerItem == null)
                {
                    return;
                }

                if (_selectedCommandPickerItem != null)
                {
                    // Setting the selection to null only raises the change. The callback runs only
                    // for a non-null item and receives the wrapped command.
                    _onCommandSelected?.Invoke(_selectedCommandPickerItem.Command);
                }
            }
        }

        public string TitleLabel
        {
            get => _titleLabel;

            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _titleLabel = value;
                this.RaisePropertyChanged(nameof(TitleLabel));
            }
        }

        public IBritezaImage FavoriteOffImage { get; }

        public IBritezaImage FavoriteOnImage { get; }

        public IBritezaImage InfoImage { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called by an item's favorite command. It flips the item's flag first, and the branches
        /// below then act on the new state. Categories and _allCategories are kept in step: in
        /// normal mode they share category objects, while in search mode only _allCategories holds
        /// the favorites category. The favorites are saved at the end of every toggle.
        /// </summary>
        public void FavoriteDidToggle(CommandPickerItem commandPickerItem)
        {
            commandPickerItem.IsFavorite = !commandPickerItem.IsFavorite;
            if (commandPickerItem.IsFavorite)
            {
                if (_searchMode)
                {
                    // In search mode the item is a search copy. The favorite copy is made from the
                    // linked category item, so that item also gets its flag and link set. Only
                    // _allCategories is changed, because Categories holds the search results.
                    var duplicate = commandPickerItem.ItemInCategoryList.DuplicateAsFavorite();
                    commandPickerItem.ItemInFavorite = duplicate;
                    _allCategories.Add(duplicate);
                }
                else
                {
                    CommandPickerItem favoriteCopy;
                    if (commandPickerItem.ItemInCategoryList != null)
                    {
                        // An item that already points back to a category item is treated as the
                        // favorite copy, so its original is updated to match.
                        favoriteCopy = commandPickerItem;
                        commandPickerItem.ItemInCategoryList.IsFavorite = true;
                        commandPickerItem.ItemInCategoryList.ItemInFavorite = favoriteCopy;
                    }
                    else
                    {
                        favoriteCopy = commandPickerItem.DuplicateAsFavorite();
                    }
                    
                    // Adding through Categories also updates _allCategories while they share
                    // categories. Only a newly created favorites category has to be added to
                    // _allCategories as well.
                    CommandPickerCategory favorites = Categories.Add(favoriteCopy);
                    if (favorites != null)
                    {
                        _allCategories.Add(favorites);
                    }
                }
            }
            else
            {
                if (_searchMode)
                {
                    // Removes the favorite copy from _allCategories and clears the links on both
                    // the search copy and its original. The search results are left as they are.
                    _allCategories.Remove(commandPickerItem.ItemInFavorite);
                    commandPickerItem.ItemInFavorite = null;
                    CommandPickerItem categoryList = commandPickerItem.ItemInCategoryList;
                    categoryList.ItemInFavorite = null;
                    categoryList.IsFavorite = false;
                }
                else
                {
                    CommandPickerItem removeItem;
                    CommandPickerItem restoreItem;
                    // When the toggled item has no favorite link, it is the favorite copy, so it
                    // is removed and its original is reset. Otherwise it is the original, so its
                    // favorite copy is removed and the original itself is reset.
                    if (commandPickerItem.ItemInFavorite == null)
                    {
                        removeItem = commandPickerItem;
                        restoreItem = commandPickerItem.ItemInCategoryList;
                    }
                    else
                    {
                        removeItem = commandPickerItem.ItemInFavorite;
                        restoreItem = commandPickerItem;
                    }

                    // When this removed the last favorite, the emptied category comes back and is
                    // also removed from _allCategories. A partial removal already shows in both
                    // collections through the shared category.
                    CommandPickerCategory favorites = Categories.Remove(removeItem);
                    if (favorites != null)
                    {
                        _allCategories.Remove(favorites);
                    }

                    restoreItem.ItemInFavorite = null;
                    restoreItem.IsFavorite = false;
                }
            }

            SaveFavoriteCmdPickerItems();
        }

        public void ShowDescriptions(CommandPickerCategory commandPickerCategory)
        {
            // The dialog gets its own list, so changes to the category while the dialog is open do
            // not change the list it shows.
            var commands = new List<CommandPickerItem>(commandPickerCategory);

            // create overlay modal view
            _commandCategoryDialogViewModel = new CommandCategoryDialogViewModel(commandPickerCategory.NameKey, commands, OnExistingDescriptionModalEnded);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_commandCategoryDialogViewModel, null));
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                _editor = value;
                this.RaisePropertyChanged(nameof(Editor));

                // Setting the editor rebuilds _allCategories from the page set's command library.
                // The library list is copied first, so removing categories below does not change
                // the library. Categories is not refreshed here; the constructor fills it
                // afterwards.
                List<CommandCategory> categories = _editor.PageSet.CommandProcessor.CommandLibrary.Categories.ToList();
                
                //Remove the power user commands when power user is disabled
                if (!_globalSettings.PowerUser.IsEnabled)
                {
                    CommandCategory powerUserCategory = categories.Find(category => category.CategoryType == CommandCategoryType.PowerUser);
                    if (powerUserCategory != null)
                    {
                        categories.Remove(powerUserCategory);
                    }
                }

                //This page doesn't have vocabplanner capabilities so don't allow Predict N Speak Capability command buttons
                if(!_editor.PageSet.HasVocabPlannerCapability)
                {
                    CommandCategory predictNSpeak = categories.Find(category => category.CategoryType == CommandCategoryType.VocabularyPlanner);
                    if (predictNSpeak != null)
                    {
                        categories.Remove(predictNSpeak);
                    }
                }

                // Replaces _allCategories completely; the favorites category is not kept here. The
                // constructor restores favorites afterwards.
                _allCategories = FilterCommandsByScope(categories);
            }
            
        }

        public void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            TitleLabel = Strings.ActionPickerTitle;
            SearchActionsPlaceholderText = Strings.SearchActionsPlaceholderText;

            // localize all categories
            foreach (var category in _allCategories)
            {
                category.Localize();
            }

            // localize all duplicated camtegory items in search mode
            if (_searchMode)
            {
                // In search mode the copies in Categories do not belong to _allCategories, so they
                // need to be localized separately.
                foreach (var category in Categories)
                {
                    category.Localize();
                }
            }
        }

        public static string RemoveAccents(string s)
        {
            // FormD splits accented letters into a base letter followed by combining marks. Those
            // marks are dropped, and the rest is recomposed. For example, "é" becomes "e" plus
            // U+0301, and only "e" is kept.
            var formD = s.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();
            foreach (var ch in formD.Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark))
            {
                stringBuilder.Append(ch);
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        #endregion

        #region Private Methods

        private CategoryObservableCollection FilterCommandsByScope(List<CommandCategory> categories)
        {
            var result = new CategoryObservableCollection(this);

            foreach (var category in categories)
            {
                // Records every library category's type, even if the scope filter leaves that
                // category with no commands.
                NameKeyToCategoryType[category.NameKey] = category.CategoryType;
                foreach (var cmd in category.Commands)
                {
                    // filter commands
                    if (_scopeFilter == null || _scopeFilter.Length == 0 || _scopeFilter.Contains(cmd.Scope))
                    {
                        // Add creates a category the first time an item with that key arrives.
                        // Empty categories therefore never appear.
                        result.Add(new CommandPickerItem(cmd, category.NameKey, this));
                    }
                }
            }

            // These synthetic keys are not library categories, so they are added here so that
            // AddInOrder can rank favorites first and search results near the end.
            NameKeyToCategoryType["FavoritesCmdCategoryNameKey"] = CommandCategoryType.Favorites;
            NameKeyToCategoryType["SearchResultCmdCategoryNameKey"] = CommandCategoryType.SearchResults;

            return result;
        }

        private void FilterWithSearchTerm(string searchTerm)
        {
            // A term that is blank after trimming ends search mode and puts the shared categories
            // back into Categories.
            searchTerm = searchTerm?.Trim() ?? string.Empty;
            if (searchTerm.Length == 0)
            {
                _searchMode = false;
                Categories.ReplaceWith(_allCategories);
                return;
            }

            _searchMode = true;
            // The term is lowered and stripped of accents in the same way as NameLowered and
            // DescriptionLowered, so "Café" matches "cafe".
            searchTerm = RemoveAccents(searchTerm.ToLower());

            // <(name, category), item> sorted by name. each has diff result priority level
            IEnumerable<SortedDictionary<Tuple<string, string>, CommandPickerItem>> searchResult = new[]
            {
                new SortedDictionary<Tuple<string, string>, CommandPickerItem>(),
                new SortedDictionary<Tuple<string, string>, CommandPickerItem>(),
                new SortedDictionary<Tuple<string, string>, CommandPickerItem>()
            };

            // Go thru all commands and match for matching command
            foreach (var category in _allCategories)
            {
                // skip favorite category
                if (category.NameKey == "FavoritesCmdCategoryNameKey")
                    continue;

                // check if category name matches
                bool categoryNameMatches = false;
                // When the category name matches, every item in that category counts as at least a
                // third-tier match.
                if (category.NameLowered.Contains(searchTerm))
                {
                    categoryNameMatches = true;
                }

                foreach (var item in category)
                {
                    string lowerCommandName = item.NameLowered;
                    if (lowerCommandName.Contains(searchTerm)) // matches completely
                    {
                        // Only the first occurrence of the term is checked for word boundaries.
                        // For the term "vol", "set vol" has index 4 after a space and ends at
                        // length 7, so it goes in the first tier. "volume up" starts at 0 but 'u'
                        // follows at index 3, so it goes in the second tier.
                        int index = lowerCommandName.IndexOf(searchTerm);
                        int nextIndex = index + searchTerm.Length;
                        if (index == 0 || lowerCommandName[index - 1] == ' ') // starts with the string
                        {
                            if (nextIndex == lowerCommandName.Length || lowerCommandName[nextIndex] == ' ') // ends with the string
                            {
                                // First tier: the term forms whole words of the name. The continue
                                // stops the item from also being added to the second tier.
                                searchResult.First().Add(Tuple.Create(item.Name, item.CategoryNameKey), item);
                                continue;
                            }
                        }

                        searchResult.ElementAt(1).Add(Tuple.Create(item.Name, item.CategoryNameKey), item);
                    }
                    else if (categoryNameMatches || item.DescriptionLowered.Contains(searchTerm)) // matches without succeeding char
                    {
                        // Third tier: the name does not contain the term, but the category name or
                        // the description does. An item whose key (name, category key) is already
                        // in the same tier makes Add throw.
                        searchResult.ElementAt(2).Add(Tuple.Create(item.Name, item.CategoryNameKey), item);
                    }
                }
            }

            CategoryObservableCollection searchResultCategories = new CategoryObservableCollection(this);
            // Tiers are read in order, and each one is sorted by name and then by category key. So
            // all whole-word matches come first, then other name matches, then category or
            // description matches.
            foreach (var dictionary in searchResult)
            {
                foreach (var resultItem in dictionary.Values)
                {
                    // The copy points back to the category item and takes over its favorite state
                    // and link, so toggling the star in the results can update the original.
                    var commandCopy = new CommandPickerItem
                        (
                            resultItem.Command,
                            "SearchResultCmdCategoryNameKey",
                            this,
                            resultItem.IsFavorite,
                            resultItem,
                            resultItem.ItemInFavorite
                        );
                    searchResultCategories.Add(commandCopy, false);   // unsorted for the order to be preserved
                }
            }
            Categories.ReplaceWith(searchResultCategories);
        }
        
        private void LoadFavoritesFromUserSettings()
        {
            // Any favorites category already present is dropped first, so it can be rebuilt from
            // the saved settings.
            var favoriteCommandHandlers = Editor.PageSet.User.Settings.CommandPickerFavoritesCmdHandlers;
            var favoritesCategory = _allCategories.FirstOrDefault(c => c.NameKey.Equals("FavoritesCmdCategoryNameKey"));
            if (favoritesCategory != null)
            {
                _allCategories.Remove(favoritesCategory);
            }

            // Populate data of favorite categories with all commands found in the user settings
            // Populate a dictionary of all command picker items by their handler
            var commandHandlerTypeToItem = new Dictionary<Type, CommandPickerItem>();
            foreach (var category in _allCategories)
            {
                foreach (var item in category)
                {
                    // Maps each command handler type to an item. If two items have the same
                    // handler type, the later one replaces the earlier. Saved favorites are
                    // matched by type only.
                    commandHandlerTypeToItem[item.Command.FactoryCommandHandler().GetType()] = item;
                }
            }

            // Restore the favorites category with the saved favorites
            MakeFavoriteCmdPickerCategory(favoriteCommandHandlers, commandHandlerTypeToItem);

            // The favorites category may contain commands that are no longer valid (e.g., page is no longer enabled).
            // So resave the favorites, with the updated favorites being.
            SaveFavoriteCmdPickerItems();
        }

        private void MakeFavoriteCmdPickerCategory(string serializedCmdHandlers, Dictionary<Type, CommandPickerItem> typeToItem)
        {
            List<CommandHandler> commandHandlers = CommandSerializer.DeserializeCommandHandlers(serializedCmdHandlers).ToList();
            // When nothing was saved, no favorites category is created.
            if (commandHandlers.Count == 0)
            {
                return;
            }

            foreach (var cmdHandler in commandHandlers)
            {
                CommandPickerItem cmdPickerItem;
                if (typeToItem.TryGetValue(cmdHandler.GetType(), out cmdPickerItem))
                {
                    // Creates a favorite copy in _allCategories and marks the original as a
                    // favorite. Removing the type from the map means a handler type saved twice is
                    // added only once.
                    _allCategories.Add(cmdPickerItem.DuplicateAsFavorite());
                    typeToItem.Remove(cmdHandler.GetType());
                }
            }
        }

        /// <summary>
        /// Closes out the existing description modal window
        /// </summary>
        /// <param name="result"></param>
        private void OnExistingDescriptionModalEnded(ModalResult result)
        {
            // Clears the highlight on the chosen item before the dialog closes. The item is saved
            // first, because the dialog field is set to null next.
            if (_commandCategoryDialogViewModel.SelectedItem != null)
            {
                _commandCategoryDialogViewModel.SelectedItem.IsSelected = false;
            }

            CommandPickerItem item = _commandCategoryDialogViewModel.SelectedItem;
            _dialogPresenter.CloseDialog(_commandCategoryDialogViewModel);
            _commandCategoryDialogViewModel = null;
            
            if (result == ModalResult.Ok)
            {
                // The selection is applied only when the dialog ends with Ok. Going through the
                // property setter also sends the command to the selection callback.
                SelectedCommandPickerItem = item;
            }
        }

        private void SaveFavoriteCmdPickerItems()
        {
            // When there is no favorites category, an empty list is saved, which clears any
            // favorites stored earlier.
            CommandPickerCategory favoritesCategory = _allCategories.FirstOrDefault(c => c.NameKey.Equals("FavoritesCmdCategoryNameKey"));
            ObservableCollection<CommandHandler> commandHandlers;

            if (favoritesCategory == null)
            {
                commandHandlers = new ObservableCollection<CommandHandler>();
            } else
            {
                // Saves each favorite as a handler from FactoryCommandHandler.
                // LoadFavoritesFromUserSettings later matches these by type.
                commandHandlers = 
                    new ObservableCollection<CommandHandler>(favoritesCategory.Select(item => item.Command.FactoryCommandHandler()));
            }

            string serializedCommandHandlerContent = CommandSerializer.GetSerializedCommands(commandHandlers);
            Editor.PageSet.User.Settings.CommandPickerFavoritesCmdHandlers = serializedCommandHandlerContent;
            Editor.PageSet.User.Settings.Save(true);
        }

        #endregion
    }
}
