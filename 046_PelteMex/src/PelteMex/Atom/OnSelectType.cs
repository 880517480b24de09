namespace PelteMex.Atom
{
    /// <summary>
    /// The phase of a selection: a press (Down) and its release (Up), a cancelled one, or the start
    /// and end of a longer selection.
    /// </summary>
    public enum OnSelectType
    {
        Down,
        Up,
        Cancel,
        Started,
        Ended
    }
}
