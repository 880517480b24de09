/*
 * A store dialog that offers a premium symbol product and lets the user stop it appearing again.
 * Whether the dialog may be shown is kept per product in a static table shared by every instance
 * and by the static helpers. Ticking the stop option in one dialog therefore affects every later
 * check for that product. The constructor seeds the checkbox from the table, and the static
 * helpers read it or reopen it for a product.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content;

public class PremiumSymbolProductDialogViewModel : ModalStoreViewModel
{
    /// <summary>
    /// Passed to the base as the auto-close delay when autoClose is set; otherwise 0 is passed.
    /// </summary>
    private static readonly int AutoCloseSeconds = 15;
    
    private bool _stopShowingDialog;
    
    /// <summary>
    /// Starting values: the 15000-symbol product is blocked until forced on, and the unlimited one
    /// is allowed.
    /// </summary>
    private static readonly Dictionary<SnapAppStoreProductType, bool> CanShowPurchaseDialogLookup = new Dictionary<SnapAppStoreProductType, bool>()
    {
        { SnapAppStoreProductType.Premium15000Symbols, false },
        { SnapAppStoreProductType.PremiumUnlimitedSymbol, true }
    };

    public PremiumSymbolProductDialogViewModel(StoreProductViewModel productViewModel, bool autoClose,bool showStopShowingMe, Action<ModalResult> resultAction)
        : base(productViewModel.SnapProduct, resultAction, autoClose ? AutoCloseSeconds : 0, productViewModel)
    {
        ShowStopShowingMe = showStopShowingMe;
        // The checkbox starts ticked when the table currently forbids the dialog. The field is set
        // directly, so the table is not written here.
        _stopShowingDialog = !CanShowPurchaseDialogForProduct(productViewModel.SnapProduct);
    }

    private string _stopShowingText;

    public string StopShowingText
    {
        get => _stopShowingText;
        private set
        {
            if (string.Equals(_stopShowingText, value))
            {
                return;
            }

            _stopShowingText = value;
            RaisePropertyChanged(() => StopShowingText);
        }
    }

    public bool ShowStopShowingMe { get; }

    public bool StopShowingDialog
    {
        get => _stopShowingDialog;
        set
        {
            if (_stopShowingDialog == value)
            {
                return;
            }

            _stopShowingDialog = value;
            RaisePropertyChanged(() => StopShowingDialog);
            // Writes the inverse into the shared table, so ticking stop makes
            // CanShowPurchaseDialogForProduct return false for this product from then on.
            CanShowPurchaseDialogLookup[StoreProductViewModel.SnapProduct] = !value;
        }
    }
    
    public static bool CanShowPurchaseDialogForProduct(SnapAppStoreProductType product)
    {
        if (CanShowPurchaseDialogLookup.TryGetValue(product, out var canShow))
        {
            return canShow;
        }

        // Products missing from the table are never shown.
        return false;
    }
    
    public static void ForceShowPurchaseDialogForProduct(SnapAppStoreProductType product)
    {
        // The unlimited product keeps its entry; any other product, including one not yet in the
        // table, is set to showable.
        if (product == SnapAppStoreProductType.PremiumUnlimitedSymbol)
        {
            return;
        }
        CanShowPurchaseDialogLookup[product] = true;
    }
    /// <summary>
    /// Never asked for: this dialog is always built with the product view model it shows.
    /// </summary>
    protected override StoreProductViewModel FactoryProductViewModel(SnapAppStoreProductType product)
    {
        return null;
    }

    public override void Localize()
    {
        base.Localize();
        // Runs after the base so this dialog's own label is set too.
        StopShowingText = Strings.StopAskingMe;
    }
}
