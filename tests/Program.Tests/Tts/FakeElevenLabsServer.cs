using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Program.Tests.Tts
{
    /// <summary>
    /// A local HTTP server on 127.0.0.1 standing for the ElevenLabs service. Each request is
    /// recorded and answered by the test's handler with (status, body).
    /// </summary>
    internal sealed class FakeElevenLabsServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string, (int status, string body)> _handler;

        public FakeElevenLabsServer(Func<HttpListenerRequest, string, (int status, string body)> handler)
        {
            _handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public int Port { get; }

        /// <summary>
        /// Path and query, body and xi-api-key header of each request, in arrival order.
        /// </summary>
        public ConcurrentQueue<(string pathAndQuery, string body, string apiKey)> Requests { get; } = new ConcurrentQueue<(string, string, string)>();

        /// <summary>
        /// An HttpClient for the code under test: its requests keep their path and query but go to
        /// this server instead of the host they name.
        /// </summary>
        public HttpClient CreateClient(Uri baseAddress = null)
        {
            return new HttpClient(new LoopbackHandler(Port)) { BaseAddress = baseAddress };
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = await reader.ReadToEndAsync();
                }
                Requests.Enqueue((context.Request.Url.PathAndQuery, body, context.Request.Headers["xi-api-key"]));
                var (status, responseBody) = _handler(context.Request, body);
                context.Response.StatusCode = status;
                var bytes = System.Text.Encoding.UTF8.GetBytes(responseBody ?? string.Empty);
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private sealed class LoopbackHandler : DelegatingHandler
        {
            private readonly int _port;

            public LoopbackHandler(int port)
                : base(new HttpClientHandler { UseProxy = false })
            {
                _port = port;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = "http", Host = "127.0.0.1", Port = _port }.Uri;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
