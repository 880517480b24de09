namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate raised on a store transaction.
    /// </summary>
    /// <param name="productId">the product identifier</param>
    /// <param name="isRestore">true if the transaction is a restore</param>
    public delegate void OnTransactionEvent(string productId, bool isRestore);

    /// <summary>
    /// Delegate raised when a store transaction fails.
    /// </summary>
    /// <param name="productId">the product identifier</param>
    /// <param name="isRestore">true if the transaction is a restore</param>
    /// <param name="errorHandled">whether the error has already been dealt with</param>
    /// <param name="localizedError">localized error string</param>
    public delegate void OnTransactionFailed(string productId, bool isRestore, bool errorHandled, string localizedError);

    /// <summary>
    /// How a product discount is paid.
    /// </summary>
    public enum ProductDiscountPaymentMode
    {
        /// <summary>
        /// Explicit numbers keep each mode's value fixed even if members are reordered in source.
        /// </summary>
        PayAsYouGo = 0,
        PayUpFront = 1,
        FreeTrial = 2
    }

    /// <summary>
    /// The kind of a product discount.
    /// </summary>
    public enum ProductDiscountType
    {
        /// <summary>
        /// Introductory is zero, so it is the default for an unset field.
        /// </summary>
        Introductory = 0,
        Promotional = 1
    }

    /// <summary>
    /// The unit of a subscription period.
    /// </summary>
    public enum SubscriptionPeriodUnit
    {
        /// <summary>
        /// Values ascend with period length from Day to Year, so a numeric comparison also orders
        /// units by length.
        /// </summary>
        Day = 0,
        Week = 1,
        Month = 2,
        Year = 3
    }
}
