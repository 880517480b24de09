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

        // The names the eye tracker's settings and the feedback page read for these methods.
        None = Invalid,
        SelectOnGaze = Switch,
        WellInside = Dwell,
        Leaving = Switch,
        Timer = Blink,
    }
}
