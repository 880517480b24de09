namespace PelteMex.Rubicon.CommandSystem
{
    /// <summary>
    /// How a main window host gets the answer of a dialog it shows. No caller names a mode, so it
    /// holds none; hosts keep the default value.
    /// </summary>
    public enum MainWindowDialogRetrievalMode
    {
    }
}
