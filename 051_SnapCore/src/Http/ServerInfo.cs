namespace Snap.Core.Http
{
    /// <summary>
    /// Scheme, host and port of a server the HTTP clients are built for.
    /// </summary>
    public class ServerInfo
    {
        public ServerInfo(string scheme, string host, int port, string path = "/")
        {
            Scheme = scheme;
            Host = host;
            Port = port;
            Path = path;
        }

        public string Scheme { get; }

        public string Host { get; }

        public int Port { get; }

        public string Path { get; }

        public override string ToString()
        {
            return $"{Scheme}://{Host}:{Port}{Path}";
        }
    }
}
