/*
 * Immutable store listing: validity flag, identifier, name, description, price and locale strings,
 * subscription group, optional subscription period and introductory price, and intro-offer
 * eligibility.
 */
namespace Snap.Core.Services
{
    public class StoreProduct
    {
        /// <summary>
        /// Nothing is derived: IsValid is stored as passed rather than checked against the other
        /// fields, and eligibility is kept apart from the introductory price, so it can be true
        /// while IntroductoryPrice is null.
        /// </summary>
        public StoreProduct(bool isValid, string identifier, string name, string description, string price, string locale, string subscriptionGroupIdentifier, SubscriptionPeriod? subscriptionPeriod, ProductDiscount? introductoryPrice, bool isEligibleForIntroOffer)
        {
            IsValid = isValid;
            Identifier = identifier;
            Name = name;
            Description = description;
            Price = price;
            Locale = locale;
            SubscriptionGroupIdentifier = subscriptionGroupIdentifier;
            SubscriptionPeriod = subscriptionPeriod;
            IntroductoryPrice = introductoryPrice;
            IsEligibleForIntroOffer = isEligibleForIntroOffer;
        }

        public bool IsValid { get; }
        public string Identifier { get; }
        public string Name { get; }
        public string Description { get; }
        public string Price { get; }
        public string Locale { get; }
        public string SubscriptionGroupIdentifier { get; }
        public SubscriptionPeriod? SubscriptionPeriod { get; }
        public ProductDiscount? IntroductoryPrice { get; }
        public bool IsEligibleForIntroOffer { get; }
    }
}
