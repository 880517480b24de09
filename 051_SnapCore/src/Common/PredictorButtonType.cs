namespace Snap.Core.Common;

/// <summary>
/// Only Normal shows a word. NextPredictions and PrevPredictions only move between batches of
/// predicted words.
/// </summary>
public enum PredictorButtonType
{
    /// <summary>
    /// The button that displays suggested words and speaks the equivalent,
    /// or opens the add new word window when the NoWordsToLearnLabel is shown.
    /// </summary>
    Normal,
    /// <summary>
    /// The '&gt;' predictor button, that shows the next batch of predicted words
    /// </summary>
    NextPredictions,
    /// <summary>
    /// The '&lt;' predictor button, that shows the previous batch of predicted words
    /// </summary>
    PrevPredictions
}
