namespace Snap.Core.Utilities
{
    /// <summary>
    /// SymbolLibrary is declared first, so it is the default mode.
    /// </summary>
    public enum SymbolSearchMode
    {
        SymbolLibrary,
        Web,
        Proxy,
    }
}
