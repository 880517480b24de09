using System.Collections.Generic;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Lists the symbol library files and, where the platform allows, the user's own libraries.
    /// </summary>
    public interface ISymbolFileProvider
    {
        bool SupportsUserSymbols { get; }

        string UserFolderPath { get; }

        IEnumerable<SymbolFileInfo> GetSymbolFiles(string libraryExtension);

        void Delete(SymbolFileInfo fileInfo);
    }
}
