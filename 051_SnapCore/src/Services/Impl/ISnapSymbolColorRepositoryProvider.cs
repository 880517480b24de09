using System.Threading.Tasks;

namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// The kinds of symbol set data.
    /// </summary>
    public enum SymbolSetDataType
    {
        /// <summary>
        /// ColorData is the only kind and the zero default, so an unset value reads as ColorData.
        /// Any added kind needs a new explicit number.
        /// </summary>
        ColorData = 0
    }

    /// <summary>
    /// Provides the symbol coloring repository.
    /// </summary>
    public interface ISnapSymbolColorRepositoryProvider
    {
        /// <summary>
        /// Gets the path of the repository.
        /// </summary>
        string RepositoryPath { get; }

        /// <summary>
        /// Queries whether an update of the repository is available.
        /// </summary>
        /// <returns>whether an update is available and the data info of the update</returns>
        Task<(bool, DownloadableSymbolSetDataInfo)> QueryForUpdate();
    }
}
