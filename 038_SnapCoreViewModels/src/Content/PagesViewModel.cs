/*
 * Tracks which page a page set's navigator is on and supplies the matching page view model. A
 * one-way binding copies the navigator's CurrentPage into CurrentPageEntity. Its setter first asks
 * the optional cache function for an existing view model and otherwise builds one chosen by page
 * type. CurrentPageViewModel is what the UI shows. Premium symbol refreshes reach it only for grid
 * pages, and page UI state changes go to the PageSetViewModel. Dispose releases the binding.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.EventTracking;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Atlas;
using Snap.Core.ViewModels.Common;
using Briteza.SecondaryDisplay;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.Locale;
using SkiaSharp;

namespace Snap.Core.ViewModels.Content;

public class PagesViewModel : SnapViewModelBase, IDisposable
{
    private readonly IDialogPresenter _dialogPresenter;
    private readonly IResourceService _resourceService;
    public static readonly int TemporaryCacheClearThresholdInSeconds = 5;
    private static readonly SimpleOneWayBindingDescription<PagesViewModel, IPageSetNavigator> BindingDescription;
    private SimpleOneWayBindingContext<PagesViewModel, IPageSetNavigator> _bindingContext;

    /// <summary>
    /// Written only through CurrentPageEntity, whose setter drives view model selection.
    /// </summary>
    private Page _currentPageEntity;

    static PagesViewModel()
    {
        BindingDescription = new SimpleOneWayBindingDescription<PagesViewModel, IPageSetNavigator>();
        BindingDescription.Add(vm => vm.CurrentPageEntity, m => m.CurrentPage);
    }

    public PagesViewModel(
        IDialogPresenter dialogPresenter,
        IResourceService resourceService,
        PageSetViewModel pageSetViewModel,
        PageSet pageSet)
    {
        _dialogPresenter = dialogPresenter;
        _resourceService = resourceService;
        PageSet = pageSet;
        PageSetViewModel = pageSetViewModel;
        // Created last because a page pushed by the binding builds view models that need
        // PageSetViewModel. TryGetCachedPageViewModelFunc is still null at this point, so any such
        // page is built fresh.
        _bindingContext = new SimpleOneWayBindingContext<PagesViewModel, IPageSetNavigator>(this, pageSet.Navigator, BindingDescription, true);
    }

    public PageSet PageSet { get; }
    public PageSetViewModel PageSetViewModel { get; }

    private IPageViewModel _currentPage;

    public IPageViewModel CurrentPageViewModel
    {
        [return: MaybeNull]
        get => _currentPage;
        private set
        {
            if (Equals(_currentPage, value))
            {
                return;
            }

            _currentPage = value;
            RaisePropertyChanged(() => CurrentPageViewModel);
        }
    }

    private Func<Page, IPageViewModel> tryGetCachedPageViewModelFunc;

    /// <summary>
    /// Optional lookup; when it is set and returns non-null for a page, that view model is reused
    /// instead of a new one being built.
    /// </summary>
    public Func<Page, IPageViewModel> TryGetCachedPageViewModelFunc
    {
        get => tryGetCachedPageViewModelFunc;
        set
        {
            if (Equals(tryGetCachedPageViewModelFunc, value))
            {
                return;
            }

            tryGetCachedPageViewModelFunc = value;
            RaisePropertyChanged(() => TryGetCachedPageViewModelFunc);
        }
    }

    private Page CurrentPageEntity
    {
        get => _currentPageEntity;
        set
        {
            if (Equals(_currentPageEntity, value))
            {
                return;
            }

            _currentPageEntity = value;
            RaisePropertyChanged(() => CurrentPageEntity);

            // The cache is consulted before the page type, so a cached view model wins for any
            // type, including a null page.
            IPageViewModel cachedPage = TryGetCachedPageViewModelFunc?.Invoke(_currentPageEntity);
            if (cachedPage != null)
            {
                CurrentPageViewModel = cachedPage;
            }
            else if (_currentPageEntity?.PageType == PageType.Grid)
            {
                CurrentPageViewModel = new PageViewModel(PageSetViewModel, _currentPageEntity);
            }
            else if (_currentPageEntity?.PageType == PageType.AtlasFolder)
            {
                CurrentPageViewModel = new AtlasLibraryFolderPageViewModel(PageSetViewModel, _currentPageEntity);
            }
            else if (_currentPageEntity?.PageType == PageType.AtlasActivity)
            {
                // The entity is passed through an as cast, so a page marked AtlasActivity that is
                // not an AtlasLibraryActivityPage arrives as null.
                CurrentPageViewModel = new AtlasLibraryActivityPageViewModel(_dialogPresenter,_resourceService,(_currentPageEntity as AtlasLibraryActivityPage), PageSetViewModel);
            }
            else
            {
                // Reached for unlisted types and also when the navigator's page is null, since
                // every type test above is false then.
                throw new NotSupportedException(
                    $"{nameof(PagesViewModel)} is unable to create page viewmodels of type {_currentPageEntity?.PageType}.");
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void NotifyPageUiStateChanged(PageUiState state)
    {
        // Throws when CurrentPageEntity is null.
        PageSetViewModel.NotifyPageUiStateChanged(state, (CurrentPageEntity as Page).PageType);
    }

    public void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
    {
        // Only grid pages are refreshed. A cached view model that is not a PageViewModel is
        // skipped by the as cast.
        if (CurrentPageEntity?.PageType == PageType.Grid)
        {
            (CurrentPageViewModel as PageViewModel)?.RefreshPremiumSymbolStatus(associatedProduct, enabled);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // Nulling the context makes repeated Dispose calls do nothing.
        if (disposing)
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
        }
    }
}
