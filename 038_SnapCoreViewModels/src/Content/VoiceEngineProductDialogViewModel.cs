/*
 * Supplies the product view model for a voice engine store dialog. Only NuancePerpetual gets one,
 * with its wording and flags chosen by the device operating system.
 */
using System;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Device;
using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.ViewModels.Content;

public class VoiceEngineProductDialogViewModel : ModalStoreViewModel
{
    public VoiceEngineProductDialogViewModel(SnapAppStoreProductType product, Action<ModalResult> resultAction) : base(
        product,
        resultAction)
    {
    }

    protected override StoreProductViewModel FactoryProductViewModel(SnapAppStoreProductType product)
    {
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        // Any other product type falls through to return null.
        switch (product)
        {
            case SnapAppStoreProductType.NuancePerpetual:
            {
                var iDevice = CoreIoc.Provider.Resolve<IDevice>()
                    .GetInfo();
                var titleKey = "SpeechSubscriptionName";
                var description = "SpeechSubscriptionDescription";
                var isEnterprise = false;
                var showAccountSetup = true;

                // On iOS the activation key wording is used, the product is marked enterprise and
                // account setup is hidden; other systems keep the subscription wording with
                // account setup shown.
                if (iDevice.OperatingSystem == OperatingSystem.iOS)
                {
                    titleKey = "PremiumVoiceEngineActivationKeyName";
                    description = "PremiumVoiceEngineActivationKeyDescription";
                    isEnterprise = true;
                    showAccountSetup = false;
                }

                // Target-typed new builds the StoreProductViewModel from the product, a fixed
                // logo, the two text keys and the two flags.
                return new(product,
                    resourceService.GetImage("CoreFirstLogo.png"),
                    titleKey,
                    description,
                    isEnterprise,
                    showAccountSetup);
            }
        }

        return null;
    }
}
