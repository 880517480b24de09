using System.Collections;
using System.Collections.Generic;

namespace PelteMex.Prediction
{
    /// <summary>
    /// A list of lexicon items with hit counts, kept in ID order, so that the words of a prefix
    /// range stand together. An item's share of the pile is its hit count over TotalHitCount.
    /// </summary>
    public class ListPile : IEnumerable<ListNode>
    {
        public List<ListNode> NodeList { get; } = new List<ListNode>();
        public int NodeCount { get { return NodeList.Count; } }
        public int TotalHitCount { get; private set; }

        public ListNode GetNodeAt(int index)
        {
            return NodeList[index];
        }

        /// <summary>
        /// The node of the item, or null when the pile does not hold it.
        /// </summary>
        public ListNode GetNode(LexItem item)
        {
            if (item == null)
            {
                return null;
            }
            int index = GetMinNodeIndex(item);
            if (index < NodeList.Count && NodeList[index].ID == item.ID)
            {
                return NodeList[index];
            }
            return null;
        }

        /// <summary>
        /// The index of the first node whose ID is not below the item's.
        /// </summary>
        public int GetMinNodeIndex(LexItem item)
        {
            int low = 0;
            int high = NodeList.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (NodeList[middle].ID < item.ID)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }
            return low;
        }

        /// <summary>
        /// Adds the hits to the item's node, making the node in ID order when the pile lacks it.
        /// </summary>
        public ListNode InsertNode(LexItem item, int hitCount)
        {
            int index = GetMinNodeIndex(item);
            ListNode node;
            if (index < NodeList.Count && NodeList[index].ID == item.ID)
            {
                node = NodeList[index];
                node.HitCount += hitCount;
            }
            else
            {
                node = new ListNode(item, hitCount);
                NodeList.Insert(index, node);
            }
            TotalHitCount += hitCount;
            return node;
        }

        /// <summary>
        /// The node's share of the pile; 0 for a missing node or an empty pile.
        /// </summary>
        public double GetProbability(ListNode node)
        {
            if (node == null || TotalHitCount == 0)
            {
                return 0;
            }
            return (double)node.HitCount / (double)TotalHitCount;
        }

        /// <summary>
        /// The hits of the nodes whose ID lies in [lowestIndex, highestIndex) and that the
        /// validator (when given) passes. useHitCount false counts those nodes instead (a plain
        /// reading of the flag, which is shown only as true).
        /// </summary>
        public int GetHitCount(int lowestIndex, int highestIndex, Validator validator, bool useHitCount)
        {
            int count = 0;
            double score = 0;
            foreach (ListNode node in NodeList)
            {
                if (node.ID < lowestIndex || node.ID >= highestIndex)
                {
                    continue;
                }
                if (validator != null && validator.IsValid(node.Item, ref score) == false)
                {
                    continue;
                }
                count += useHitCount ? node.HitCount : 1;
            }
            return count;
        }

        /// <summary>
        /// Puts each item of the pile into best with probability times its share of the pile,
        /// added to what best already holds for it when isAdditive is set. Returns how many items
        /// the pile holds, or with getMatchHitCount how many of them best took.
        /// </summary>
        public int GenerateSimpleList(Best best, bool getMatchHitCount, double probability, bool isAdditive)
        {
            int matchCount = 0;
            foreach (ListNode node in NodeList)
            {
                double itemProbability = probability * GetProbability(node);
                bool isTaken = isAdditive
                    ? best.InsertItemAdditively(node.Item, itemProbability)
                    : best.InsertItem(node.Item, itemProbability);
                if (isTaken)
                {
                    matchCount++;
                }
            }
            return getMatchHitCount ? matchCount : NodeList.Count;
        }

        public IEnumerator<ListNode> GetEnumerator()
        {
            return NodeList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
