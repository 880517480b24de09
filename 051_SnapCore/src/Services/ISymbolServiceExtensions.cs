/*
 * Checks embeddability and fetches library or premium symbol images by symbol id.
 */
namespace Snap.Core.Services
{
    public interface ISymbolServiceExtensions
    {
        bool CanEmbed(int symbolId);
        ILibrarySymbolImage GetSymbolImage(int symbolId);
        IPremiumSymbolImage TryGetPremiumSymbolImage(int symbolId);
    }
}
