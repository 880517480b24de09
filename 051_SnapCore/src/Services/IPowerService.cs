using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Controls the system power states and exposes a delegate for getting permission to execute power actions.
    /// </summary>
    public interface IPowerService
    {
        /// <summary>
        /// Provides the interface that will determine if the user can perform a power action such as shutdown, restart, or sleep
        /// </summary>
        IPowerUiDelegate Delegate { get; set; }

        /// <summary>
        /// Requests that the computer shuts down entirely, completely powering the device down.
        /// </summary>
        /// <returns></returns>
        Task RequestShutdown();

        /// <summary>
        /// Requests that the computer shuts itself down and then immediately starts back up.
        /// </summary>
        /// <returns></returns>
        Task RequestRestart();

        /// <summary>
        /// Requests that the computer go into sleep mode where most power is cut except that the memory stays on
        /// in order to allow the device to wake quickly. This can be used to conserve power during longer periods
        /// than hibernating.
        /// </summary>
        /// <returns></returns>
        Task RequestSleep();
    }
}
