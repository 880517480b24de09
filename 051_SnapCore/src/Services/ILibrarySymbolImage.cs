using Snap.Core.Common;
namespace Snap.Core.Services
{
    /// <summary>
    /// The id here is the same kind that ISymbolService.GetSymbolImage and SymbolExists accept.
    /// </summary>
    public interface ILibrarySymbolImage : IBritezaImage
    {
        /// <summary>
        /// Library symbol identifier
        /// </summary>
        int LibrarySymbolId { get; }
    }
}
