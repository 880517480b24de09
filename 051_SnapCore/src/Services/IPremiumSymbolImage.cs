namespace Snap.Core.Services
{
    /// <summary>
    /// Usable wherever an ILibrarySymbolImage is expected, so check IsLocked before displaying it.
    /// </summary>
    public interface IPremiumSymbolImage : ILibrarySymbolImage
    {
        /// <summary>
        /// Checks whether the premium symbol is locked and not available for the current user/scanning
        /// </summary>
        /// <returns></returns>
        bool IsLocked();
    }
}
