namespace Snap.Core.Services
{
    /// <summary>
    /// Tracks whether the program is active and tells the registered handlers when that changes.
    /// </summary>
    public interface IApplicationEventService
    {
        bool Active { get; }

        void RegisterApplicationEventHandler(IApplicationEventHandler applicationEventHandler);

        void UnRegisterApplicationEventHandler(IApplicationEventHandler applicationEventHandler);
    }
}
