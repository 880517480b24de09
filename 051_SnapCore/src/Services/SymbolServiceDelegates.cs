using System;
using System.Collections.Generic;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.ProductManagement.Snap;

namespace Snap.Core.Services
{
    /// <summary>
    /// Delegate raised when a composite set of symbol sets has been installed.
    /// </summary>
    /// <param name="symbolService">the symbol service that generated the event</param>
    /// <param name="symbolSets">the installed symbol sets</param>
    public delegate void OnCompositeSymbolSetInstalled(ISymbolService symbolService, List<SymbolSetProperties> symbolSets);

    /// <summary>
    /// Delegate raised when a symbol set has been installed.
    /// </summary>
    /// <param name="symbolService">the symbol service that generated the event</param>
    /// <param name="symbolSetProperties">the installed symbol set</param>
    public delegate void OnSymbolSetInstalled(ISymbolService symbolService, SymbolSetProperties symbolSetProperties);

    /// <summary>
    /// Delegate raised when a symbol set has been uninstalled.
    /// </summary>
    /// <param name="symbolService">the symbol service that generated the event</param>
    /// <param name="symbolSetProperties">the uninstalled symbol set</param>
    public delegate void OnSymbolSetUninstalled(ISymbolService symbolService, SymbolSetProperties symbolSetProperties);

    /// <summary>
    /// Delegate raised when a symbol set update has begun.
    /// </summary>
    /// <param name="symbolService">the symbol service that generated the event</param>
    /// <param name="symbolSetId">the identifier of the symbol set being updated</param>
    public delegate void OnSymbolSetUpdateBegan(ISymbolService symbolService, Guid symbolSetId);

    /// <summary>
    /// Delegate raised when the premium symbols status changes.
    /// </summary>
    /// <param name="associatedProduct">the product associated with the premium symbols</param>
    /// <param name="enabled">true if the premium symbols are enabled</param>
    public delegate void PremiumSymbolsStatusChanged(SnapProduct associatedProduct, bool enabled);
}
