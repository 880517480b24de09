using System;
using System.Collections.Generic;

namespace PelteMex.Prediction
{
    /// <summary>
    /// The words or the classes (tags) the tagger works with; an item's ID is its place in
    /// ItemList, and items below ItemOffset are reserved. Words are added in ordinal text order,
    /// so that the words of a prefix are one ID range (the plainest form: how a lexicon is loaded
    /// is shown nowhere).
    /// </summary>
    public class Lexicon
    {
        private int _totalHitCount;

        public List<LexItem> ItemList { get; } = new List<LexItem>();
        public int ItemCount { get { return ItemList.Count; } }
        public int ItemOffset { get; set; }

        public LexItem AddItem(string text, int hitCount)
        {
            LexItem item = new LexItem(ItemList.Count, text, hitCount);
            ItemList.Add(item);
            _totalHitCount += hitCount;
            return item;
        }

        public LexItem GetItem(int id)
        {
            return ItemList[id];
        }

        /// <summary>
        /// The item's share of the lexicon's hits.
        /// </summary>
        public double GetProbability(LexItem item)
        {
            if (_totalHitCount == 0)
            {
                return 0;
            }
            return (double)item.HitCount / (double)_totalHitCount;
        }

        /// <summary>
        /// The word's share of the lexicon's hits as the tagger weighs it: a word never counted
        /// counts once, so that tagging it does not zero its path.
        /// </summary>
        public double GetTaggerProbability(LexItem item)
        {
            return (double)Math.Max(item.HitCount, 1) / (double)Math.Max(_totalHitCount, 1);
        }

        /// <summary>
        /// The range [lowestIndex, highestIndex) of the items that begin with the prefix; an empty
        /// range sits where the prefix would go.
        /// </summary>
        public void GetExtremes(string prefix, out int lowestIndex, out int highestIndex)
        {
            lowestIndex = FindFirst(ItemOffset, i => string.CompareOrdinal(ItemList[i].Text, prefix) >= 0);
            highestIndex = FindFirst(lowestIndex, i => !ItemList[i].Text.StartsWith(prefix, StringComparison.Ordinal));
        }

        /// <summary>
        /// The pile of the classes that follow the history items[0], items[1], ... (oldest first,
        /// ended by a null or the end of the array); null for no history or one never seen.
        /// </summary>
        public ListPile GetPile(LexItem[] items)
        {
            if (items == null || items.Length == 0 || items[0] == null)
            {
                return null;
            }
            return items[0].GetPile(items, 1);
        }

        /// <summary>
        /// Counts the hits of the last item after the ones before it (oldest first): a pair goes
        /// into the first item's ChildPile, a triple under the pair's node. Links still missing on
        /// the way are made without hits.
        /// </summary>
        public void AddSequence(LexItem[] items, int hitCount)
        {
            LexItem first = items[0];
            if (first.ChildPile == null)
            {
                first.ChildPile = new ListPile();
            }
            ListPile pile = first.ChildPile;
            for (int i = 1; i < items.Length; i++)
            {
                bool isLast = i == items.Length - 1;
                ListNode node = pile.InsertNode(items[i], isLast ? hitCount : 0);
                if (isLast)
                {
                    break;
                }
                if (node.ChildPile == null)
                {
                    node.ChildPile = new ListPile();
                }
                pile = node.ChildPile;
            }
        }

        private int FindFirst(int low, Func<int, bool> isPast)
        {
            int high = ItemList.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (isPast(middle))
                {
                    high = middle;
                }
                else
                {
                    low = middle + 1;
                }
            }
            return low;
        }
    }
}
