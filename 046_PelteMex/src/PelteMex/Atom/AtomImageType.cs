namespace PelteMex.Atom
{
    /// <summary>
    /// Which of an atom image's pictures is meant; Normal is the one shown by default.
    /// </summary>
    public enum AtomImageType
    {
        Normal
    }
}
