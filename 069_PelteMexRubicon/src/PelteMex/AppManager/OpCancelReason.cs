namespace PelteMex.AppManager
{
    /// <summary>
    /// Why DesignMode cancels the running op.
    /// </summary>
    public enum OpCancelReason
    {
        ToolChange,
        ModeChanged,
        PageChanged,
        EscapePressed,
        NewOpSpawned
    }
}
