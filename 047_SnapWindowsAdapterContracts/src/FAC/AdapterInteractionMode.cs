namespace Snap.Windows.Adapter.Contracts.FAC
{
    public enum AdapterInteractionMode
    {
        On,
        Off,
        Paused,
        /// <summary>
        /// Access is another name for On and compares equal to it.
        /// </summary>
        Access = On,
        // The eye tracker settings host's name for interaction on: gaze selects by itself.
        AutoSelect = On,
    }
}
