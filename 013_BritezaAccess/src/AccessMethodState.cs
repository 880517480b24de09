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

        // The names other parts read for these states: the running ones (Started, and Paused,
        // where pause-accessible items and switches still work), the stopped and the unset one.
        LogOn = Started,
        Starting = Started,
        Initialized = Started,
        GazeRecognized = Started,
        Pointer = Started,
        Calibrating = Paused,
        ActivationRequested = Paused,
        Headtracker = Paused,
        EyeGestures = Paused,
        Disabled = Stopped,
        Unknown = None,
        Uninitialized = None,
    }
}
