using System.IO;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Where the language data files (tags, lexicon, inflector, spelling, prediction) are read
    /// from, by name relative to the language data folder.
    /// </summary>
    public interface ILanguageFileProvider
    {
        bool Exists(string path);

        Stream OpenRead(string path);
    }
}
