namespace PelteMex.Atom
{
    /// <summary>
    /// Which part of an atom's transform changed, as told to its parents and the mode handlers:
    /// LocalChanged when its own position, size or scale changed.
    /// </summary>
    public enum AtomTransformType
    {
        LocalChanged
    }
}
