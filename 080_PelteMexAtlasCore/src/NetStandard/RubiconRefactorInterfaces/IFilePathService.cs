namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Where the application and the user's data live on this platform.
    /// </summary>
    public interface IFilePathService
    {
        string ApplicationPath { get; }
        string ApplicationDataPath { get; }
        string UserDataPath { get; }
        ILanguageFileProvider LanguageFileProvider { get; }
        ISymbolFileProvider SymbolFileProvider { get; }
    }
}
