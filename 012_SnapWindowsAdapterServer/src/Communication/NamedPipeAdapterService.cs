/*
 * Wires an AdapterService to a NamedPipeAdapterServer: the service answers pipe requests, and its
 * EventRaised notifications are broadcast to every connected client. The ServiceOpened events of
 * both components are re-raised as this object's single ServiceOpened, so a subscriber may be
 * notified once by each. Start brings the service up before the server begins accepting
 * connections.
 */
using System;
using System.IO.Pipes;
using Snap.Windows.Adapter.Contracts;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Snap.Windows.Adapter.Server.Service;

namespace Snap.Windows.Adapter.Server.Communication
{
    internal sealed class NamedPipeAdapterService : IDisposable
    {
        private readonly AdapterService _adapterService;
        private readonly NamedPipeAdapterServer _server;

        /// <summary>
        ///     Initializes a new instance of <seealso cref="NamedPipeAdapterService" />.
        /// </summary>
        public NamedPipeAdapterService()
        {
            _adapterService = new AdapterService();
            _server = new NamedPipeAdapterServer(_adapterService);

            _adapterService.ServiceOpened += OnServiceOpened;
            _adapterService.EventRaised += OnEventRaised;
            _server.ServiceOpened += OnServiceOpened;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The server is disposed before the service it forwards requests to.
            _server?.Dispose();
            _adapterService?.Dispose();
        }

        public event EventHandler<EventArgs> ServiceOpened;

        /// <summary>
        ///     Starts the adapter service and named pipe server.
        /// </summary>
        public void Start(AdapterHardwareType hardwareType)
        {
            _adapterService.Start(hardwareType);
            _server.Start();
        }

        private void OnServiceOpened(object sender, EventArgs e)
        {
            ServiceOpened?.Invoke(this, e);
        }

        private void OnEventRaised(string eventName, object data)
        {
            _server.SendEventToAllClients(eventName, data);
        }
    }
}
