namespace PelteMex.Atom
{
    /// <summary>
    /// How a symbol and its label share a button: merged (the label over the symbol) or the symbol
    /// centred.
    /// </summary>
    public enum SmartSymLayout
    {
        Merge,
        Centered
    }
}
