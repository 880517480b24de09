namespace Snap.Core.LanguageModel.Impl
{
    /// <summary>
    /// A symbol library database (see SymbolLibrary); no member is reached through this interface.
    /// </summary>
    public interface ISymbolLibrary
    {
    }
}
