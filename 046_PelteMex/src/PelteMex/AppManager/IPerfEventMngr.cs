using PelteMex.AtlasCore.Services.Logging.Perf;

namespace PelteMex.AppManager
{
    /// <summary>
    /// Hands the app's performance events to the handlers added to it.
    /// </summary>
    public interface IPerfEventMngr
    {
        void AddHandler(IPerfEventHandler handler);
    }
}
