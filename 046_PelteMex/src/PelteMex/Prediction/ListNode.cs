namespace PelteMex.Prediction
{
    /// <summary>
    /// One entry of a ListPile: a lexicon item with its hit count in that pile. In a class's child
    /// pile the node also holds the pile of the classes that follow the pair.
    /// </summary>
    public class ListNode
    {
        public LexItem Item { get; }
        public int ID { get { return Item.ID; } }
        public int HitCount { get; set; }
        public ListPile ChildPile { get; set; }

        public ListNode(LexItem item, int hitCount)
        {
            Item = item;
            HitCount = hitCount;
        }
    }
}
