using System;
using System.Collections;
using System.Collections.Generic;

namespace PelteMex.Prediction
{
    /// <summary>
    /// The most probable entries, at most the size given, kept in descending probability (an
    /// entry goes after those of equal probability).
    /// </summary>
    public class Best : IEnumerable<BestEntry>
    {
        private readonly int _size;

        public List<BestEntry> EntryList { get; } = new List<BestEntry>();
        public int EntryCount { get { return EntryList.Count; } }

        public Best(int size)
        {
            _size = size;
        }

        public void Reset()
        {
            EntryList.Clear();
        }

        /// <summary>
        /// True when an entry of this probability would be kept.
        /// </summary>
        public bool IsViable(double probability)
        {
            return EntryList.Count < _size || probability > EntryList[EntryList.Count - 1].Probability;
        }

        public bool InsertID(int id, double probability)
        {
            return Insert(new BestEntry { ID = id, Probability = probability });
        }

        /// <summary>
        /// Returns whether the item was kept.
        /// </summary>
        public bool InsertItem(LexItem item, double probability)
        {
            return Insert(new BestEntry { ID = item.ID, Item = item, Probability = probability });
        }

        /// <summary>
        /// Adds the probability to the item's entry, or makes one. Returns whether the item is
        /// kept.
        /// </summary>
        public bool InsertItemAdditively(LexItem item, double probability)
        {
            int index = EntryList.FindIndex(e => e.Item == item);
            if (index < 0)
            {
                return InsertItem(item, probability);
            }
            BestEntry entry = EntryList[index];
            EntryList.RemoveAt(index);
            entry.Probability += probability;
            return Insert(entry);
        }

        /// <summary>
        /// The probability of the entry with this ID; 0 when there is none.
        /// </summary>
        public double GetProbability(int id)
        {
            BestEntry entry = EntryList.Find(e => e.ID == id);
            return entry == null ? 0 : entry.Probability;
        }

        /// <summary>
        /// Multiplies every probability by the factor.
        /// </summary>
        public void CorrectProbabilities(double factor)
        {
            foreach (BestEntry entry in EntryList)
            {
                entry.Probability *= factor;
            }
        }

        /// <summary>
        /// Turns entries that hold logOffset plus a log probability into probabilities that sum
        /// to 1 over the list.
        /// </summary>
        public void LogNormalize(double logOffset)
        {
            if (EntryList.Count == 0)
            {
                return;
            }
            // The first entry is the largest; scaling by it keeps exp from underflowing.
            double maximum = EntryList[0].Probability - logOffset;
            double sum = 0;
            foreach (BestEntry entry in EntryList)
            {
                entry.Probability = Math.Exp(entry.Probability - logOffset - maximum);
                sum += entry.Probability;
            }
            foreach (BestEntry entry in EntryList)
            {
                entry.Probability /= sum;
            }
        }

        private bool Insert(BestEntry entry)
        {
            if (IsViable(entry.Probability) == false)
            {
                return false;
            }
            int index = EntryList.Count;
            while (index > 0 && EntryList[index - 1].Probability < entry.Probability)
            {
                index--;
            }
            EntryList.Insert(index, entry);
            if (EntryList.Count > _size)
            {
                EntryList.RemoveAt(EntryList.Count - 1);
            }
            return true;
        }

        public IEnumerator<BestEntry> GetEnumerator()
        {
            return EntryList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
