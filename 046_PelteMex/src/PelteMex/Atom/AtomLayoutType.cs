namespace PelteMex.Atom
{
    /// <summary>
    /// How a container lays out its children.
    /// </summary>
    public enum AtomLayoutType
    {
        /// <summary>
        /// The children stay where they are put.
        /// </summary>
        None,
        /// <summary>
        /// The tablet control lays its children out itself.
        /// </summary>
        TabletControl
    }
}
