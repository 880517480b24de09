/*
 * Sets up the store dialog for the two perpetual page-set products, handing the result callback
 * and an optional auto-close time to ModalStoreViewModel and building each product's view model in
 * the FactoryProductViewModel override. That product model's icon, name and description keys, and
 * whether price or purchase shows, depend on the device operating system and whether speech is
 * enabled.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Device;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Dialog for managing Snap and Snap subscription PageSets.
    /// </summary>
    public class PageSetProductDialogViewModel : ModalStoreViewModel
    {
        private const int AutoCloseSeconds = 15;

        /// <summary>
        /// When autoClose is false, 0 is passed to the base instead of 15.
        /// </summary>
        public PageSetProductDialogViewModel(System.Action<ModalResult> resultAction, SnapAppStoreProductType product, bool autoClose)
            : base(product, resultAction, autoClose ? AutoCloseSeconds : 0)
        {
        }

        //override the product view model to create the product specific viewmodel
        protected override StoreProductViewModel FactoryProductViewModel(SnapAppStoreProductType product){
            // Any product other than these two throws, so the branches below always assign an icon
            // and keys.
            if(product != SnapAppStoreProductType.PODDPerpetual && product != SnapAppStoreProductType.GatewayPerpetual){
                throw new System.ArgumentException($"{product} is not a valid PageSet product");
            }
            var os = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;
            var priceVisible = false;
            var purchaseVisible = true;
            // iOS shows the price and hides purchase; every other OS does the reverse.
            if (os == OperatingSystem.iOS)
            {
                priceVisible = true;
                purchaseVisible = false;
            }

            // This flag only changes the description on non-iOS systems.
            var isSpeech = CoreIoc.Provider.Resolve<ISnapProductManager>().IsProductEnabled(SnapProduct.Speech);
            IBritezaImage icon = null;
            string nameKey = null;
            string descriptionKey = null;

            if (product == SnapAppStoreProductType.PODDPerpetual){
                icon = CoreIoc.Provider.Resolve<IResourceService>().GetImage("PODD_Icon_White.png");
                nameKey = "PoddPageSetName";
                // iOS always gets the activation-key text, whether or not speech is enabled.
                if(os == OperatingSystem.iOS){
                    descriptionKey = "PoddActivationKeyDescription";
                }else{
                    descriptionKey = isSpeech ? "PoddSubscriptionDescription" : "PoddNoSpeechSubscriptionDescription";
                }
            }else if(product == SnapAppStoreProductType.GatewayPerpetual){
                icon = CoreIoc.Provider.Resolve<IResourceService>().GetImage("Gateway_Icon_White.png");
                nameKey = "GatewayPageSetName";
                if(os == OperatingSystem.iOS){
                    descriptionKey = "GatewayActivationKeyDescription";
                }else{
                    descriptionKey = isSpeech ? "GatewaySubscriptionDescription" : "GatewayNoSpeechSubscriptionDescription";
                }
            }
            return new StoreProductViewModel(product, icon, nameKey, descriptionKey, priceVisible, purchaseVisible);
        }
    }
}
