using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Common;

/// <summary>
/// This class should have all the Licensing related logic related to PageInfos that have been added to a PageSet, since the PageSet
/// itself can't do any application layer DRM checks due to circular references with the PageSet -> Page -> PageElement.
/// </summary>
public class PageSetLicensingHelper : MvxNotifyPropertyChanged, ILockablePageInfoCallback, IDisposable
{
    /// <summary>
    /// These are resolved when the object is created, before any constructor body runs, so
    /// CoreIoc.Provider must already be set up.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PageSetLicensingHelper>>();
    private readonly ISnapProductManager _productManager = CoreIoc.Provider.Resolve<ISnapProductManager>();
    private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
    private readonly Stack<MvxViewModel> _dialogsToClose = new Stack<MvxViewModel>();
    private readonly HashSet<LockablePageInfo> _drmNotLicensedPageInfos = new HashSet<LockablePageInfo>();
    private readonly HashSet<SnapProduct> _drmNotLicensedProducts = new HashSet<SnapProduct>();
    private readonly Dictionary<LockablePageInfo, SnapProduct> _pageInfoToProduct = new Dictionary<LockablePageInfo, SnapProduct>();
    private readonly Dictionary<Guid, LockablePageInfo> _pageUniqueIdToPageInfo = new Dictionary<Guid, LockablePageInfo>();
    private readonly HashSet<LockablePageInfo> _tamperedPageInfos = new HashSet<LockablePageInfo>();
    private readonly Func<PageInfo, ILockablePageInfoCallback, LockablePageInfo> _convertToLockablePageInfo;
    private readonly IBritezaImage _lockImage;
    private readonly IPageSet _pageSet;
    private readonly Action<IReadOnlyList<LockablePageInfo>, bool> _updatePageInfos;
    private PageSetProductDialogViewModel _pageSetProductViewModel;
    private InvalidPageDialogViewModel _pageTamperedViewModel;

    /// <summary>
    /// Constructor for the XmlDataProvider that uses PageInfos to run DRM checks.
    /// </summary>
    /// <param name="pageSet">PageSet that contains all the PageInfo's that need DRM checks.</param>
    /// <param name="convertToLockablePageInfo">Converts a PageInfo into a LockablePageInfo that can be share in both layers.</param>
    /// <param name="updatePageInfos">Callback to update all the CategoryPageButtonViewModels.</param>
    /// <param name="includeToolBar">Used to tell caller to remove the Toolbar page for DRM checks.</param>
    public PageSetLicensingHelper(IPageSet pageSet, Func<PageInfo, ILockablePageInfoCallback, LockablePageInfo> convertToLockablePageInfo,
        Action<IReadOnlyList<LockablePageInfo>, bool> updatePageInfos = null, bool includeToolBar = false) : this(convertToLockablePageInfo, updatePageInfos)
    {
        _pageSet = pageSet;
        // PageAdded is subscribed before the initial check, so pages added while it runs are
        // checked as well.
        _pageSet.PageAdded += OnPageAdded;
        _pageSet.PageRemoved += OnPageRemoved;
        CheckLicenseInit(PageSetQueries.GetPageInfo(_pageSet, includeToolBar: includeToolBar));
    }

    /// <summary>
    /// Constructor for the UserInterfaceDataProvider that directly passes a list of PageInfos that need DRM checks.
    /// </summary>
    /// <param name="pageInfos">A list of pages to check required licenses for.</param>
    /// <param name="convertToLockablePageInfo">Converts a PageInfo into a LockablePageInfo that can be share in both layers.</param>
    /// <param name="updatePageInfos">Callback to update all the CategoryPageButtonViewModels.</param>
    /// Used to make DRM checks when we don't need updates or don't have an IPageSet to work with.
    public PageSetLicensingHelper(IEnumerable<PageInfo> pageInfos, 
        Func<PageInfo, ILockablePageInfoCallback, LockablePageInfo> convertToLockablePageInfo, 
        Action<IReadOnlyList<LockablePageInfo>, bool> updatePageInfos = null) : this(convertToLockablePageInfo, updatePageInfos)
    {
        CheckLicenseInit(pageInfos);
    }

