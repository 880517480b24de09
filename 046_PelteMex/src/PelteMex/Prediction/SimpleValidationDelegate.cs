namespace PelteMex.Prediction
{
    /// <summary>
    /// Tells whether a predicted word may be offered.
    /// </summary>
    public delegate bool SimpleValidationDelegate(string word);
}
