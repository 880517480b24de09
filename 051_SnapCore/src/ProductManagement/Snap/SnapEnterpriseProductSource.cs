using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Snap.Core.ProductManagement.Snap;

/// <summary>
/// The product source for an enterprise license.
/// Exposes the list of all supported products in the enterprise license. If the license terms are invalid, a demo-mode source should be used instead.
/// </summary>
public class SnapEnterpriseProductSource : IProductSource
{
    private readonly string[] _supportedProducts;

    /// <summary>
    /// Initializes an instance of <see cref="SnapEnterpriseProductSource"/> class.
    /// </summary>
    /// <param name="snapProductHelper">The <see cref="SnapProductHelper"/> in use on this platform</param>
    public SnapEnterpriseProductSource(SnapProductHelper snapProductHelper)
    {
        // The licence covers a fixed set: Speaking, Welderia and PODD. Their ids are resolved once
        // here and never change afterwards.
        _supportedProducts = new string[]
        {
            snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Speaking),
            snapProductHelper.SnapProductToBritezaProductId(SnapProduct.Welderia),
            snapProductHelper.SnapProductToBritezaProductId(SnapProduct.PODD),
        };
    }

    /// <inheritdoc/>
    public event OnProductStateChanged? ProductEnabled
    {
        // Nothing is enabled or disabled after construction, so handlers are dropped.
        add { }
        remove { }
    }

    /// <inheritdoc/>
    public event OnProductStateChanged? ProductDisabled
    {
        add { }
        remove { }
    }

    /// <inheritdoc/>
    public IEnumerable<string> ProductIdentifiers => _supportedProducts;

    /// <inheritdoc/>
    public Task<ProductInfo> GetProductInfoAsync(string productId)
    {
        // This is an exact, case-sensitive match against the fixed set. Any other id is reported
        // unavailable.
        if (!_supportedProducts.Contains(productId))
        {
            return Task.FromResult(new ProductInfo(productId, enabled: false, ProductSource.AppStore));
        }

        return Task.FromResult(new ProductInfo(productId, enabled: true, ProductSource.AppStore));
    }
}
