namespace PelteMex.Atom
{
    /// <summary>
    /// The direction a label grows in to fit its text: not at all, or sideways.
    /// </summary>
    public enum AutogrowLabel
    {
        None,
        Horizontal
    }
}
