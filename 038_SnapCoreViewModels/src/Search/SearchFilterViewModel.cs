/*
 * Modal view model for the button search settings. It builds three toggle items whose getters
 * read, and whose updaters write, the page set's search flags, and it calls the supplied onUpdate
 * after each stored change so the caller can re-run its search. Showing hidden paths and using an
 * accessible search path exclude each other: enabling one while the other is checked unchecks the
 * other and makes the warning visible. Title and warning text come from Localize.
 */
using System;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Search;

public class SearchFilterViewModel : ModalViewModel, ILocalizable
{
    private readonly IPageSet _pageSet;

    private string? _buttonSearchTitle;
    private string? _buttonSearchWarning;
    private bool _buttonSearchWarningVisible;
    private SearchFilterItem? _allowDuplicateMatchesItem;
    private SearchFilterItem? _showHiddenPathsItem;
    private SearchFilterItem? _searchPathIsAccessibleItem;

    public SearchFilterViewModel(IPageSet pageSet, Action onUpdate, Action<ModalResult> resultAction)
        : base(resultAction)
    {
        _pageSet = pageSet;

        PopulateOptionFilters(onUpdate);
        Localize();
    }

    /// <summary>
    /// The setters here raise PropertyChanged only when the value actually changes, with strings
    /// compared ordinally.
    /// </summary>
    public string? ButtonSearchTitle
    {
        get => _buttonSearchTitle;
        private set
        {
            if (string.Equals(_buttonSearchTitle, value, StringComparison.Ordinal)) return;
            _buttonSearchTitle = value;
            RaisePropertyChanged(() => ButtonSearchTitle);
        }
    }

    public string? ButtonSearchWarning
    {
        get => _buttonSearchWarning;
        private set
        {
            if (string.Equals(_buttonSearchWarning, value, StringComparison.Ordinal)) return;
            _buttonSearchWarning = value;
            RaisePropertyChanged(() => ButtonSearchWarning);
        }
    }

    /// <summary>
    /// Becomes true when one of the two exclusive options was unchecked in favour of the other;
    /// nothing in this class sets it back to false.
    /// </summary>
    public bool ButtonSearchWarningVisible
    {
        get => _buttonSearchWarningVisible;
        private set
        {
            if (_buttonSearchWarningVisible == value) return;
            _buttonSearchWarningVisible = value;
            RaisePropertyChanged(() => ButtonSearchWarningVisible);
        }
    }

    public SearchFilterItem? AllowDuplicateMatchesItem
    {
        get => _allowDuplicateMatchesItem;
        private set
        {
            if (Equals(_allowDuplicateMatchesItem, value)) return;
            _allowDuplicateMatchesItem = value;
            RaisePropertyChanged(() => AllowDuplicateMatchesItem);
        }
    }

    public SearchFilterItem? ShowHiddenPathsItem
    {
        get => _showHiddenPathsItem;
        private set
        {
            if (Equals(_showHiddenPathsItem, value)) return;
            _showHiddenPathsItem = value;
            RaisePropertyChanged(() => ShowHiddenPathsItem);
        }
    }

    public SearchFilterItem? SearchPathIsAccessibleItem
    {
        get => _searchPathIsAccessibleItem;
        private set
        {
            if (Equals(_searchPathIsAccessibleItem, value)) return;
            _searchPathIsAccessibleItem = value;
            RaisePropertyChanged(() => SearchPathIsAccessibleItem);
        }
    }

    public void Localize()
    {
        ButtonSearchTitle = Strings.ButtonSearchSettingsTitle;
        ButtonSearchWarning = Strings.ButtonSearchSettingsWarning;
    }

    private void PopulateOptionFilters(Action onUpdate)
    {
        // Each updater ignores the change when there is no page set, so in that case it neither
        // stores the value nor calls onUpdate.
        AllowDuplicateMatchesItem = new SearchFilterItem(Strings.SearchFilterAllowDuplicateMatches, new SearchFilterSettingsUpdater
        {
            GetValue = () => _pageSet?.ButtonSearchAllowDuplicateMatches == true,
            Update = value =>
            {
                if (_pageSet == null)
                    return;

                _pageSet.ButtonSearchAllowDuplicateMatches = value;
                onUpdate();
            }
        });

        ShowHiddenPathsItem = new SearchFilterItem(Strings.SearchFilterShowHiddenPaths, new SearchFilterSettingsUpdater
        {
            GetValue = () => _pageSet?.ButtonSearchShowHiddenPaths == true,
            Update = value =>
            {
                if (_pageSet == null)
                    return;

                _pageSet.ButtonSearchShowHiddenPaths = value;
                // SearchPathIsAccessibleItem is read when this runs, not when the lambda is built,
                // so it is already assigned even though it is created below.
                if (value && SearchPathIsAccessibleItem.IsChecked)
                {
                    SearchPathIsAccessibleItem.IsChecked = false;
                    ButtonSearchWarningVisible = true;
                }
                // onUpdate runs after the flag is stored and after any conflicting item has been
                // unchecked.
                onUpdate();
            }
        });

        SearchPathIsAccessibleItem = new SearchFilterItem(Strings.AccessibleSearchPath, new SearchFilterSettingsUpdater
        {
            GetValue = () => _pageSet?.ButtonSearchPathIsAccessible == true,
            Update = value =>
            {
                if (_pageSet == null)
                    return;

                _pageSet.ButtonSearchPathIsAccessible = value;
                // Mirrors the rule above. For example, turning this on while hidden paths is
                // checked unchecks hidden paths and shows the warning.
                if (value && ShowHiddenPathsItem.IsChecked)
                {
                    ShowHiddenPathsItem.IsChecked = false;
                    ButtonSearchWarningVisible = true;
                }
                onUpdate();
            }
        });
    }
}
