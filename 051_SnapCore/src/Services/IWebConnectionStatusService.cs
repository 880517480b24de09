using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Callback signature for the IWebConnectionStatusService.StatusChanged event.
    /// </summary>
    /// <param name="sender">the service that generated the event.</param>
    /// <param name="webConnectionAvailable">true if the web connection is available.</param>
    public delegate void OnWebConnectionStatusChanged(IWebConnectionStatusService sender, bool webConnectionAvailable);

    /// <summary>
    /// Reports whether we've got a connection to a particular host.
    /// Reports <code>OnWebConnectionStatusChanged</code> events when the status of the connection
    /// changes.
    /// </summary>
    public interface IWebConnectionStatusService : IDisposable
    {
        /// <summary>
        /// Event that's raised when the connection status changes.
        /// </summary>
        event OnWebConnectionStatusChanged StatusChanged;

        /// <summary>
        /// Determines whether the host is reachable on the network and is answering ping requests.
        /// </summary>
        /// <param name="host">The host to receive the ping request.</param>
        /// <param name="timeoutMilliseconds">the timeout</param>
        /// <param name="ct">optional cancellation token</param>
        /// <returns>True if it is reachable.</returns>
        Task<bool> CanReachHost(string host, int timeoutMilliseconds, CancellationToken? ct = null);

        /// <summary>
        /// returns true if the web connection is available
        /// </summary>
        /// <returns></returns>
        bool IsWebConnectionAvailable();
    }
}
