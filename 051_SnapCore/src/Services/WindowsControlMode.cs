namespace Snap.Core.Services
{
    /// <summary>
    /// The mode used to control Windows.
    /// </summary>
    public enum WindowsControlMode
    {
        /// <summary>
        /// Invalid is -1, so the zero default is MouseEmulation, not Invalid.
        /// </summary>
        Invalid = -1,
        MouseEmulation = 0,
        GazeSelection = 1
    }
}
