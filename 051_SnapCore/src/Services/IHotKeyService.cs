namespace Snap.Core.Services
{
    /// <summary>
    /// Passes intercepted hot keys to the handlers registered for them.
    /// </summary>
    public interface IHotKeyService
    {
        /// <summary>
        /// Registers the handler and returns it.
        /// </summary>
        IHotKeyHandler Register(IHotKeyHandler handler);

        void Unregister(IHotKeyHandler handler);
    }
}
