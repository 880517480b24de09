using PelteMex.Prediction;

namespace PelteMex.Atom
{
    /// <summary>
    /// The word prediction of the app. The host sets the engine that makes the predictions.
    /// </summary>
    public class Predictor
    {
        public IPredictionService PredictionEngine { get; set; }
    }
}
