namespace PelteMex.Atom
{
    /// <summary>
    /// How an atom may be dragged in use mode; None when it cannot be dragged.
    /// </summary>
    public enum DragType
    {
        None = 0,
        Move,
        Copy
    }
}
