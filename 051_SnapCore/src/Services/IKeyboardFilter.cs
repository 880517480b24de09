namespace Snap.Core.Services
{
    /// <summary>
    /// Plugged in through IKeyboardService.KeyboardFilter, which is settable, so the filter can be
    /// replaced at run time.
    /// </summary>
    public interface IKeyboardFilter
    {
        /// <summary>
        /// Determines if the key should be handled
        /// </summary>
        bool CanHandleKeyEvent(IKeyEvent args);
        /// <summary>
        /// Determines whether the character should be handled
        /// </summary>
        bool CanHandleCharacterEvent(ICharacterEvent args);
    }
}
