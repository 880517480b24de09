// Stand-in for the engine's word prediction data reader (Prediction.Data; its layout is not in the first commit): no prediction data.
using System;

namespace PelteMex.LWData
{
  /// <summary>
  /// Word prediction from the language's Prediction.Data file, whose layout is unknown: no file
  /// (a null path) gives no prediction data, an existing file cannot be read.
  /// </summary>
  public class PredictBoss
  {
    public void InitializeBasicPrediction(string predictionPath)
    {
      if (predictionPath != null)
        throw new NotSupportedException("The prediction file " + predictionPath + " cannot be read: its layout is unknown.");
    }
  }
}
