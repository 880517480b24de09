namespace PelteMex.Prediction
{
    /// <summary>
    /// What one prediction asks of the tagger: Depth, the positions it predicts from (the words
    /// before plus the one predicted), and FinalBest, where the class predictions are merged.
    /// </summary>
    public class SingleModel
    {
        public int Depth { get; set; }
        public Best FinalBest { get; set; }
    }
}
