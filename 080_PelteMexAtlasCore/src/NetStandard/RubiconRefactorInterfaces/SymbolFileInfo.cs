using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// One symbol library file: its name without extension, whether it is read-only, and how to
    /// open it.
    /// </summary>
    public class SymbolFileInfo
    {
        public string FullPath { get; }

        public bool IsReadOnly { get; }

        public string Name => Path.GetFileNameWithoutExtension(FullPath);

        public SymbolFileInfo(string fullPath, bool isReadOnly)
        {
            FullPath = fullPath;
            IsReadOnly = isReadOnly;
        }

        public Stream Open()
        {
            return File.Open(FullPath, FileMode.Open, IsReadOnly ? FileAccess.Read : FileAccess.ReadWrite);
        }
    }
}
