/*
 * Store dialog fixed to the SpeakingPerpetual product type, whose single product entry is built to
 * match the device's operating system.
 */
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Device;

namespace Snap.Core.ViewModels.Content
{
  public class SpeechProductDialogViewModel : ModalStoreViewModel
  {
    public SpeechProductDialogViewModel(System.Action<ModalResult> resultAction)
      : base(SnapAppStoreProductType.SpeakingPerpetual, resultAction)
    {

    }

    /// <summary>
    /// Reads the operating system from the resolved device info and starts from subscription text,
    /// with the product not purchased and available.
    /// </summary>
    protected override StoreProductViewModel FactoryProductViewModel(SnapAppStoreProductType product)
    {
      var os = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
      var productName = "SpeechSubscriptionName";
      var description = "SpeechSubscriptionDescription";
      var purchased = false;
      var available = true;
      // On Windows the entry switches to activation-key text and is shown as purchased and
      // unavailable.
      if (os == OperatingSystem.Windows)
      {
        productName = "SpeakingPurchaseName";
        description = "SpeakingActivationKeyDescription";
        purchased = true;
        available = false;
      }

      return new StoreProductViewModel(
        product,
        CoreIoc.Provider.Resolve<IResourceService>().GetImage("CoreFirstLogo.png"),
        productName,
        description,
        purchased,
        available);
    }
  }
}
