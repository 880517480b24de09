namespace PelteMex.Atom
{
    /// <summary>
    /// Which text an atom's GetText gives.
    /// </summary>
    public enum GetTextType
    {
        All
    }
}
