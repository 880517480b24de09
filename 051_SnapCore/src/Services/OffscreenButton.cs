namespace Snap.Core.Services
{
    /// <summary>
    /// The hardware buttons that sit outside the screen.
    /// </summary>
    public enum OffscreenButton
    {
        /// <summary>
        /// Numbered from zero; renumbering changes the meaning of any stored value.
        /// </summary>
        Command1 = 0,
        Command2 = 1,
        VolumeDown = 2,
        VolumeUp = 3,
        Menu = 4,
        Square = 5,
        Triangle = 6,
    }
}
