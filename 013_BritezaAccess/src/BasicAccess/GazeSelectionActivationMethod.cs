namespace Briteza.Access.BasicAccess
{
    public enum GazeSelectionActivationMethod
    {
        /// <summary>
        /// Invalid is -1, so a default (zero) value is Dwell, not Invalid.
        /// </summary>
        Invalid = -1,
        Dwell,
        Switch,
        Blink,
        None,
        SelectOnGaze,
        WellInside,
        Leaving,
        Timer,
    }
}
