/*
 * Marks a view model as highlighted for search when a search-engine button id matches its own
 * nonzero Id. A static binding description pairs the private SearchHighlightButtonId with the
 * engine's CurrentButtonHighlightId. Changes to either Id or SearchHighlightButtonId recompute
 * HighlightedForSearch, so the flag follows whichever side changes last. Dispose releases the
 * binding context if one is held.
 */
using System;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.Common;

public class SearchableViewModel : AccessibilitySelectableViewModel, IDisposable
{
    #region Member vars

    private int _id;
    private SimpleOneWayBindingContext<SearchableViewModel, IPageSetSearchEngine> _pageSetSearchEngineBinding;

    /// <summary>
    /// This description is static and shared by every instance. It pairs this class's
    /// SearchHighlightButtonId with the engine's CurrentButtonHighlightId.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<SearchableViewModel, IPageSetSearchEngine> PageSetSearchEngineBindingDescription = new ()
                                                                                                                                              {
                                                                                                                                                  {
                                                                                                                                                      vm => vm.SearchHighlightButtonId,
                                                                                                                                                      m => m.CurrentButtonHighlightId
                                                                                                                                                  }
                                                                                                                                              };

    private int  _searchHighlightButtonId;
    private bool _highlightedForSearch;

    #endregion // Member vars

    #region Properties

    /// <summary>
    /// Always returns true, whatever the base class would report.
    /// </summary>
    public override bool WillChangeScreen => true;

    public virtual int Id
    {
        get => _id;
        set
        {
            if (_id == value)
            {
                return;
            }

            _id = value;
            RaisePropertyChanged(nameof(Id));
            // The highlight depends on both Id and the search id, so a change to either one
            // recomputes it.
            UpdateHighlightedForSearch();
        }
    }

    public bool HighlightedForSearch
    {
        get => _highlightedForSearch;
        set
        {
            if (_highlightedForSearch == value)
            {
                return;
            }

            _highlightedForSearch = value;
            RaisePropertyChanged(nameof(HighlightedForSearch));
        }
    }

    public override IPageSet PageSet => base.PageSet;

    private int SearchHighlightButtonId
    {
        get => _searchHighlightButtonId;
        set
        {
            if (_searchHighlightButtonId == value)
            {
                return;
            }

            _searchHighlightButtonId = value;
            // The name is raised for a private property; the highlight recalculation that follows
            // is what observers of HighlightedForSearch see.
            RaisePropertyChanged(nameof(SearchHighlightButtonId));
            UpdateHighlightedForSearch();
        }
    }

    #endregion // Properties

    #region Methods

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The null check lets Dispose run when no binding exists, and clearing the field makes
            // a second Dispose a no-op.
            _pageSetSearchEngineBinding?.Dispose();
            _pageSetSearchEngineBinding = null;
        }
    }

    private void UpdateHighlightedForSearch()
    {
        // An Id of 0 is never highlighted. For example, Id 7 with search id 7 gives true, but Id 0
        // with search id 0 gives false.
        HighlightedForSearch = (_searchHighlightButtonId == Id) && Id != 0;
    }

    #endregion // Methods

    #region Constructors

    /// <summary>
    /// The binding context stays null here, so Dispose has nothing to release unless it is assigned
    /// later.
    /// </summary>
    public SearchableViewModel()
    {
    }

    #endregion
}
