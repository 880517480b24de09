namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Actual prints at size (and may overflow), Center centres the content, Fit scales it to the
    /// content area keeping its aspect ratio.
    /// </summary>
    public enum PrintPageScaling
    {
        Actual,
        Center,
        Fit
    }
}
