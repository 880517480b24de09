/*
 * Wraps another color replacement info and passes its identifier and colors through unchanged,
 * while remaining a distinct type.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Services;
using Briteza.SymbolColoring;

namespace Snap.Core.Common
{
    public class FallbackColorReplacementInfo : IFallbackColorReplacementInfo
    {
        private readonly IColorReplacementInfo _source;

        public FallbackColorReplacementInfo(IColorReplacementInfo source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public IColorReplacementInfo Source => _source;
        public string Identifier => _source.Identifier;
        public IReadOnlyDictionary<SymbolColor, SymbolColor> Colors => _source.Colors;

        public bool Equals(IColorReplacementInfo other)
        {
            // Only another fallback wrapper can be equal. This object compared with its own
            // unwrapped source returns false, and null also returns false.
            var fallbackInfo = other as FallbackColorReplacementInfo;
            if (fallbackInfo == null)
            {
                return false;
            }

            return _source.Equals(fallbackInfo._source);
        }
    }
}
