namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// The kind of licence a product token grants (read from the server's JSON).
    /// </summary>
    public enum TokenType
    {
        Complimentary,
        Companion,
        Account,
        Trial,
        Subscription,
        Perpetual
    }
}
