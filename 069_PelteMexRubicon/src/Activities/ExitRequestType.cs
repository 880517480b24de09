namespace PelteMex.Rubicon.Activities
{
    /// <summary>
    /// What the app is asked to leave: the app without asking (Exit), the app if the user agrees
    /// (TryExit), or run mode (TryExitRun).
    /// </summary>
    public enum ExitRequestType
    {
        Exit,
        TryExit,
        TryExitRun
    }
}
