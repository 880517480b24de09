/*
 * Chooses, for each symbol request, between people-color recoloring and a fallback provider. When
 * the color callback currently yields a skin or hair color, the symbol's color info from a shared
 * people-color service is combined with those colors and wrapped. Otherwise the request goes to
 * the fallback, and a null fallback gives null.
 */
using System;
using JetBrains.Annotations;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.SymbolColoring.Interfaces;

namespace Snap.Core.Common
{
    /// <summary>
    /// Provides color replacement information when skin and/or hair color is provided
    /// </summary>
    public class PeopleColorReplacementInfoProvider : IColorReplacementInfoProvider
    {
        /// <summary>
        /// Resolved from the IoC container on first use and cached in a static field, so all
        /// instances share one service.
        /// </summary>
        [NotNull]
        private static ISnapSymbolPeopleColorInfoProvider PeopleColorInfoProvider
        {
            get
            {
                if (_peopleColorInfoProvider == null)
                {
                    _peopleColorInfoProvider = CoreIoc.Provider.Resolve<ISnapSymbolPeopleColorInfoProvider>();
                }

                return _peopleColorInfoProvider;
            }
        }

        private static ISnapSymbolPeopleColorInfoProvider _peopleColorInfoProvider;

        private readonly Func<ISymbolPersonColors> _colorsFunc;

        private readonly IColorReplacementInfoProvider _fallback;

        public PeopleColorReplacementInfoProvider(Func<ISymbolPersonColors> colorsFunc, IColorReplacementInfoProvider fallback)
        {
            _colorsFunc = colorsFunc;
            _fallback = fallback;
        }

        public IColorReplacementInfo GetColorReplacementInfo(string identifier, byte[] symbolData)
        {
            // The callback runs on every request, so later color changes take effect; a null
            // callback counts as no colors.
            ISymbolPersonColors colors = _colorsFunc?.Invoke();
            if (AreSymbolReplacementColorsValid(colors))
            {
                ISymbolColorInfo info = PeopleColorInfoProvider.GetSymbolColorInfo(identifier, symbolData);
                // If the people service has no info for the symbol, the result is null and the
                // fallback is not consulted.
                if (info == null)
                    return null;

                IColorReplacementInfo colorReplacementInfo = new SymbolPeopleColorReplacementInfo(info, new [] {colors});
                return new FallbackColorReplacementInfo(colorReplacementInfo);
            }

            return _fallback?.GetColorReplacementInfo(identifier, symbolData);
        }

        private bool AreSymbolReplacementColorsValid(ISymbolPersonColors colors)
        {
            if (colors == null)
                return false;

            if (colors.SkinColor.HasValue || colors.HairColor.HasValue)
                return true;

            return false;
        }
    }
}
