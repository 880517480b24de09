/*
 * Adapts the platform translation interface onto the Atlas translation service, passing each
 * string's key through and keeping no cache of its own.
 */
using Common.NetStandard.RubiconInterface;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using System.Globalization;
using System.Threading.Tasks;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasTranslationService : ITranslationService
    {
        private readonly IBritezaAtlasTranslationService _translationService;

        public BritezaAtlasTranslationService(IBritezaAtlasTranslationService translationService) 
        {
            _translationService = translationService;
        }

        public void ResetCache()
        {
            // This is a no-op
        }

        public string Translate(TranslatableString translatable) 
        {
            // Only the Key is forwarded; nothing else on the translatable string is used.
            return _translationService.Translate(translatable.Key);
        }

        public Task<string> TranslateAsync(TranslatableString translatable)
        {
            // The lookup runs synchronously on the calling thread, and its result is wrapped in an
            // already completed task.
            return Task.FromResult(Translate(translatable));
        }

        public CultureInfo GetCultureInfo()
        {
            return _translationService.GetCultureInfo();
        }
    }
}
