/*
 * App store product types extended with a SnapAppStoreProductType value. SnapAppStoreProduct
 * passes every store field to StoreProduct unchanged. SnapAppStoreProductRequestResult passes null
 * as the base product list and exposes its typed list through its own Products property, so
 * callers should read that property.
 */
using Snap.Core.Services;
using System.Collections.Generic;

namespace Snap.Core.ProductManagement.Snap
{
public class SnapAppStoreProduct : StoreProduct
{
    public SnapAppStoreProduct(SnapAppStoreProductType snapAppStoreProductType, bool isValid, string identifier, string name, string description, string price, string locale, string subscriptionGroupIdentifier, SubscriptionPeriod? subscriptionPeriod, ProductDiscount? introductoryPrice, bool isEligibleForIntroOffer)
        : base(isValid, identifier, name, description, price, locale, subscriptionGroupIdentifier, subscriptionPeriod, introductoryPrice, isEligibleForIntroOffer)
    {
        SnapAppStoreProductType = snapAppStoreProductType;
    }

    public SnapAppStoreProductType SnapAppStoreProductType { get; }
}

public class SnapAppStoreProductRequestResult : ProductRequestResult
{
    public SnapAppStoreProductRequestResult(IReadOnlyList<SnapAppStoreProduct> products, bool success, string localizedError)
        : base(null, success, localizedError)
    {
        Products = products;
    }

    public IReadOnlyList<SnapAppStoreProduct> Products { get; }
}
}
