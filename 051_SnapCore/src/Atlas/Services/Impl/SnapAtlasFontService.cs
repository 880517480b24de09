using System;
using System.Linq;
using Briteza.Atlas.Interfaces;
using Snap.Core.Services;

namespace Snap.Core.Atlas.Services.Impl
{
    /// <summary>
    /// Gives the player engine the app's fonts and the system's.
    /// </summary>
    public sealed class SnapAtlasFontService : IBritezaAtlasFontService
    {
        readonly IFontService _fontService;

        public SnapAtlasFontService(IFontService fontService)
        {
            _fontService = fontService;
        }

        /// <summary>
        /// Family names are compared without regard to case.
        /// </summary>
        public bool IsFontFamilySupported(string familyName)
        {
            return _fontService.AppFontFamilies.Concat(_fontService.SystemFontFamilies)
                .Any(f => string.Equals(f, familyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The file of one of the app's own font families.
        /// </summary>
        public string GetFontFamilyPath(string familyName)
        {
            return _fontService.GetAppFamilyFontPath(familyName);
        }
    }
}
