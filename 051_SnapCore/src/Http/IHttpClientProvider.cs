using System;
using System.ComponentModel;
using System.Net.Http;

namespace Snap.Core.Http
{
    /// <summary>
    /// Gives the HTTP clients for the current server. When the server changes, new clients are
    /// built and PropertyChanged is raised for <see cref="ActiveClient"/>, so users rebuild their APIs.
    /// </summary>
    public interface IHttpClientProvider : INotifyPropertyChanged, IDisposable
    {
        HttpClient ActiveClient { get; }

        /// <summary>
        /// A client without a timeout, for long uploads.
        /// </summary>
        HttpClient ActiveUploadClient { get; }

        ServerInfo ActiveServer { get; }
    }
}
