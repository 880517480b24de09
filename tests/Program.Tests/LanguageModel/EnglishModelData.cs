using Program.Tests.SnapCore;

namespace Program.Tests.LanguageModel
{
    /// <summary>
    /// The root the English (US) model's data is laid out under by the build (InstalledData):
    /// root/Data/LanguageModels/lang_en_US/.
    /// </summary>
    internal static class EnglishModelData
    {
        public static string RootPath => InstalledData.RootPath;
    }
}
