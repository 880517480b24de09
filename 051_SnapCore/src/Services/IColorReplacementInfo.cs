using System;
using System.Collections.Generic;
using Briteza.SymbolColoring;

namespace Snap.Core.Services
{
    /// <summary>
    /// The colors to replace in a symbol image; the identifier tells which replacement it is.
    /// </summary>
    public interface IColorReplacementInfo : IEquatable<IColorReplacementInfo>
    {
        string Identifier { get; }

        IReadOnlyDictionary<SymbolColor, SymbolColor> Colors { get; }
    }
}
