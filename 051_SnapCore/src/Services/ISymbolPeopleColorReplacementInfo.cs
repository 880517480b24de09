/*
 * Combines symbol color info and color replacement info with a read-only list of person color
 * replacements.
 */
using Snap.Core.LanguageModel.Impl;
using System.Collections.Generic;
using Briteza.SymbolColoring.Interfaces;

namespace Snap.Core.Services
{
    public interface ISymbolPeopleColorReplacementInfo : ISymbolColorInfo, IColorReplacementInfo
    {
        IReadOnlyList<ISymbolPersonColors> Replacements { get; }
    }
}