    /// <summary>
    /// This runs before either public constructor body. Product events are therefore subscribed
    /// before the first license check starts, and a change during that check still reaches the
    /// handlers.
    /// </summary>
    private PageSetLicensingHelper(Func<PageInfo, ILockablePageInfoCallback, LockablePageInfo> convertToLockablePageInfo,
        Action<IReadOnlyList<LockablePageInfo>, bool> updatePageInfos)
    {
        // Both public constructors use this private constructor to init the common members.
        _convertToLockablePageInfo = convertToLockablePageInfo;
        _updatePageInfos = updatePageInfos;
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        _lockImage = resourceService.GetImage("shopping_cart_dark.emf");
        _productManager.SnapProductEnabled += OnSnapProductEnabled;
        _productManager.SnapProductDisabled += OnSnapProductDisabled;
    }

    /// <summary>
    /// Indicates if there are any products with an active license.
    /// </summary>
    public bool HasLicensedPages => _pageInfoToProduct.Count != _drmNotLicensedPageInfos.Count;

    /// <summary>
    /// Tells a lockable Button whether to display the lock icon.  This should be true if there are any license-protected viewmodels.
    /// </summary>
    public bool HasLocks => _drmNotLicensedPageInfos.Count > 0;

    /// <summary>
    /// Gets a list of the <see cref="PageInfoViewModel"/>.
    /// </summary>
    public IReadOnlyList<LockablePageInfo> PageInfos => _pageInfoToProduct.Keys.ToList();

    /// <summary>
    /// Dispose of all receivers and closes the page viewer if it is open.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// User clicked on a license protected page.  Prompt the user with the PageSetProductDialogViewModel that they can purchase.
    /// </summary>
    /// <param name="pageInfo">PageInfoViewModel that was clicked on.</param>
    public void OnLockButtonCommand(LockablePageInfo pageInfo)
    {
        // The dialog is not awaited. The command returns as soon as the dialog is requested.
        ShowPageSetProductDialogAsync(pageInfo);
    }

    /// <summary>
    /// Gets the lock icon shared by all license-protected PageInfoViewModels that are added to this PageSet.
    /// </summary>
    /// <returns>The lock icon.</returns>
    public IBritezaImage GetLockImage()
    {
        return _lockImage;
    }

    /// <summary>
    /// Command that opens the <see cref="PageSetProductDialogViewModel"/> to navigate to the store page for all the product licenses
    /// there were missing when last checked.  This fires and forgets the task because the command will never timeout if the user
    /// hangs on the dialog.  Only changes the UI thread if you are on a dialog.
    /// </summary>
    public async Task OnPurchaseCommandAsync()
    {
        // The copy matters because ShowPageSetProductDialogAsync removes each product from the set
        // it is given. If the field were passed directly, those removals would unlock products,
        // and the check at 446 would then treat them as already licensed.
        var productsSnapshot = new HashSet<SnapProduct>(_drmNotLicensedProducts);
        await ShowOrCloseDialogsIfNecessaryAsync(null, productsSnapshot, null, null);
    }

    /// <summary>
    /// Try to select multiple pages at the same time.
    /// </summary>
    /// <param name="pageInfosToSelect">A list of PageInfoViewModels to check licensing with.</param>
    /// <param name="selectedAction">Callback to invoke if the license is valid or the user purchases the license.</param>
    /// <param name="showTamperedDialog">Used to determine if PageSetLicensingHelper should show a page tampered dialog.</param>
    public async Task TrySelectMultiplePagesAsync(IEnumerable<LockablePageInfo> pageInfosToSelect, Action<LockablePageInfo> selectedAction, 
        bool showTamperedDialog)
    {
        var tamperedPageInfos = new List<LockablePageInfo>();
        var licenseProtectedProducts = new HashSet<SnapProduct>();
        foreach (var pageInfoViewModel in pageInfosToSelect)
        {
            // With showTamperedDialog false, a tampered page falls through to the license check
            // like any other page.
            if (showTamperedDialog && _tamperedPageInfos.Contains(pageInfoViewModel))
            {
                tamperedPageInfos.Add(pageInfoViewModel);
            }
            else if (_drmNotLicensedProducts.Contains(_pageInfoToProduct[pageInfoViewModel]))
            {
                licenseProtectedProducts.Add(_pageInfoToProduct[pageInfoViewModel]);
            }
            else
            {
                // Pages that need no dialog are selected right away, before any dialog for the
                // others opens.
                selectedAction?.Invoke(pageInfoViewModel);
            }
        }
        await ShowOrCloseDialogsIfNecessaryAsync(tamperedPageInfos, licenseProtectedProducts, pageInfosToSelect, selectedAction);
    }

