namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// The icon a message box shows.
    /// </summary>
    public enum MessageBoxIcon
    {
        None,
        Hand
    }
}
