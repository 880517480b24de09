namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// The buttons a message box offers.
    /// </summary>
    public enum MessageBoxButtons
    {
        OK,
        YesNoCancel
    }
}
