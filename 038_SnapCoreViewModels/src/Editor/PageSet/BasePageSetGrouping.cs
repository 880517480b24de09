/*
 * Represents one group of page set items for a picker, keyed by a TKey that each subclass chooses.
 * The constructor copies the items into a list sorted by Title, and enumeration, PageSetOptions
 * and subclasses all share that one list. Subclasses set Key and the two text properties, and they
 * supply the culture and the Localize logic.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public abstract class BasePageSetGrouping<TKey> : IGrouping<TKey, NewPageSetItemInfo>, IBasePageSetGrouping, ILocalizable
    {
        protected readonly List<NewPageSetItemInfo> _pageSetItemInfos;
        
        protected BasePageSetGrouping(IEnumerable<NewPageSetItemInfo> items)
        {
            // Alphabetize pagesets inside groupings
            _pageSetItemInfos = items.OrderBy(x => x.Title).ToList();
        }

        /// <summary>
        /// Returns the backing list itself, not a copy, so items a subclass adds later also appear
        /// here.
        /// </summary>
        public IReadOnlyList<NewPageSetItemInfo> PageSetOptions => _pageSetItemInfos;

        public string GroupTitleText { get; protected set; }
        
        public string GroupDetailText { get; protected set; }


        //
        // IGrouping<TKey, NewPageSetItemInfo>
        //

        public TKey Key { get; protected set; }

        public IEnumerator<NewPageSetItemInfo> GetEnumerator()
        {
            return _pageSetItemInfos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        //
        // ILocalizable
        //

        public abstract CultureInfo CultureInfo { get; }

        public abstract void Localize();
    }
}
