namespace PelteMex.AppManager
{
    /// <summary>
    /// Which part of the status bar a status text goes to.
    /// </summary>
    public enum StatusTextType
    {
        /// <summary>
        /// The help line telling what the current tool does.
        /// </summary>
        LongHelp,
        /// <summary>
        /// Position and size of the selection in the user's unit.
        /// </summary>
        Coordinates
    }
}
