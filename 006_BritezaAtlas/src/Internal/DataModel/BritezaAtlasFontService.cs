/*
 * Static holder for the font service; Instance is null until SetInstance runs, and each later call
 * replaces it.
 */
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal static class BritezaAtlasFontService
    {
        public static IBritezaAtlasFontService Instance { get; private set; }

        public static void SetInstance(IBritezaAtlasFontService fontService)
        {
            Instance = fontService;
        }
    }
}
