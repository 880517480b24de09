using Briteza.SymbolColoring;
using Briteza.SymbolColoring.Interfaces;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.Common
{
    /// <summary>
    /// Helper class, used to centralize the definition of AutoDiversity coloring.
    /// </summary>
    public static class AutoDiversity
    {
        /// <summary>
        /// Gets the color that is used to indicated Auto Diversity.
        /// </summary>
        /// <remarks>
        /// We only want to have a single instance of this Color value. Accessing
        /// this field for the instance is the preferred way to indicate auto
        /// diversity conditions. In this manner it becomes easier to determine
        /// conditions where auto diversity is to be used and to perform the correct
        /// operations at those conditions.
        /// </remarks>
        public static readonly SymbolColor AutoDiverseSymbolColor = Briteza.SymbolColoring.AutoDiversity.AutoDiverseSymbolColor;

        public static bool IsAutoDiverseColor(SymbolColor? value) => Briteza.SymbolColoring.AutoDiversity.IsAutoDiverseColor(value);

        /// <summary>
        /// Gets the set of symbol colors for the given page set, halting auto-diversity symbol bundles as required.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <returns>A collection of symbol colors, or null if auto-diversity is to be ignored for this page set.</returns>
        public static ISymbolPersonColors GetSymbolColorsForPageSet(IPageSetDescriptor descriptor)
        {
            // A null descriptor passes a null identifier to the service.
            var pageSetInfo = CoreIoc.Provider.Resolve<IBundledPageSetService>()
                                    .GetBundledPageSet(descriptor?.ContentIdentifier);

            // A null Metadata skips both exclusions, so the page set gets the auto-diverse
            // colours.
            if (pageSetInfo.Metadata?.SymbolType == Services.Impl.PageSetSymbolType.METACOM)
            {
                // Symbol colors are not changed for pagesets based on the METACOM symbol set
                return null;
            }

            if (pageSetInfo.Metadata?.Category == Services.Impl.PageSetCategory.PODD)
            {
                // Auto diversity colors are not applied to PoDD entries
                return null;
            }

            // The same shared instance is returned to every caller.
            return AutoDiverseSymbolColors;
        }

        /// <summary>
        /// Every person slot holds the marker colour. This must stay below AutoDiverseSymbolColor:
        /// static fields initialize in text order, and moving it above would capture an unset
        /// colour.
        /// </summary>
        private static readonly ISymbolPersonColors AutoDiverseSymbolColors = new SymbolPersonColors(
                AutoDiverseSymbolColor,
                AutoDiverseSymbolColor,
                AutoDiverseSymbolColor,
                AutoDiverseSymbolColor,
                AutoDiverseSymbolColor);
    }
}
