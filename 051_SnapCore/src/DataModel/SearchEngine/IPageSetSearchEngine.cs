/*
 * Defines button search over an IPageSet: it finds shortest button paths by label, holds a current
 * SearchResult that can be seeded or cleared, and tracks a settable highlighted button id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Snap.Core.EntityModel;

namespace Snap.Core.DataModel.SearchEngine
{
    public interface IPageSetSearchEngine : IDisposable
    {
        bool AccessibleSearchForceEnabled { get; }

        int CurrentButtonHighlightId { get; set; }

        IPageSet PageSet { get; }

        ButtonSearchResult SearchResult { get; }

        void ClearSearchResult();

        void PostProcessButtonCommands(Button button);

        void PostProcessButtonCommands(int buttonId);

        void ResetIndex(bool clearSearchResult = true);

        void SeedSearch(ButtonSearchResult seedSearchResult);

        void SeedSearchFromButtonCommand(int initiatorId, ButtonSearchResult searchResult);

        /// <summary>
        /// startPageIds is a list of int ids, and filterExplicitSymbols and ct are optional,
        /// defaulting to false and CancellationToken.None.
        /// </summary>
        IEnumerable<ButtonSearchResult> ShortestButtonPathsByLabel(
            List<int> startPageIds,
            string labelQuery,
            bool searchFilterAllowDuplicateMatches,
            bool searchFilterShowHiddenPaths,
            bool filterExplicitSymbols = false,
            CancellationToken ct = default);
    }
}
