namespace Snap.Core.Services
{
    /// <summary>
    /// The program as a platform application, which may be closed from inside.
    /// </summary>
    public interface IApplicationService
    {
        bool CanCloseApplcation { get; }

        void CloseApplication();
    }
}
