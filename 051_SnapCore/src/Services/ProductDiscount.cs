/*
 * Immutable discount description: identifier, type, payment mode, price and locale strings, an
 * optional subscription period and a number of periods.
 */
namespace Snap.Core.Services
{
    public readonly struct ProductDiscount
    {
        /// <summary>
        /// The period is a nullable struct, so null stays apart from any real period; the price
        /// stays a string and is not parsed here.
        /// </summary>
        public ProductDiscount(string identifier, ProductDiscountType type, ProductDiscountPaymentMode paymentMode, string price, string locale, SubscriptionPeriod? subscriptionPeriod, int numberOfPeriods)
        {
            Identifier = identifier;
            Type = type;
            PaymentMode = paymentMode;
            Price = price;
            Locale = locale;
            SubscriptionPeriod = subscriptionPeriod;
            NumberOfPeriods = numberOfPeriods;
        }

        public string Identifier { get; }
        public ProductDiscountType Type { get; }
        public ProductDiscountPaymentMode PaymentMode { get; }
        public string Price { get; }
        public string Locale { get; }
        public SubscriptionPeriod? SubscriptionPeriod { get; }
        public int NumberOfPeriods { get; }
    }
}
