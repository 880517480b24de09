namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// The buttons of the host's scan menu.
    /// </summary>
    public enum ScanAction
    {
        Back,
        Reset,
        Cancel
    }
}
