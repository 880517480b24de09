namespace PelteMex.Rubicon.Input
{
    /// <summary>
    /// Asks the host to toggle its scan menu with the buttons named, its top left corner at the
    /// position given.
    /// </summary>
    public delegate void ShowScanMenuHandler(bool showBack, bool showReset, bool showCancel, int xPos, int yPos);
}
