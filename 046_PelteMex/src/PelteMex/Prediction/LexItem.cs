namespace PelteMex.Prediction
{
    /// <summary>
    /// A word or a class (tag) of a Lexicon, with its ID (its place in the lexicon) and hit count.
    /// A word's ConditionalPile lists the classes it was seen under, a class's the words seen under
    /// it; a class's ChildPile lists the classes that follow it.
    /// </summary>
    public class LexItem
    {
        public int ID { get; }
        public string Text { get; }
        public int HitCount { get; }
        /// <summary>
        /// A mark the tagger sets on a class while it works through it, and clears again.
        /// </summary>
        public int Data { get; set; }
        public ListPile ConditionalPile { get; set; }
        public ListPile ChildPile { get; set; }

        public LexItem(int id, string text, int hitCount)
        {
            ID = id;
            Text = text;
            HitCount = hitCount;
        }

        /// <summary>
        /// The pile of the classes that follow this item and then items[startIndex],
        /// items[startIndex + 1], ... up to the first null or the end of the array. Null when that
        /// history was never seen.
        /// </summary>
        public ListPile GetPile(LexItem[] items, int startIndex)
        {
            ListPile pile = ChildPile;
            for (int i = startIndex; pile != null && i < items.Length && items[i] != null; i++)
            {
                ListNode node = pile.GetNode(items[i]);
                pile = node?.ChildPile;
            }
            return pile;
        }
    }
}
