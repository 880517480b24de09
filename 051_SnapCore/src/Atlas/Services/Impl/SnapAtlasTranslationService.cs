using System.Globalization;
using Briteza.Atlas.Interfaces;
using Briteza.LanguageModel.Core;
using Snap.Core.Locale;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Gives the player engine the app's texts in the language of the page it runs on.
    /// </summary>
    public sealed class SnapAtlasTranslationService : IBritezaAtlasTranslationService
    {
        readonly ILanguageModel _languageModel;

        public SnapAtlasTranslationService(ILanguageModel languageModel)
        {
            _languageModel = languageModel;
        }

        public string Translate(string key) => Localizer.Instance.Localize(key, GetCultureInfo());

        /// <summary>
        /// The app's culture when the player runs without a language model.
        /// </summary>
        public CultureInfo GetCultureInfo() => _languageModel?.CultureInfo ?? Strings.Culture;
    }
}
