using System.Globalization;
using System.Threading.Tasks;
using Common.NetStandard.RubiconInterface;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
    /// <summary>
    /// Turns translatable strings into text of the current culture.
    /// </summary>
    public interface ITranslationService
    {
        void ResetCache();
        string Translate(TranslatableString translatable);
        Task<string> TranslateAsync(TranslatableString translatable);
        CultureInfo GetCultureInfo();
    }
}
