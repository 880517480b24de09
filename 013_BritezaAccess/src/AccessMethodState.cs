namespace Briteza.Access
{
    /// <summary>
    /// None is zero, so it is the default value before Start.
    /// </summary>
    public enum AccessMethodState
    {
        None,
        Started,
        Paused,
        Stopped,
        Disabled,
        Unknown,
        LogOn,
        Calibrating,
        Starting,
        GazeRecognized,
        ActivationRequested,
        Pointer,
        Headtracker,
        PausedIdle,
        EyeGestures,
        Initialized,
        Uninitialized,
    }
}
