namespace PelteMex.Rubicon.Rubicon
{
    /// <summary>
    /// Measures text in a font and finds where text must break to fit a width. The split methods
    /// give the index to break at, or -1 when there is none.
    /// </summary>
    public interface ITextMeasurementService
    {
        TextMeasurement MeasureText(TextMeasureRequest measureRequest);

        /// <summary>
        /// Breaks at white space.
        /// </summary>
        int SplitAt(TextSplitRequest splitRequest);

        /// <summary>
        /// Breaks at any character.
        /// </summary>
        int SplitAtExact(TextSplitRequest splitRequest);
    }
}
