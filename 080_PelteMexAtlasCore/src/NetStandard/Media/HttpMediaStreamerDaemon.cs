using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PelteMex.AtlasCore.NetStandard.Media
{
    /// <summary>
    /// A local HTTP server through which media is streamed to the app's players. It listens on a
    /// free port of the loopback address and answers "mediaFile/{name}" with the data MediaSource
    /// gives for the name; a name it gives none for is answered 404 Not Found.
    /// </summary>
    public class HttpMediaStreamerDaemon
    {
        private HttpListener _listener;

        /// <summary>
        /// The base URL, e.g. "http://127.0.0.1:50123/"; null until StartListening.
        /// </summary>
        public string ListeningURL { get; private set; }

        /// <summary>
        /// The data of the media file of the name; null when there is none.
        /// </summary>
        public Func<string, byte[]> MediaSource { get; set; }

        public void StartListening()
        {
            if (_listener != null)
                return;

            // A port the system reports free is taken for the listener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var url = "http://127.0.0.1:" + port + "/";
            _listener = new HttpListener();
            _listener.Prefixes.Add(url);
            _listener.Start();
            ListeningURL = url;

            Task.Run(Serve);
        }

        private async Task Serve()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (System.ObjectDisposedException)
                {
                    return;
                }

                const string mediaPath = "/mediaFile/";
                string path = context.Request.Url.AbsolutePath;
                byte[] data = path.StartsWith(mediaPath, StringComparison.Ordinal)
                    ? MediaSource?.Invoke(Uri.UnescapeDataString(path.Substring(mediaPath.Length)))
                    : null;
                if (data == null)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    context.Response.Close();
                    continue;
                }

                context.Response.ContentLength64 = data.Length;
                await context.Response.OutputStream.WriteAsync(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
