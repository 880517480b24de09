/*
 * Presents one page of a page set to the UI, keeping its current layout in step with the model and
 * deciding whether a grid view model should exist for it. A one-way binding copies the page's
 * CurrentLayout into PageLayout. Each new layout runs UpdateGridViewModel, which builds, keeps or
 * drops the GridViewModel using the page's own grid visibility or, when that is unset, the page
 * set's. Premium symbol refreshes and accessibility model building are passed on to the grid when
 * there is one, and page UI state changes go up to the owning PageSetViewModel. Dispose releases
 * the binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.EventTracking;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.ViewModels.Common;
using Briteza.Access;

namespace Snap.Core.ViewModels.Content;

public class PageViewModel : SnapViewModelBase, IPageViewModel, IAccessibilityGroup, IDisposable
{
    /// <summary>
    /// Shared by every instance and built once in the static constructor; it holds a single mapping
    /// from the model's CurrentLayout to PageLayout.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageViewModel, Page> PageBindingDescription;
    private SimpleOneWayBindingContext<PageViewModel, Page> _pageBindingContext;

    static PageViewModel()
    {
        PageBindingDescription = new SimpleOneWayBindingDescription<PageViewModel, Page>();
        PageBindingDescription.Add(vm => vm.PageLayout, m => m.CurrentLayout);
    }

    public PageViewModel(PageSetViewModel pageSetViewModel, Page page)
    {
        PageSetViewModel = pageSetViewModel;
        Page = page;
        // The page-level setting is nullable; null means the page defers to the page set's value
        // read two lines below.
        PageGridVisible = Page.GridVisible;
        PageSet = Page.PageSet;
        PageSetGridVisible = PageSet.GridVisible;
        // Created last, after Page, PageSet and both visibility values are set, because it may
        // write PageLayout, whose setter reads those values to decide on the grid.
        _pageBindingContext = new SimpleOneWayBindingContext<PageViewModel, Page>(this, page, PageBindingDescription, true);
    }

    private GridViewModel gridViewModel;

    public GridViewModel GridViewModel
    {
        get => gridViewModel;
        private set
        {
            if (Equals(gridViewModel, value))
            {
                return;
            }

            gridViewModel = value;
            RaisePropertyChanged(() => GridViewModel);
        }
    }

    private PageLayout _pageLayout;

    public PageLayout PageLayout
    {
        get => _pageLayout;
        // Private, so only the binding writes it. A layout equal to the current one is ignored, so
        // the grid is reconsidered only when the layout actually changes.
        private set
        {
            if (Equals(_pageLayout, value))
            {
                return;
            }

            _pageLayout = value;
            RaisePropertyChanged(() => PageLayout);
            UpdateGridViewModel(_pageLayout);
        }
    }

    /// <summary>
    /// Virtual so a subclass can supply its own grid view model for a layout.
    /// </summary>
    protected virtual GridViewModel FactoryGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
    {
        return new GridViewModel(PageSetViewModel, pageLayout);
    }

    private void UpdateGridViewModel(PageLayout pageLayout)
    {
        // The page setting overrides the page set's. For example, PageGridVisible null with
        // PageSetGridVisible true gives true, while PageGridVisible false gives false whatever the
        // page set says.
        var gridValueVisibility = PageGridVisible.HasValue ? PageGridVisible.GetValueOrDefault() : PageSetGridVisible;
        if (pageLayout != null && gridValueVisibility)
        {
            // The same layout object as the current grid's means the existing grid is kept rather
            // than rebuilt.
            if (ReferenceEquals(pageLayout, GridViewModel?.PageLayout))
            {
                return;
            }

            GridViewModel = FactoryGridViewModel(PageSetViewModel, pageLayout);
        }
        else
        {
            // With no layout or a hidden grid, the grid is dropped, and premium refresh and
            // accessibility calls then do nothing.
            GridViewModel = null;
        }
    }

    private IPageSet pageSet;

    private IPageSet PageSet
    {
        [return: MaybeNull]
        get => pageSet;
        set
        {
            if (Equals(pageSet, value))
            {
                return;
            }

            pageSet = value;
            RaisePropertyChanged(() => PageSet);
        }
    }

    private bool pageSetGridVisible;

    public bool PageSetGridVisible
    {
        get => pageSetGridVisible;
        private set
        {
            if (pageSetGridVisible == value)
            {
                return;
            }

            pageSetGridVisible = value;
            RaisePropertyChanged(() => PageSetGridVisible);
        }
    }

    private bool? pageGridVisible;

    public bool? PageGridVisible
    {
        get => pageGridVisible;
        private set
        {
            if (Equals(pageGridVisible, value))
            {
                return;
            }

            pageGridVisible = value;
            RaisePropertyChanged(() => PageGridVisible);
        }
    }

    /// <summary>
    /// Needs a current layout because the page type is taken from it; while PageLayout is null this
    /// throws.
    /// </summary>
    public void NotifyPageUiStateChanged(PageUiState state)
    {
        PageSetViewModel.NotifyPageUiStateChanged(state, _pageLayout.Page.PageType);
    }

    public void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
    {
        GridViewModel?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the binding only when called from Dispose. Nulling it makes a second call do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _pageBindingContext?.Dispose();
            _pageBindingContext = null;
        }
    }

    protected PageSetViewModel PageSetViewModel { get; }
    public Page Page { get; }

    private BritezaAccessRect _accessibilityBounds;

    public BritezaAccessRect AccessibilityBounds
    {
        get => _accessibilityBounds;
        set
        {
            if (EqualityComparer<BritezaAccessRect>.Default.Equals(_accessibilityBounds, value))
            {
                return;
            }

            _accessibilityBounds = value;
            RaisePropertyChanged(() => AccessibilityBounds);
        }
    }

    public AccessibilityState AccessibilityState => AccessibilityState.Active;

    /// <summary>
    /// Does nothing for the page itself.
    /// </summary>
    void IAccessibilityItem.AccessibilityHighlight(HighlightInfo highlightInfo)
    {
        
    }

    /// <summary>
    /// Completes at once so a caller waiting on the cue carries on.
    /// </summary>
    void IAccessibilityItem.PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
    {
        finished?.Invoke();
    }

    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        // Adds nothing unless a grid exists and reports itself active.
        if (GridViewModel?.AccessibilityState == AccessibilityState.Active)
        {
            GridViewModel.BuildAccessibilityModel(model, grouped);
        }
    }
}
