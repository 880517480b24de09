using System;
using Newtonsoft.Json;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// Represents a single token that enables a feature for a product.
    /// </summary>
    public class ProductToken
    {
        /// <summary>
        /// Instantiate a <see cref="ProductToken"/> object.
        /// </summary>
        /// <param name="tokenId">The token's ID.</param>
        /// <param name="feature">The feature that this token enables.</param>
        /// <param name="expirationDate">The date at which this token expires.</param>
        /// <param name="type">The the product token type.</param>
        /// <param name="claimedBySerialNumber">The serial number of the device this token was claimed by.</param>
        [JsonConstructor]
        public ProductToken(int tokenId, string feature, DateTime expirationDate, TokenType type,
            string claimedBySerialNumber)
        {
            // Newtonsoft binds JSON properties to these parameters by name, so renaming a
            // parameter changes which field it receives.
            TokenId = tokenId;
            Feature = feature;
            ExpirationDate = expirationDate;
            Type = type;
            ClaimedBySerialNumber = claimedBySerialNumber;
        }

        /// <summary>
        /// The token's ID.
        /// </summary>
        public int TokenId { get; }

        /// <summary>
        /// The feature that this token enables.
        /// </summary>
        public string Feature { get; }

        /// <summary>
        /// The date at which this token expires.
        /// </summary>
        public DateTime ExpirationDate { get; }

        /// <summary>
        /// The type of this token.
        /// </summary>
        public TokenType Type { get; }

        /// <summary>
        /// The serial number of the device this token was claimed by.
        /// </summary>
        public string ClaimedBySerialNumber { get; }

        /// <summary>
        /// Compares two tokens in ascending order. Tokens that should be claimed first will be ordered earlier.
        /// </summary>
        /// <param name="token1">The first token to compare.</param>
        /// <param name="token2">The second token to compare.</param>
        /// <returns>Less than zero if the first token is higher priority than the second token, 0 if the priorities
        /// are equal, and greater than zero if the second token is higher priority than the first token.</returns>
        public static int CompareClaimPriority(ProductToken token1, ProductToken token2)
        {
            if (token1 == null && token2 == null) return 0;
            if (token1 == null) return 1;
            if (token2 == null) return -1;

            // A higher priority number sorts first. Example: Perpetual against Trial gives 4 - 6 =
            // -2, so Perpetual comes first. Nulls sort last.
            return GetTokenClaimPriority(token2.Type) - GetTokenClaimPriority(token1.Type);
        }

        /// <summary>
        /// A type not listed here throws, so sorting a list that holds one fails.
        /// </summary>
        public static int GetTokenClaimPriority(TokenType tokenType)
        {
            switch (tokenType)
            {
                case TokenType.Perpetual:
                    return 6;
                case TokenType.Subscription:
                    return 5;
                case TokenType.Trial:
                    return 4;
                case TokenType.Account:
                    return 3;
                case TokenType.Companion:
                    return 2;
                case TokenType.Complimentary:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(tokenType), tokenType, null);
            }
        }

        #region Overrides

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var other = obj as ProductToken;
            // A null or non-token argument gives a null TokenId, which never equals an int, so the
            // method returns before other is dereferenced.
            if (TokenId != other?.TokenId) return false;
            if (!Equals(Feature, other.Feature)) return false;
            if (ExpirationDate != other.ExpirationDate) return false;
            if (Type != other.Type) return false;
            if (!Equals(ClaimedBySerialNumber, other.ClaimedBySerialNumber)) return false;

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            var csnHash = ClaimedBySerialNumber?.GetHashCode() ?? 0;
            var featHash = Feature?.GetHashCode() ?? 0;
            // The hash uses the same fields as Equals, so a field added to one must be added to
            // the other.
            return TokenId.GetHashCode() ^ featHash ^ ExpirationDate.GetHashCode() ^ Type.GetHashCode() ^ csnHash;
        }

        #endregion
    }
}
