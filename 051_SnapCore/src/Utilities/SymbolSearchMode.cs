namespace Snap.Core.Utilities
{
    /// <summary>
    /// SymbolLibrary is declared first, so it is the default mode. Proxy, where the picker view
    /// searches only when the query is submitted, is the Web mode.
    /// </summary>
    public enum SymbolSearchMode
    {
        SymbolLibrary,
        Web,
        Proxy = Web,
    }
}
