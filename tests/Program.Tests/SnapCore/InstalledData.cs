using System;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// The program's install folder as the build lays it out beside the tests (Directory.Build.targets):
    /// the language and sense models under Data/LanguageModels, the read-only app data (symbol
    /// databases, images, sounds, page sets) under Assets/Data.
    /// </summary>
    internal static class InstalledData
    {
        public static string RootPath => AppContext.BaseDirectory;
    }
}
