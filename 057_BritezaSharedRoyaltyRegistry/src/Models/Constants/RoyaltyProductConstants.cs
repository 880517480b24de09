/*
 * Product identifiers sent in the payload's product field, one for neural voice activations and
 * one for Join-In extended use.
 */
namespace Briteza.Shared.RoyaltyRegistry.Models.Constants
{
    /// <summary>
    /// Royalty products.
    /// </summary>
    internal static class RoyaltyProductConstants
    {
        internal static string MicrosoftNeuralVoice => "ms-embedded-speech";
        internal static string DburJoinIn => "d-bur-join-in";
    }
}
