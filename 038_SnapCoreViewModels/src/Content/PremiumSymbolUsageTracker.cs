/*
 * Decides when to offer a premium symbol purchase menu, based on how many grid pages have shown
 * premium symbols. Page UI events come in through MaybeShowPremiumSymbolUsageMessage. For each of
 * the two premium products it reads and then clears the DRM's in-use flag, counts a page once when
 * symbols first appear on it, and asks the host to show the menu on a Visible event with symbols
 * in use and a count at the threshold. Until AllowPremiumSymbolUsageUi is called, a due menu is
 * only marked pending. ProcessPremiumSymbolUsageRefresh rearms both the host's dialog flag and the
 * count.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Content;

internal sealed class PremiumSymbolUsageTracker
{
    /// <summary>
    /// Counts start at this value, so the first page showing a product's symbols already triggers
    /// the menu. After a menu the count restarts at 0 and needs five more counted pages.
    /// </summary>
    private static readonly int PagesThatCanUsePremiumSymbolsPriorToNotification = 5;

    private readonly IPremiumSymbolUsageHost _host;
    /// <summary>
    /// Products whose symbols were seen on the current page; rebuilt on each Visible event.
    /// </summary>
    private readonly HashSet<SnapProduct> _premiumSymbolsInUseForPage;
    private readonly Dictionary<SnapProduct, int> _premiumSymbolUsagePageCounts;
    private readonly ISnapSymbolDrm _symbolDrm;

    private bool _canShowPremiumSymbolUsageUi;
    /// <summary>
    /// Set when a menu came due before UI was allowed; consumed by AllowPremiumSymbolUsageUi.
    /// </summary>
    private bool _pendingShowPremiumSymbolUsageUi;

    public PremiumSymbolUsageTracker(ISnapSymbolDrm symbolDrm, IPremiumSymbolUsageHost host)
    {
        _symbolDrm = symbolDrm;
        _host = host;

        _premiumSymbolUsagePageCounts = new Dictionary<SnapProduct, int>();
        _premiumSymbolUsagePageCounts[SnapProduct.Premium15000Symbols] = PagesThatCanUsePremiumSymbolsPriorToNotification;
        _premiumSymbolUsagePageCounts[SnapProduct.PremiumUnlimitedSymbol] = PagesThatCanUsePremiumSymbolsPriorToNotification;
        _premiumSymbolsInUseForPage = new HashSet<SnapProduct>();
    }

    /// <summary>
    /// A null list is ignored, and products other than the two premium ones are skipped.
    /// </summary>
    public void ProcessPremiumSymbolUsageRefresh(List<SnapProduct> finalList)
    {
        if (finalList == null)
        {
            return;
        }

        foreach (var product in finalList)
        {
            var storeProduct = SnapAppStoreProductType.Unknown;

            if (product == SnapProduct.Premium15000Symbols)
            {
                storeProduct = SnapAppStoreProductType.Premium15000Symbols;
            }
            else if (product == SnapProduct.PremiumUnlimitedSymbol)
            {
                storeProduct = SnapAppStoreProductType.PremiumUnlimitedSymbol;
            }
            else
            {
                continue;
            }

            _host.ForceShowPurchaseDialogForProduct(storeProduct);

            // Resetting to the threshold means the simulated Visible event below counts this page
            // to 6. The menu is offered at once if the DRM reports symbols in use and UI is
            // allowed.
            _premiumSymbolUsagePageCounts[product] = PagesThatCanUsePremiumSymbolsPriorToNotification;
            MaybeShowPremiumSymbolUsageMessageForProduct(product, PageUiState.Visible, PageType.Grid);
        }
    }

    public void AllowPremiumSymbolUsageUi()
    {
        // Acts only on the first call; later calls return immediately.
        if (_canShowPremiumSymbolUsageUi)
        {
            return;
        }

        _canShowPremiumSymbolUsageUi = true;
        if (!_pendingShowPremiumSymbolUsageUi)
        {
            return;
        }

        _pendingShowPremiumSymbolUsageUi = false;

        // Shows the menu for each product seen on the current page and restarts that product's
        // count at 0.
        if (_premiumSymbolsInUseForPage.Contains(SnapProduct.Premium15000Symbols))
        {
            _host.ShowPremiumSymbolPurchaseMenu(SnapAppStoreProductType.Premium15000Symbols);
            _premiumSymbolUsagePageCounts[SnapProduct.Premium15000Symbols] = 0;
        }

        if (_premiumSymbolsInUseForPage.Contains(SnapProduct.PremiumUnlimitedSymbol))
        {
            _host.ShowPremiumSymbolPurchaseMenu(SnapAppStoreProductType.PremiumUnlimitedSymbol);
            _premiumSymbolUsagePageCounts[SnapProduct.PremiumUnlimitedSymbol] = 0;
        }
    }

    public void MaybeShowPremiumSymbolUsageMessage(PageUiState state, PageType pageType)
    {
        MaybeShowPremiumSymbolUsageMessageForProduct(SnapProduct.Premium15000Symbols, state, pageType);
        MaybeShowPremiumSymbolUsageMessageForProduct(SnapProduct.PremiumUnlimitedSymbol, state, pageType);
    }

    private void MaybeShowPremiumSymbolUsageMessageForProduct(SnapProduct product, PageUiState state, PageType pageType)
    {
        // Nothing is counted or cleared while a guided walkthrough is active, so the DRM flags
        // stay for a later event.
        if (_host.IsGuidedWalkthroughActive)
        {
            return;
        }

        // Non-grid pages likewise leave counts and DRM flags untouched.
        if (pageType != PageType.Grid)
        {
            return;
        }

        switch (state)
        {
            case PageUiState.Visible:
            case PageUiState.EndScroll:
            {
                // Visible starts a new page, and EndScroll adds symbols found while scrolling the
                // same page. Other states fall through the switch with no effect.
                var pageBecameVisible = state == PageUiState.Visible;
                var symbolsInUse = _symbolDrm.AreSymbolsInUseForProduct(product);
                var alreadyInUseForPage = _premiumSymbolsInUseForPage.Contains(product);

                if (pageBecameVisible)
                {
                    if (symbolsInUse)
                    {
                        _premiumSymbolsInUseForPage.Add(product);
                    }
                    else
                    {
                        _premiumSymbolsInUseForPage.Remove(product);
                    }

                    // On a new page the product has not yet been counted, so a page with symbols
                    // in use counts once here.
                    alreadyInUseForPage = false;
                }

                if (state == PageUiState.EndScroll && symbolsInUse)
                {
                    if (!alreadyInUseForPage)
                    {
                        _premiumSymbolsInUseForPage.Add(product);
                    }
                }

                if (!alreadyInUseForPage && _premiumSymbolsInUseForPage.Contains(product))
                {
                    // Each page counts at most once per product; an EndScroll on a page already
                    // holding the product does not increment.
                    _premiumSymbolUsagePageCounts[product]++;
                }

                // Cleared after reading so the next event sees only symbols used since this one.
                _symbolDrm.ClearSymbolsInUseForProduct(product);

                if (pageBecameVisible)
                {
                    // The menu is considered only on Visible, so a page counted on EndScroll waits
                    // for the next Visible with symbols in use. Example: with a count of 4, a new
                    // Visible page with symbols raises it to 5, the menu is shown and the count
                    // resets to 0.
                    if (symbolsInUse && _premiumSymbolUsagePageCounts[product] >= PagesThatCanUsePremiumSymbolsPriorToNotification)
                    {
                        if (_canShowPremiumSymbolUsageUi)
                        {
                            // Reset before the host's check, so a product whose dialog the host
                            // refuses still waits five more pages.
                            _premiumSymbolUsagePageCounts[product] = 0;
                            var menuProduct = SnapAppStoreProductType.Unknown;

                            if (product == SnapProduct.Premium15000Symbols)
                            {
                                menuProduct = SnapAppStoreProductType.Premium15000Symbols;
                            }
                            else if (product == SnapProduct.PremiumUnlimitedSymbol)
                            {
                                menuProduct = SnapAppStoreProductType.PremiumUnlimitedSymbol;
                            }

                            if (menuProduct != SnapAppStoreProductType.Unknown && _host.CanShowPurchaseDialogForProduct(menuProduct))
                            {
                                _host.ShowPremiumSymbolPurchaseMenu(menuProduct);
                            }
                        }
                        else
                        {
                            // The count is left unchanged, so the condition stays true on later
                            // pages as well.
                            _pendingShowPremiumSymbolUsageUi = true;
                        }
                    }
                }

                break;
            }
        }
    }
}
