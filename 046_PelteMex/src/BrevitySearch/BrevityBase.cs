using System;
using System.Collections.Generic;
using Brevity;
using Charity;

namespace BrevitySearch
{
    /// <summary>
    /// The engine's set-up. DataPath names the engine's data folder; its model is built from the
    /// Charity bosses. ConfigureSearchBoss applies the user's symbol preferences to a search boss,
    /// the way LanguageBoss sets up its own search.
    /// </summary>
    internal class BrevityBase
    {
        public string DataPath { get; }

        public BrevityBase(string dataPath)
        {
            DataPath = dataPath;
        }

        /// <summary>
        /// Rebuilds the static filter from empty: the enabled libraries (a library with children
        /// by family, else exactly), or the whole "Library" family when none is enabled, and the
        /// maturity tags asked for. Sets the family and tertiary orders.
        /// </summary>
        protected void ConfigureSearchBoss(Brevity.SearchBoss searchBoss, SymbolSearchPreferences preferences)
        {
            MediaFilter filter = searchBoss.StaticMediaFilter;
            filter.ClearAll();

            bool hasLibrary = false;
            foreach (string library in Split(preferences.LibraryInfo))
            {
                TagCore tagCore = TagBoss.Instance.GetTagCore("Library:" + library);
                if (tagCore == null)
                {
                    continue;
                }
                if (tagCore.HasChildren)
                {
                    filter.AddFamilyTag(tagCore);
                }
                else
                {
                    filter.AddExactTag(tagCore);
                }
                hasLibrary = true;
            }
            if (!hasLibrary)
            {
                filter.AddTag("Library", FilterTypeEnum.FamilyTag, FilterGrabEnum.New, Charity.TokenTypeEnum.Symbol, true, false);
            }
            if (preferences.IncludeExplicit)
            {
                filter.AddTag("Warning:Explicit", FilterTypeEnum.ExactTag, FilterGrabEnum.New, Charity.TokenTypeEnum.Symbol, true, false);
            }
            if (preferences.IncludeMature)
            {
                filter.AddTag("Warning:Mature", FilterTypeEnum.ExactTag, FilterGrabEnum.New, Charity.TokenTypeEnum.Sense, true, false);
            }

            searchBoss.FamilyList = Split(preferences.StyleInfo);
            searchBoss.TertiaryOrderList = Split(preferences.OrderInfo);
        }

        private static List<string> Split(string info)
        {
            if (string.IsNullOrEmpty(info))
            {
                return new List<string>();
            }
            return new List<string>(info.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
