namespace Snap.Core
{
    /// <summary>
    /// The feedback drawn on the highlighted item while a gaze selection builds up.
    /// </summary>
    public enum SharpenType
    {
        None,
        ShrinkingDot,
        Clock,
        PulsatingDot
    }
}
