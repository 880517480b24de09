using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Snap.Core.Http
{
    /// <summary>
    /// Keeps one client and one upload client for the server chosen among <typeparamref name="TServer"/>
    /// values; they are built on first use and again after <see cref="SetServer"/> picks another server.
    /// </summary>
    public abstract class HttpClientProvider<TServer> : IHttpClientProvider
    {
        private readonly object _clientLock = new object();
        private readonly IReadOnlyDictionary<TServer, ServerInfo> _servers;
        private TServer _server;

        protected HttpClient _activeClient;
        protected HttpClient _uploadActiveClient;

        /// <param name="logger">Logger of the provider.</param>
        /// <param name="timeout">Timeout of the (non upload) clients, in milliseconds.</param>
        /// <param name="servers">The address of each server.</param>
        /// <param name="server">The server to start with.</param>
        protected HttpClientProvider(ILogger logger, int timeout, IReadOnlyDictionary<TServer, ServerInfo> servers, TServer server)
        {
            Logger = logger;
            Timeout = timeout;
            _servers = servers;
            _server = server;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected ILogger Logger { get; }

        /// <summary>
        /// Timeout of the clients, in milliseconds.
        /// </summary>
        protected int Timeout { get; }

        public ServerInfo ActiveServer
        {
            get
            {
                if (_servers.TryGetValue(_server, out var serverInfo))
                {
                    return serverInfo;
                }

                Logger?.LogError($"No address for server {_server}");
                return null;
            }
        }

        public HttpClient ActiveClient
        {
            get
            {
                lock (_clientLock)
                {
                    return _activeClient ?? (_activeClient = FactoryClient(false));
                }
            }
        }

        public HttpClient ActiveUploadClient
        {
            get
            {
                lock (_clientLock)
                {
                    return _uploadActiveClient ?? (_uploadActiveClient = FactoryClient(true));
                }
            }
        }

        /// <summary>
        /// Switches to another server; the clients of the old one are dropped.
        /// </summary>
        protected void SetServer(TServer server)
        {
            lock (_clientLock)
            {
                if (EqualityComparer<TServer>.Default.Equals(_server, server))
                {
                    return;
                }

                _server = server;
                _activeClient = null;
                _uploadActiveClient = null;
            }

            OnPropertyChanged(nameof(ActiveServer));
            OnPropertyChanged(nameof(ActiveClient));
            OnPropertyChanged(nameof(ActiveUploadClient));
        }

        protected abstract HttpClient FactoryClient(Uri baseAddress, TimeSpan timeout);

        /// <summary>
        /// Builds a client for the active server. Upload clients get no timeout, so long transfers
        /// are not cut off.
        /// </summary>
        protected virtual HttpClient FactoryClient(bool isUploadClient)
        {
            var server = ActiveServer;
            var uriBuilder = new UriBuilder(server.Scheme, server.Host, server.Port, server.Path);
            return FactoryClient(uriBuilder.Uri, isUploadClient ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(Timeout));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_clientLock)
                {
                    _activeClient?.Dispose();
                    _activeClient = null;
                    _uploadActiveClient?.Dispose();
                    _uploadActiveClient = null;
                }
            }
        }
    }
}
