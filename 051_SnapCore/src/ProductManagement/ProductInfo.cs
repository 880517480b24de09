namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// Represents the status of a product.
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// Instantiate a <see cref="ProductInfo"/> object.
        /// </summary>
        /// <param name="productId">The ID of the product</param>
        /// <param name="enabled">Indicates whether the product is currently enabled on this device.</param>
        /// <param name="source">The source of the data</param>
        public ProductInfo(string productId, bool enabled, ProductSource source)
        {
            // Values are stored as passed, with no checks. They can't change after construction.
            ProductId = productId;
            Enabled = enabled;
            Source = source;
        }

        /// <summary>
        /// The ID of the product.
        /// </summary>
        public string ProductId { get; }

        /// <summary>
        /// Indicates whether the product is currently enabled on this device.
        /// </summary>
        public bool Enabled { get; }

        /// <summary>
        /// The source of the data.
        /// </summary>
        public ProductSource Source { get; }
    }
}
