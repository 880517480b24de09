using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// An app store whose purchases are tied to an activation key.
    /// </summary>
    public interface IActivationKeyAppStore : IAppStore
    {
        Task<string> GetActivationKeyAsync();

        /// <summary>
        /// Restores the purchases of the given activation key.
        /// </summary>
        Task RestorePurchasesAsync(string activationKey);

        Task<PurchaseRelinquishmentResult> RelinquishPurchasesAsync();
    }
}
