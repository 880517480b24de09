namespace PelteMex.Interfaces
{
    /// <summary>
    /// The button a message box was closed with.
    /// </summary>
    public enum DialogReturn
    {
        None,
        OK,
        Yes,
        No,
        Cancel
    }
}
