namespace PelteMex.Prediction
{
    /// <summary>
    /// One entry of a Best list: an ID (an item's, or a tag permutation's), the item when there is
    /// one, and its probability.
    /// </summary>
    public class BestEntry
    {
        public int ID { get; set; }
        public LexItem Item { get; set; }
        public double Probability { get; set; }
    }
}
