using System.Collections.Generic;
using System.Threading.Tasks;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// A place products can be enabled from (app store, device, locale, product tokens...). It
    /// tells the state of each product it knows and raises events when one changes.
    /// </summary>
    public interface IProductSource
    {
        event OnProductStateChanged ProductEnabled;

        event OnProductStateChanged ProductDisabled;

        IEnumerable<string> ProductIdentifiers { get; }

        Task<ProductInfo> GetProductInfoAsync(string productId);
    }
}
