/*
 * Product source that reports every product id it is asked about as enabled with source
 * BritezaDevice, the highest priority in ProductManager, without checking anything; its list comes
 * from SnapProductHelper.GetBritezaProductIdentifiers. Its events accept and drop subscribers, so
 * it never reports changes, and ProductManager picks up its products only through
 * SynchronizeReceipt.
 */
using System.Collections.Generic;

namespace Snap.Core.ProductManagement.Snap
{
    public class LegacySpeechCaseProductSource:IProductSource
    {
        private readonly SnapProductHelper _snapProductHelper;

        public LegacySpeechCaseProductSource(SnapProductHelper snapProductHelper)
        {
            _snapProductHelper = snapProductHelper;
        }


        public IEnumerable<string> ProductIdentifiers => _snapProductHelper.GetBritezaProductIdentifiers();
        public event OnProductStateChanged ProductDisabled
        {
            add { }
            remove { }
        }

        public event OnProductStateChanged ProductEnabled
        {
            add { }
            remove { }
        }

        public System.Threading.Tasks.Task<ProductInfo> GetProductInfoAsync(string productId)
        {
          return  System.Threading.Tasks.Task.FromResult(
                  new ProductInfo(productId, true, ProductSource.BritezaDevice));
        }
    }
}
