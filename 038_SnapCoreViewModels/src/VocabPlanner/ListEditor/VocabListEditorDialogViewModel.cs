namespace Snap.Core.ViewModels.VocabPlanner.ListEditor;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Common;
using Ioc;
using Locale;
using MvvmCross.Commands;
using Services;
using Services.Impl;
using Snap.Core.Common;

/// <summary>
/// Editor for the vocab list of one page set. Values flow through a chain of one-way bindings: page
/// set → VocabPlannerService → CurrentList → ListName, and the search-and-show helper's RawWords →
/// SearchAndShowText. EntryCategories holds either the normal groups (invalid, recent, all, in that
/// order) or, while SearchFilterText has non-whitespace text, only the search results group.
/// </summary>
public class VocabListEditorDialogViewModel : ModalViewModel,
    IVocabPlannerPredictionManager, ILocalizable, IDisposable
{
    /// <summary>
    /// The recent group is never shown while the list has fewer entries than this. For example, 10
    /// entries with 3 recent shows it. 9 entries does not, and 12 entries that are all recent does
    /// not either.
    /// </summary>
    private const int MinEntriesForRecentCategory = 10;

    /// <summary>
    /// Copies the page set's VocabPlannerService into this view model. Each later step of the chain
    /// disposes and rebuilds its own binding when its source changes.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, EntityModel.PageSet>
        PageSetBindingDescription =
            new SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, EntityModel.PageSet>()
                .Add(vm => vm.VocabPlannerService, vps => vps.VocabPlannerService);

    /// <summary>
    /// Copies the service's CurrentVocabList into CurrentList. That rebuilds the groups and moves
    /// the entry subscription to the new list.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, VocabPlannerService>
        VocabPlannerServiceBindingDescription =
            new SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, VocabPlannerService>()
                .Add(vm => vm.CurrentList, vps => vps.CurrentVocabList);

    /// <summary>
    /// Feeds the list name into ListName and, through it, into ActiveListText.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, EntityModel.VocabList>
        VocabListBindingDescription =
            new SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, EntityModel.VocabList>()
                .Add(vm => vm.ListName, vl => vl.Name);

    /// <summary>
    /// SearchAndShowText is set only through this binding, so clearing the helper's RawWords clears
    /// it.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, VocabPlannerSearchAndShowHelper>
        VocabPlannerSearchAndShowHelperBindingDescription =
            new SimpleOneWayBindingDescription<VocabListEditorDialogViewModel, VocabPlannerSearchAndShowHelper>()
                .Add(vm => vm.SearchAndShowText, sash => sash.RawWords);

    /// <summary>
    /// The page set for this vocab list editor.
    /// </summary>
    private readonly EntityModel.PageSet _pageSet;

    /// <summary>
    /// The backing field for <see cref="CurrentList"/>.
    /// </summary>
    private EntityModel.VocabList _currentList;

    private SimpleOneWayBindingContext<VocabListEditorDialogViewModel, EntityModel.PageSet> _pageSetBindingContext;

    private string _searchAndShowText;

    private string _searchFilterText;

    private SimpleOneWayBindingContext<VocabListEditorDialogViewModel, EntityModel.VocabList> _vocabListBindingContext;

    /// <summary>
    /// The view model for handling vocab list management.
    /// </summary>
    private VocabListManagementDialogViewModel _vocabListManagementDialogViewModel;

    private SimpleOneWayBindingContext<VocabListEditorDialogViewModel, VocabPlannerSearchAndShowHelper>
        _vocabPlannerSearchAndShowHelperBindingContext;

    /// <summary>
    /// The backing field for <see cref="VocabPlannerService"/>.
    /// </summary>
    private VocabPlannerService _vocabPlannerService;

    private SimpleOneWayBindingContext<VocabListEditorDialogViewModel, VocabPlannerService>
        _vocabPlannerServiceBindingContext;

    /// <summary>
    /// The backing field for <see cref="ListName"/>.
    /// </summary>
    private string _listName;

    /// <summary>
    /// The backing field for <see cref="VocabPlannerPredictionViewModel"/>.
    /// </summary>
    private VocabPlannerPredictionViewModel _vocabPlannerPredictionViewModel;

    /// <summary>
    /// The backing field for <see cref="ListEditingModeActive"/>.
    /// </summary>
    private bool _listEditingModeActive;

    /// <summary>
    /// The backing field for <see cref="VocabPlannerSearchAndShowHelper"/>.
    /// </summary>
    private VocabPlannerSearchAndShowHelper _vocabPlannerSearchAndShowHelper;

    /// <summary>
    /// The backing field for <see cref="AddText"/>.
    /// </summary>
    private string _addText;

    /// <summary>
    /// The backing field for <see cref="ManageListsText"/>.
    /// </summary>
    private string _manageListsText;

    /// <summary>
    /// The backing field for <see cref="EditString"/>.
    /// </summary>
    private string _editString;

    /// <summary>
    /// The backing field for <see cref="EndEditingString"/>.
    /// </summary>
    private string _endEditingString;

    /// <summary>
    /// The backing field for <see cref="SearchAndShowPlaceholderText"/>.
    /// </summary>
    private string _searchAndShowPlaceholderText;

    /// <summary>
    /// The backing field for <see cref="SearchPlaceholderText"/>.
    /// </summary>
    private string _searchPlaceholderText;

    /// <summary>
    /// The backing field for <see cref="DoneText"/>.
    /// </summary>
    private string _doneText;

    /// <summary>
    /// Initializes a new instance of the <see cref="VocabListEditorDialogViewModel"/> class.
    /// </summary>
    /// <param name="pageSet">The page set whose vocab list will be edited.</param>
    /// <param name="onDone">A delegate to invoke when the editing is done.</param>
    public VocabListEditorDialogViewModel(EntityModel.PageSet pageSet, Action onDone) :
        base(_ => onDone())
    {
        // The base callback discards its argument, so onDone runs the same way whatever result
        // Close is given.
        _pageSet = pageSet;

        IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        DeleteImage = resourceService.GetImage("delete_teal.emf");

        IDialogPresenter dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

        ToggleListEditingModeCommand = new MvxCommand(() => ListEditingModeActive = !ListEditingModeActive);

        // Enabled only while the text has non-whitespace characters. SearchAndShowText raises
        // CanExecuteChanged whenever it changes, so the button state follows the text.
        SearchAndShowCommand = new MvxCommand(
            () => VocabPlannerSearchAndShowHelper.SearchAndShow(SearchAndShowText),
            () => HasSearchAndShowText);

        ManageVocabListsCommand = new MvxCommand(() =>
        {
            // Clearing RawWords clears SearchAndShowText through the binding. Clearing
            // SearchFilterText restores the normal groups. Together with ending edit mode, the
            // editor is back in its plain state when the management dialog closes.
            VocabPlannerSearchAndShowHelper.RawWords = null;
            SearchFilterText = null;
            ListEditingModeActive = false;

            // The close callback reads the field, so it closes the same instance that was shown.
            // The field is then dropped so the next open creates a fresh dialog.
            _vocabListManagementDialogViewModel = new VocabListManagementDialogViewModel(pageSet, () =>
            {
                dialogPresenter.CloseDialog(_vocabListManagementDialogViewModel);
                _vocabListManagementDialogViewModel = null;
            });

            dialogPresenter.ShowDialog(new StandardDialogInfo(_vocabListManagementDialogViewModel));
        });

        DoneCommand = new MvxCommand(() =>
        {
            // Pending search-and-show text is acted on before closing, so words typed but not yet
            // searched are still applied on Done.
            if (SearchAndShowCommand.CanExecute())
            {
                SearchAndShowCommand.Execute();
            }

            Close(ModalResult.Ok);
        });

        RemoveEntryCommand = new MvxCommand<EntityModel.VocabListEntry>(RemoveEntry);

        // Must exist before the page set binding below. If that binding pushes values when
        // created, it reaches CurrentList, whose setter rebuilds these groups.
        EntryCategories = new ObservableCollection<VocabListEntryCategory>();

        // Starts the binding chain; VocabPlannerService, CurrentList and ListName all follow from
        // here.
        _pageSetBindingContext =
            new SimpleOneWayBindingContext<VocabListEditorDialogViewModel, EntityModel.PageSet>(this,
                _pageSet,
                PageSetBindingDescription,
                true);

        VocabPlannerSearchAndShowHelper = new VocabPlannerSearchAndShowHelper(pageSet, this);

        // SearchAndShowText's setter calls SearchAndShowCommand.RaiseCanExecuteChanged, so the
        // command must already exist when this binding sets the text.
        _vocabPlannerSearchAndShowHelperBindingContext =
            new SimpleOneWayBindingContext<VocabListEditorDialogViewModel, VocabPlannerSearchAndShowHelper>(this,
                VocabPlannerSearchAndShowHelper, VocabPlannerSearchAndShowHelperBindingDescription, true);

        // Categories localize themselves when constructed; this call sets the dialog's own
        // strings.
        Localize();
    }

    /// <summary>
    /// Gets or sets the <see cref="Services.Impl.VocabPlannerService"/> from which to get vocab lists.
    /// </summary>
    public VocabPlannerService VocabPlannerService
    {
        get => _vocabPlannerService;
        set
        {
            if (Equals(_vocabPlannerService, value))
            {
                return;
            }

            // The old binding is disposed first so a replaced service can no longer push its
            // CurrentVocabList into CurrentList.
            _vocabPlannerServiceBindingContext?.Dispose();
            _vocabPlannerServiceBindingContext = null;

            _vocabPlannerService = value;
            RaisePropertyChanged(nameof(VocabPlannerService));
            // With no service, CurrentList keeps its last value.
            if (_vocabPlannerService == null)
            {
                return;
            }

            _vocabPlannerServiceBindingContext =
                new SimpleOneWayBindingContext<VocabListEditorDialogViewModel, VocabPlannerService>(this,
                    _vocabPlannerService,
                    VocabPlannerServiceBindingDescription,
                    true);
        }
    }

    /// <summary>
    /// Gets or sets the vocab list being edited.
    /// </summary>
    public EntityModel.VocabList CurrentList
    {
        get => _currentList;
        set
        {
            if (Equals(_currentList, value))
            {
                return;
            }

            // Unhook from the old list before swapping so its later changes cannot reach the new
            // list's groups.
            if (_currentList != null)
            {
                _currentList.Entries.CollectionChanged -= OnVocabListEntriesChanged;
            }

            _vocabListBindingContext?.Dispose();
            _vocabListBindingContext = null;

            _currentList = value;
            RaisePropertyChanged(nameof(CurrentList));
            // On null, the groups are left as they were.
            if (value == null)
            {
                return;
            }

            _vocabListBindingContext =
                new SimpleOneWayBindingContext<VocabListEditorDialogViewModel, EntityModel.VocabList>(this,
                    value,
                    VocabListBindingDescription,
                    true);

            // Groups are rebuilt before subscribing, so the rebuild does not pass through
            // OnVocabListEntriesChanged. The rebuild also drops any search results group.
            InitializeEntryCategories();

            CurrentList.Entries.CollectionChanged += OnVocabListEntriesChanged;
        }
    }

    /// <summary>
    /// Gets the name of the vocab list being edited.
    /// </summary>
    public string ListName
    {
        get => _listName;
        private set
        {
            if (string.Equals(_listName, value, StringComparison.Ordinal))
            {
                return;
            }

            _listName = value;
            // ActiveListText is derived from ListName, so it is announced as well.
            RaisePropertyChanged(nameof(ActiveListText));
            RaisePropertyChanged(nameof(ListName));
        }
    }

    /// <summary>
    /// Gets the active vocab list text.
    /// </summary>
    public string ActiveListText => string.Format(Strings.ActiveVocabListFormat, ListName);

    /// <summary>
    /// Gets the observable collection of <see cref="VocabListEntryCategory"/> instances used to display the vocab list
    /// in categories.
    /// </summary>
    public ObservableCollection<VocabListEntryCategory> EntryCategories { get; }

    /// <summary>
    /// Gets the <see cref="VocabPlannerPredictionViewModel"/> for prediction interaction.
    /// </summary>
    public VocabPlannerPredictionViewModel VocabPlannerPredictionViewModel
    {
        get => _vocabPlannerPredictionViewModel;
        private set
        {
            if (Equals(_vocabPlannerPredictionViewModel, value))
            {
                return;
            }

            _vocabPlannerPredictionViewModel = value;
            RaisePropertyChanged(nameof(VocabPlannerPredictionViewModel));
        }
    }

    /// <summary>
    /// Gets a value indicating whether edit mode is currently active for entries in the vocab list.
    /// </summary>
    public bool ListEditingModeActive
    {
        get => _listEditingModeActive;
        private set
        {
            if (_listEditingModeActive == value)
            {
                return;
            }

            _listEditingModeActive = value;
            // ToggleEditingText is derived from this flag.
            RaisePropertyChanged(nameof(ToggleEditingText));
            RaisePropertyChanged(nameof(ListEditingModeActive));
        }
    }

    /// <summary>
    /// Gets the <see cref="Snap.Core.ViewModels.VocabPlannerSearchAndShowHelper"/> for search and show interaction.
    /// </summary>
    public VocabPlannerSearchAndShowHelper VocabPlannerSearchAndShowHelper
    {
        get => _vocabPlannerSearchAndShowHelper;
        private set
        {
            if (Equals(_vocabPlannerSearchAndShowHelper, value))
            {
                return;
            }

            _vocabPlannerSearchAndShowHelper = value;
            RaisePropertyChanged(nameof(VocabPlannerSearchAndShowHelper));
        }
    }

    /// <summary>
    /// Gets the text used for the search and show input box.
    /// </summary>
    public string SearchAndShowText
    {
        get => _searchAndShowText;
        private set
        {
            if (string.Equals(_searchAndShowText, value, StringComparison.Ordinal))
            {
                return;
            }

            _searchAndShowText = value;
            // HasSearchAndShowText and the command's enabled state both derive from this text.
            RaisePropertyChanged(nameof(HasSearchAndShowText));
            RaisePropertyChanged(nameof(SearchAndShowText));
            SearchAndShowCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Gets a value indicating whether there are non-whitespace characters in <see cref="SearchAndShowText"/> and,
    /// therefore, a search and show should be allowed.
    /// </summary>
    public bool HasSearchAndShowText => !string.IsNullOrWhiteSpace(SearchAndShowText);

    /// <summary>
    /// Gets the command to toggle entry editing mode.
    /// </summary>
    public IMvxCommand ToggleListEditingModeCommand { get; }

    /// <summary>
    /// Gets the command for performing a search and show.
    /// </summary>
    public IMvxCommand SearchAndShowCommand { get; }

    /// <summary>
    /// Gets the command for managing vocab lists.
    /// </summary>
    public IMvxCommand ManageVocabListsCommand { get; }

    /// <summary>
    /// Gets the command to denote that the contents of the editor are done.
    /// </summary>
    public IMvxCommand DoneCommand { get; }

    /// <summary>
    /// Gets or sets the text for filtering list entries.
    /// </summary>
    public string SearchFilterText
    {
        get => _searchFilterText;
        set
        {
            if (string.Equals(_searchFilterText, value, StringComparison.Ordinal))
            {
                return;
            }

            _searchFilterText = value;
            RaisePropertyChanged(nameof(SearchFilterText));

            // Null, empty or whitespace ends the search: the results group is removed and the
            // normal groups are rebuilt from the whole list.
            if (string.IsNullOrWhiteSpace(_searchFilterText))
            {
                RemoveCategory<SearchFilteredVocabListEntryCategory>();
                InitializeEntryCategories();
                return;
            }

            // During a search, only the results group is shown.
            RemoveCategory<AllVocabListEntryCategory>();
            RemoveCategory<RecentVocabListEntryCategory>();
            RemoveCategory<InvalidVocabListEntryCategory>();

            IEnumerable<EntityModel.VocabListEntry> sortedAndFilteredEntries = GetSortedAndFilteredEntries();

            // The first non-blank filter creates the results group at the top. Later filters
            // update the existing group in place.
            if (EntryCategories.FirstOrDefault(c => c is SearchFilteredVocabListEntryCategory) is not
                SearchFilteredVocabListEntryCategory searchFilteredCategory)
            {
                // The predicate reruns the full search on every check, so an entry added during a
                // search is judged against the current filter text.
                EntryCategories.Insert(0,
                    new SearchFilteredVocabListEntryCategory(sortedAndFilteredEntries.ToList(),
                        entry => GetSortedAndFilteredEntries().Contains(entry)));
                return;
            }

            searchFilteredCategory.UpdateEntries(sortedAndFilteredEntries);
        }
    }

    /// <summary>
    /// Gets the text for "Add" when toggle editing is not active.
    /// </summary>
    public string AddText
    {
        get => _addText;
        private set
        {
            if (string.Equals(_addText, value, StringComparison.Ordinal))
            {
                return;
            }

            _addText = value;
            RaisePropertyChanged(nameof(AddText));
        }
    }

    /// <summary>
    /// Gets the text for "Manage Vocab Lists" when toggle editing is not active.
    /// </summary>
    public string ManageListsText
    {
        get => _manageListsText;
        private set
        {
            if (string.Equals(_manageListsText, value, StringComparison.Ordinal))
            {
                return;
            }

            _manageListsText = value;
            RaisePropertyChanged(nameof(ManageListsText));
        }
    }

    /// <summary>
    /// Gets the text for "Edit" if toggle editing is not active.
    /// </summary>
    public string EditString
    {
        get => _editString;
        private set
        {
            if (string.Equals(_editString, value, StringComparison.Ordinal))
            {
                return;
            }

            _editString = value;
            RaisePropertyChanged(nameof(ToggleEditingText));
            RaisePropertyChanged(nameof(EditString));
        }
    }

    /// <summary>
    /// Gets the text for "End Editing" if toggle editing is active.
    /// </summary>
    public string EndEditingString
    {
        get => _endEditingString;
        private set
        {
            if (string.Equals(_endEditingString, value, StringComparison.Ordinal))
            {
                return;
            }

            _endEditingString = value;
            RaisePropertyChanged(nameof(ToggleEditingText));
            RaisePropertyChanged(nameof(EndEditingString));
        }
    }

    /// <summary>
    /// Gets the text based on whether list editing is active.
    /// </summary>
    public string ToggleEditingText => !ListEditingModeActive
        ? EditString
        : EndEditingString;

    /// <summary>
    /// Gets the placeholder text for the "Search and Show" activity entry.
    /// </summary>
    public string SearchAndShowPlaceholderText
    {
        get => _searchAndShowPlaceholderText;
        private set
        {
            if (string.Equals(_searchAndShowPlaceholderText, value, StringComparison.Ordinal))
            {
                return;
            }

            _searchAndShowPlaceholderText = value;
            RaisePropertyChanged(nameof(SearchAndShowPlaceholderText));
        }
    }

    /// <summary>
    /// Gets the placeholder text for search.
    /// </summary>
    public string SearchPlaceholderText
    {
        get => _searchPlaceholderText;
        private set
        {
            if (string.Equals(_searchPlaceholderText, value, StringComparison.Ordinal))
            {
                return;
            }

            _searchPlaceholderText = value;
            RaisePropertyChanged(nameof(SearchPlaceholderText));
        }
    }

    /// <summary>
    /// Gets the text for the "Done" button.
    /// </summary>
    public string DoneText
    {
        get => _doneText;
        private set
        {
            if (string.Equals(_doneText, value, StringComparison.Ordinal))
            {
                return;
            }

            _doneText = value;
            RaisePropertyChanged(nameof(DoneText));
        }
    }

    /// <summary>
    /// Gets the image used for deleting entries.
    /// </summary>
    public IBritezaImage DeleteImage { get; }

    /// <summary>
    /// Gets the command for removing an entry.
    /// </summary>
    public IMvxCommand<EntityModel.VocabListEntry> RemoveEntryCommand { get; }

    /// <summary>
    /// Dispose the view model.
    /// </summary>
    public void Dispose()
    {
        // Unhook from the list first, so entry changes after disposal cannot reach the groups.
        if (CurrentList != null)
        {
            CurrentList.Entries.CollectionChanged -= OnVocabListEntriesChanged;
        }

        _pageSetBindingContext?.Dispose();
        _pageSetBindingContext = null;

        _vocabPlannerServiceBindingContext?.Dispose();
        _vocabPlannerServiceBindingContext = null;

        _vocabListBindingContext?.Dispose();
        _vocabListBindingContext = null;

        // The helper's binding is disposed before the helper it observes.
        _vocabPlannerSearchAndShowHelperBindingContext?.Dispose();
        _vocabPlannerSearchAndShowHelperBindingContext = null;

        // After this, the PredictionSelected accessors throw because they forward to a null
        // helper. Handlers must be removed before Dispose.
        VocabPlannerSearchAndShowHelper?.Dispose();
        VocabPlannerSearchAndShowHelper = null;

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Localize the strings in this view model.
    /// </summary>
    public void Localize()
    {
        AddText = Strings.GenericAdd;
        ManageListsText = Strings.ManageVocabLists;
        SearchAndShowPlaceholderText = Strings.VocabFilterSearchAndShowPlaceholder;
        SearchPlaceholderText = Strings.SearchPlaceholderText;
        EditString = Strings.GenericEdit;
        EndEditingString = Strings.EndEditing;
        DoneText = Strings.GenericDone;

        // Group names follow the culture too.
        foreach (VocabListEntryCategory vocabListEntryCategory in EntryCategories)
        {
            vocabListEntryCategory.Localize();
        }
    }

    /// <summary>
    /// Updates the predictions for the prediction view.
    /// <para>
    /// If <paramref name="predictions"/> is null, it will remove any prediction view from being shown.
    /// </para>
    /// </summary>
    /// <param name="predictions">A collection of predictions to show.</param>
    public void UpdatePredictions(IReadOnlyList<string> predictions)
    {
        // Null, empty or all-blank predictions hide the prediction view by dropping its view
        // model.
        if (predictions == null || predictions.Count() == 0 || predictions.All(p => string.IsNullOrWhiteSpace(p)))
        {
            if (VocabPlannerPredictionViewModel != null)
            {
                VocabPlannerPredictionViewModel = null;
            }

            return;
        }

        // Created once and reused for later updates.
        if (VocabPlannerPredictionViewModel == null)
        {
            VocabPlannerPredictionViewModel = new VocabPlannerPredictionViewModel(this, BritezaColors.Teal);
        }

        VocabPlannerPredictionViewModel.UpdatePredictions(predictions);
    }

    /// <summary>
    /// This method is to be called by this view model when a prediction is selected.
    /// </summary>
    /// <param name="prediction">The selected prediction.</param>
    public void OnPredictionSelected(string prediction)
    {
        VocabPlannerSearchAndShowHelper.OnPredictionSelected(prediction);
    }

    /// <summary>
    /// Attach/Remove a handler that gets called when a prediction is selected.
    /// </summary>
    public event EventHandler PredictionSelected
    {
        // Requires the helper; Dispose sets it to null.
        add => VocabPlannerSearchAndShowHelper.PredictionSelected += value;
        remove => VocabPlannerSearchAndShowHelper.PredictionSelected -= value;
    }

    /// <summary>
    /// Removes the given <paramref name="entryToRemove"/> from the current vocab list.
    /// </summary>
    /// <param name="entryToRemove">The vocab list entry to remove.</param>
    public void RemoveEntry(EntityModel.VocabListEntry entryToRemove)
    {
        // Groups are not touched here. They change only in OnVocabListEntriesChanged. Requires a
        // VocabPlannerService.
        _vocabPlannerService.RemoveEntry(entryToRemove, true, true);
    }

    /// <summary>
    /// Initializes the entry categories based on the current vocab list.
    /// </summary>
    private void InitializeEntryCategories()
    {
        // Each group is inserted at index 0 in turn, so the final order is invalid, recent, all. A
        // group is added only when it would have entries. Requires a non-null CurrentList.
        EntryCategories.Clear();

        if (CurrentList.Entries.Count > 0)
        {
            EntryCategories.Add(new AllVocabListEntryCategory(CurrentList.Entries));
        }

        if (ShouldShowRecentCategory())
        {
            EntryCategories.Insert(0, new RecentVocabListEntryCategory(CurrentList.Entries));
        }

        if (CurrentList.Entries.Any(e => !e.Valid))
        {
            EntryCategories.Insert(0, new InvalidVocabListEntryCategory(CurrentList.Entries));
        }
    }

    /// <summary>
    /// Called when the entries of <see cref="CurrentList"/> changes. This method will update the entry category
    /// collections based on the changes to the entries of the current list.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event args.</param>
    private void OnVocabListEntriesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only Add and Remove update the groups; Replace, Move and Reset leave them unchanged.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (object newItem in e.NewItems)
                {
                    if (newItem is not EntityModel.VocabListEntry entry)
                    {
                        continue;
                    }

                    // Existing groups are told about the entry first. Groups created below are
                    // built from CurrentList.Entries after this loop, so none is told twice.
                    foreach (VocabListEntryCategory vocabListEntryCategory in EntryCategories)
                    {
                        vocabListEntryCategory.OnEntryAdded(entry);
                    }

                    // While searching, only the results group exists, and the normal groups are
                    // rebuilt when the search ends.
                    if (EntryCategories.Any(c => c is SearchFilteredVocabListEntryCategory))
                    {
                        continue;
                    }

                    if (CurrentList.Entries.Count > 0)
                    {
                        if (EntryCategories.All(c => c is not AllVocabListEntryCategory))
                        {
                            EntryCategories.Add(new AllVocabListEntryCategory(CurrentList.Entries));
                        }
                    }

                    if (!entry.Valid)
                    {
                        if (EntryCategories.All(c => c is not InvalidVocabListEntryCategory))
                        {
                            EntryCategories.Insert(0, new InvalidVocabListEntryCategory(CurrentList.Entries));
                            continue;
                        }
                    }

                    if (ShouldShowRecentCategory())
                    {
                        if (EntryCategories.All(c => c is not RecentVocabListEntryCategory))
                        {
                            // Keeps the order invalid, recent, all. For example, [All] has count
                            // 1, so recent goes to index 0, giving [Recent, All]. [Invalid, All]
                            // has count 2, so recent goes to index 1, giving [Invalid, Recent,
                            // All].
                            EntryCategories.Insert(EntryCategories.Count > 1 ? 1 : 0,
                                new RecentVocabListEntryCategory(CurrentList.Entries));
                        }
                    }
                }

                break;

            case NotifyCollectionChangedAction.Remove:
                foreach (object oldItem in e.OldItems)
                {
                    if (oldItem is not EntityModel.VocabListEntry entry)
                    {
                        continue;
                    }

                    foreach (VocabListEntryCategory vocabListEntryCategory in EntryCategories)
                    {
                        vocabListEntryCategory.OnEntryRemoved(entry);
                    }

                    // The all group goes once the list is empty.
                    if (CurrentList.Entries.Count == 0)
                    {
                        RemoveCategory<AllVocabListEntryCategory>();
                    }

                    if (!entry.Valid)
                    {
                        // The invalid group is kept until its last entry is gone.
                        RemoveCategory<InvalidVocabListEntryCategory>(true);
                    }

                    // The recent group goes as soon as its criteria fail, for example when the
                    // count drops from 10 to 9.
                    if (!ShouldShowRecentCategory())
                    {
                        RemoveCategory<RecentVocabListEntryCategory>();
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Removes the entry category of the given type that is currently in the <see cref="EntryCategories"/>.
    /// </summary>
    /// <typeparam name="T">The entry category type to remove.</typeparam>
    /// <param name="onlyIfEmpty">Optional boolean denoting whether the category should be removed only if empty.</param>
    private void RemoveCategory<T>(bool onlyIfEmpty = false)
    {
        // Only the first group of type T is removed; the callers keep at most one of each type.
        VocabListEntryCategory category = EntryCategories.FirstOrDefault(c => c is T);
        if (category == null)
        {
            return;
        }

        if (onlyIfEmpty && category.Count > 0)
        {
            return;
        }

        EntryCategories.Remove(category);
    }

    /// <summary>
    /// Determines whether a recent category should be shown based on whether the <see cref="CurrentList"/> meets the
    /// criteria to display it.
    /// </summary>
    /// <returns><see langword="true"/> if the recent category should be shown; <see langword="false" /> if it shouldn't.</returns>
    private bool ShouldShowRecentCategory()
    {
        // There must be at least 10 elements
        // There must be at least 1 non-recent item
        // There must be at least 1 recent item
        return CurrentList.Entries.Count >= MinEntriesForRecentCategory &&
               CurrentList.Entries.Any(e => !e.Recent) &&
               CurrentList.Entries.Any(e => e.Recent);
    }

    /// <summary>
    /// Gets a sequence of <see cref="EntityModel.VocabListEntry"/> that are both sorted and filtered.
    /// </summary>
    /// <returns>A sequence of <see cref="EntityModel.VocabListEntry"/> that are both sorted and filtered.</returns>
    private IEnumerable<EntityModel.VocabListEntry> GetSortedAndFilteredEntries()
    {
        // Matching and ordering are decided by the service. The results group predicate calls this
        // again on every check.
        return _vocabPlannerService.SearchVocabList(CurrentList, SearchFilterText);
    }
}
