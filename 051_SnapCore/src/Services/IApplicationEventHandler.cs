using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Told when the program becomes active or is about to go inactive (see IApplicationEventService).
    /// </summary>
    public interface IApplicationEventHandler
    {
        Task OnAppDidBecomeActive();

        Task OnAppWillResignActive();
    }
}