    /// <summary>
    /// Returns whether on not this PageInfoViewModel requires a license to view it.
    /// </summary>
    /// <param name="pageInfo">The page info to check.</param>
    public bool IsLicenseProtected(LockablePageInfo pageInfo)
    {
        return _drmNotLicensedPageInfos.Contains(pageInfo);
    }

    /// <summary>
    /// Returns the LockablePageInfo and does the DRM check at the same time if we have not made that check before.
    /// </summary>
    /// <param name="pageInfo">The PageInfoViewModel to look up or create and check DRM for.</param>
    public LockablePageInfo GetLockablePageInfoAsync(PageInfo pageInfo)
    {
        // See if we have already made this DRM check.
        if (_pageUniqueIdToPageInfo.TryGetValue(pageInfo.PageUniqueId, out LockablePageInfo lockablePageInfo))
        {
            return lockablePageInfo;
        }
        lockablePageInfo = _convertToLockablePageInfo.Invoke(pageInfo, this);
        // The maps are filled only after GetProductInfo completes, so until then the lookup above
        // still misses this page.
        CheckLicenseAsync(lockablePageInfo, true).FireAndForget(_logger);
        return lockablePageInfo;
    }

    /// <summary>
    /// Dispose of all receivers and closes the page viewer if it is open.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribing stops the product manager from calling into a disposed helper and from
            // keeping it reachable.
            _productManager.SnapProductEnabled -= OnSnapProductEnabled;
            _productManager.SnapProductDisabled -= OnSnapProductDisabled;
            // _pageSet is null when the helper was built from a plain page list, since nothing was
            // subscribed then.
            if (_pageSet is not null)
            {
                _pageSet.PageAdded -= OnPageAdded;
                _pageSet.PageRemoved -= OnPageRemoved;
            }
            _pageSetProductViewModel?.Dispose();
            _pageSetProductViewModel = null;
            _pageTamperedViewModel?.Dispose();
            _pageTamperedViewModel = null;
        }
    }

    private void CheckLicenseInit(IEnumerable<PageInfo> pageInfos)
    {
        if (pageInfos is null)
        {
            return;
        }
        var pageInfoViewModels = new List<LockablePageInfo>();
        foreach (PageInfo pageInfo in pageInfos)
        {
            LockablePageInfo pageInfoViewModel = _convertToLockablePageInfo.Invoke(pageInfo, this);
            pageInfoViewModels.Add(pageInfoViewModel);
        }
        // The caller receives every page at once, marked true, before any license result exists.
        // Later updates from page add and remove pass false.
        _updatePageInfos?.Invoke(pageInfoViewModels, true);
        CheckLicenseInitAsync(pageInfoViewModels).FireAndForget(_logger);
    }

    /// <summary>
    /// Pages are checked one after another, with per-page property events turned off, and
    /// HasLicensedPages and HasLocks are raised once at the end.
    /// </summary>
    private async Task CheckLicenseInitAsync(IEnumerable<LockablePageInfo> pageInfos)
    {
        foreach (LockablePageInfo lockablePageInfo in pageInfos)
        {
            await CheckLicenseAsync(lockablePageInfo, false);
        }
        RaiseProperties();
    }

    /// <summary>
    /// Check the SnapDrm license for each page.
    /// </summary>
    /// <param name="pageInfo">The PageInfo to run the license check against.</param>
    /// <param name="raiseProperties">Tells this method to invoke the OnLocksChanged event.</param>
    private async Task CheckLicenseAsync(LockablePageInfo pageInfo, bool raiseProperties)
    {
        PageProductInfo productInfo = await pageInfo.Metadata.GetProductInfo(pageInfo.PageUniqueId);
        if (productInfo.Product is null or SnapProduct.None)
        {
            // This pageInfo has no product info and should not be license protected.
            _drmNotLicensedPageInfos.Remove(pageInfo);
            // Pages without a product are still recorded, so they appear in PageInfos and count
            // toward HasLicensedPages.
            _pageInfoToProduct[pageInfo] = SnapProduct.None;
            _pageUniqueIdToPageInfo[pageInfo.PageUniqueId] = pageInfo;
            pageInfo.IsLicenseProtected = false;
        }
        else
        {
            SnapProduct currentProduct = productInfo.Product.Value;
            // The map entry must be written before the loop at 277, so that the loop also locks
            // the page now being checked.
            _pageInfoToProduct[pageInfo] = currentProduct;
            _pageUniqueIdToPageInfo[pageInfo.PageUniqueId] = pageInfo;
            if (productInfo.DrmStatus == PageDrmStatus.Tampered)
            {
                // If the PageInfo has been tampered with, alert the user.
                _tamperedPageInfos.Add(pageInfo);
            }
            // Any status other than NotLicensed, Tampered included, goes to the else branch. That
            // branch unlocks every page of this product.
            if (productInfo.DrmStatus == PageDrmStatus.NotLicensed)
            {
                // If there is no valid license for this product, lock all pages requiring that product.
                if (_drmNotLicensedProducts.Contains(currentProduct))
                {
                    // We already know this product is not licensed, so just check this pageInfo.
                    _drmNotLicensedPageInfos.Add(pageInfo);
                    pageInfo.IsLicenseProtected = true;
                }
                else
                {
                    // Lock all pages with this product and tells viewmodels to start checking their license.
                    _drmNotLicensedProducts.Add(currentProduct);
                    foreach (KeyValuePair<LockablePageInfo, SnapProduct> kvp in _pageInfoToProduct)
                    {
                        if (kvp.Value == currentProduct)
                        {
                            _drmNotLicensedPageInfos.Add(kvp.Key);
                            kvp.Key.IsLicenseProtected = true;
                        }
                    }
                }
            }
            else
            {
                // License is valid, so make sure the product is not locked and pageInfos don't need DRM checks.
                if (_drmNotLicensedProducts.Remove(currentProduct))
                {
                    foreach (KeyValuePair<LockablePageInfo, SnapProduct> kvp in _pageInfoToProduct)
                    {
                        if (kvp.Value == currentProduct)
                        {
                            _drmNotLicensedPageInfos.Remove(kvp.Key);
                            kvp.Key.IsLicenseProtected = false;
                        }
                    }
                }
            }
        }
        if (raiseProperties)
        {
            RaiseProperties();
        }
    }

    /// <summary>
    /// Raises the property changed events.
    /// </summary>
    private void RaiseProperties()
    {
        RaisePropertyChanged(nameof(HasLicensedPages));
        RaisePropertyChanged(nameof(HasLocks));
    }

    private void OnPageAdded(PageInfo pageInfo)
    {
        var pageInfoViewModel = new LockablePageInfo(pageInfo, this, true);
        OnPageAddedAsync(pageInfoViewModel).FireAndForget(_logger);
    }

    private async Task OnPageAddedAsync(LockablePageInfo pageInfo)
    {
        await CheckLicenseAsync(pageInfo, true);
        // The whole list is sent after the check, so the new page arrives with its lock state set.
        _updatePageInfos?.Invoke(PageInfos, false);
    }

    private void OnPageRemoved(PageInfo pageInfo)
    {
        var pageInfoViewModel = new LockablePageInfo(pageInfo, this, true);
        // A fresh instance is built here, so entries are found only if LockablePageInfo equality
        // matches the instance stored when the page was checked.
        _pageInfoToProduct.Remove(pageInfoViewModel);
        _pageUniqueIdToPageInfo.Remove(pageInfoViewModel.PageUniqueId);
        _drmNotLicensedPageInfos.Remove(pageInfoViewModel);
        _tamperedPageInfos.Remove(pageInfoViewModel);
        RaiseProperties();
        _updatePageInfos?.Invoke(PageInfos, false);
    }

    private void OnSnapProductDisabled(SnapProductInfo snapProductInfo)
    {
        SnapProduct snapProduct = snapProductInfo.SnapProduct;
        // Repeated disable events for a product that is already locked do nothing and raise no
        // property events.
        if (!_drmNotLicensedProducts.Contains(snapProduct))
        {
            // Lock all pages with this product and tells viewmodels to start checking their license.
            _drmNotLicensedProducts.Add(snapProduct);
            foreach (KeyValuePair<LockablePageInfo, SnapProduct> kvp in _pageInfoToProduct)
            {
                if (kvp.Value == snapProduct)
                {
                    _drmNotLicensedPageInfos.Add(kvp.Key);
                    kvp.Key.IsLicenseProtected = true;
                }
            }
            RaiseProperties();
        }
    }

    private void OnSnapProductEnabled(SnapProductInfo snapProductInfo)
    {
        ProductLicensed(snapProductInfo.SnapProduct, null, null);
    }

    /// <summary>
    /// Unlocks pages with this product we set to no license.
    /// </summary>
    /// <param name="product">Product to remove the license for.</param>
    /// <param name="pageInfosToSelect">Pages to select from the user trying to open that page set.</param>
    /// <param name="selectedAction">Select callback if there is a page we need to play before returning from a dialog.</param>
    private void ProductLicensed(SnapProduct product, IEnumerable<LockablePageInfo> pageInfosToSelect, Action<LockablePageInfo> selectedAction)
    {
        // A false result also covers products never seen as unlicensed, so enabling such a product
        // changes nothing.
        if (!_drmNotLicensedProducts.Remove(product))
        {
            // We already licensed the product, so return.
            return;
        }
        foreach (KeyValuePair<LockablePageInfo, SnapProduct> kvp in _pageInfoToProduct)
        {
            if (kvp.Value == product)
            {
                LockablePageInfo pageInfo = kvp.Key;
                _drmNotLicensedPageInfos.Remove(pageInfo);
                kvp.Key.IsLicenseProtected = false;
                // Only pages in the current request are selected. Other pages of the product are
                // unlocked but not selected.
                if (pageInfosToSelect is not null && pageInfosToSelect.Contains(pageInfo) && selectedAction is not null)
                {
                    selectedAction.Invoke(pageInfo);
                }
            }
        }
        RaiseProperties();
    }

    /// <summary>
    /// This method decides which dialog should be shown based on examining the tampered pages and drm products.  If we
    /// don't have issues with either, we should close any open dialogs.
    /// </summary>
    /// <param name="tamperedPageInfos">Pages that were tampered.</param>
    /// <param name="drmProducts">Drm products that were not licensed.</param>
    /// <param name="pageInfosToSelect">Pages to select from the user trying to open that page set.</param>
    /// <param name="selectedAction">Select callback if there is a page we need to play before returning from a dialog.</param>
    private async Task ShowOrCloseDialogsIfNecessaryAsync(List<LockablePageInfo> tamperedPageInfos, HashSet<SnapProduct> drmProducts, 
        IEnumerable<LockablePageInfo> pageInfosToSelect, Action<LockablePageInfo> selectedAction)
    {
        // Tampered pages are always shown before any product dialog. Each dialog removes one entry
        // and then calls back into this method, so the chain ends only when both collections are
        // empty. Only then are all dialogs from the chain closed together, most recent first.
        if ((tamperedPageInfos is not null) && (tamperedPageInfos.Count > 0))
        {
            await ShowPageTamperedDialogAsync(tamperedPageInfos, drmProducts, pageInfosToSelect, selectedAction);
        }
        else if (drmProducts.Count > 0)
        {
            await ShowPageSetProductDialogAsync(drmProducts, pageInfosToSelect, selectedAction);
        }
        else
        {
            while (_dialogsToClose.Count > 0)
            {
                _dialogPresenter.CloseDialog(_dialogsToClose.Pop());
            }
        }
    }

    private async Task ShowPageTamperedDialogAsync(List<LockablePageInfo> tamperedPageInfos, HashSet<SnapProduct> drmProducts, 
        IEnumerable<LockablePageInfo> pageInfosToSelect, Action<LockablePageInfo> selectedAction)
    {
        // Get the last tampered page and show a dialog with information on it.
        LockablePageInfo pageInfo = tamperedPageInfos.Last();
        var tcs = new TaskCompletionSource<bool>();
        Action<ModalResult> callback = result =>
        {
            _dialogsToClose.Push(_pageTamperedViewModel);
            _pageTamperedViewModel = null;
            // Shrinking the list is what makes the call at 438 finish.
            tamperedPageInfos.Remove(pageInfo);
            tcs.SetResult(true);
        };
        _pageTamperedViewModel = new InvalidPageDialogViewModel(callback, pageInfo.PageName, false, PageDrmStatus.Tampered);
        // The dialog is shown on the main thread. The await below resumes only when the dialog
        // callback completes the task.
        InvokeOnMainThread(() => _dialogPresenter.ShowDialog(new StandardDialogInfo(_pageTamperedViewModel)), true);
        await tcs.Task;
        await ShowOrCloseDialogsIfNecessaryAsync(tamperedPageInfos, drmProducts, pageInfosToSelect, selectedAction);
    }

    private async Task ShowPageSetProductDialogAsync(HashSet<SnapProduct> drmProducts, IEnumerable<LockablePageInfo> pageInfosToSelect,
        Action<LockablePageInfo> selectedAction)
    {
        // Show a dialog with info on the first unlicensed product.
        SnapProduct product = drmProducts.First();
        // The product may have been licensed since the selection was made, by an earlier dialog in
        // this chain or by SnapProductEnabled. In that case its pages are selected with no dialog
        // shown.
        if (!_drmNotLicensedProducts.Contains(product))
        {
            // If the product is no longer unlicensed, just play, if we are playing a page set.
            ProductLicensed(product, pageInfosToSelect, selectedAction);
            drmProducts.Remove(product);
            await ShowOrCloseDialogsIfNecessaryAsync(null, drmProducts, pageInfosToSelect, selectedAction);
            return;
        }

        var tcs = new TaskCompletionSource<bool>();
        Action<ModalResult> callback = result =>
        {
            // Read the purchase state before the field is cleared below.
            bool justPurchased = _pageSetProductViewModel.StoreProductViewModel.ProductState == StoreProductState.Purchased;
            _dialogsToClose.Push(_pageSetProductViewModel);
            _pageSetProductViewModel = null;
            if (justPurchased)
            {
                ProductLicensed(product, pageInfosToSelect, selectedAction);
            }
            // The product is removed whether or not it was bought, so each product is offered at
            // most once per chain.
            drmProducts.Remove(product);
            tcs.SetResult(true);
        };
        _pageSetProductViewModel = new PageSetProductDialogViewModel(callback, PageSetAppStoreProductFromSnapProduct(product), false);
        InvokeOnMainThread(() => _dialogPresenter.ShowDialog(new StandardDialogInfo(_pageSetProductViewModel)), true);
        await tcs.Task;
        // Calls back to handle the remaining products, or to close the stacked dialogs once none
        // remain.
        await ShowOrCloseDialogsIfNecessaryAsync(null, drmProducts, pageInfosToSelect, selectedAction);
    }

    private void ShowPageSetProductDialogAsync(LockablePageInfo pageInfo)
    {
        // Only one dialog from this path can be open at a time. Clicks while one is showing are
        // ignored.
        if (_pageSetProductViewModel is not null)
        {
            // We are already showing a PageSetProductDialog, so return.
            return;
        }
        // Show a dialog with information on the first unlicensed product in this pageInfo.
        SnapProduct product = _pageInfoToProduct[pageInfo];
        // No dialog is needed when the product is already licensed, SnapProduct.None included.
        if (!_drmNotLicensedProducts.Contains(product))
        {
            // Just play if we are playing a page set.
            return;
        }

        Action<ModalResult> callback = result =>
        {
            bool justPurchased = _pageSetProductViewModel.StoreProductViewModel.ProductState == StoreProductState.Purchased;
            // Unlike the chained dialogs, this one closes itself at once instead of going onto
            // _dialogsToClose.
            _dialogPresenter.CloseDialog(_pageSetProductViewModel);
            _pageSetProductViewModel = null;
            if (justPurchased)
            {
                ProductLicensed(product, null, null);
            }
        };
        _pageSetProductViewModel = new PageSetProductDialogViewModel(callback, PageSetAppStoreProductFromSnapProduct(product), false);
        InvokeOnMainThread(() => _dialogPresenter.ShowDialog(new StandardDialogInfo(_pageSetProductViewModel)), true);
    }

    internal static SnapAppStoreProductType PageSetAppStoreProductFromSnapProduct(SnapProduct product)
    {
        // Any product other than these two maps to SnapAppStoreProductType.Unknown.
        return product switch
        {
            SnapProduct.PODD => SnapAppStoreProductType.PODDPerpetual,
            SnapProduct.Gateway => SnapAppStoreProductType.GatewayPerpetual,
            _ => SnapAppStoreProductType.Unknown,
        };
    }
}
