/*
 * Reports whether Windows has an internet connection profile, raises an event when network status
 * changes, and probes a host with one HTTP GET. A nested static helper subscribes once to the
 * system event and re-raises it with the current state. Each instance forwards those events to its
 * StatusChanged subscribers until disposed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiWebConnectionStatusService : IWebConnectionStatusService, IDisposable
{
    /// <summary>
    /// Shared by all instances and created on first use by CanReachHost.
    /// </summary>
    private static HttpClient _httpClient;

    public WinUiWebConnectionStatusService()
    {
        // Accessing the static event runs the helper's static constructor first, which hooks the
        // system event.
        InternetTools.InternetConnectionChanged += OnConnectionStatusChangedWinUi;
    }

    private static HttpClient HttpClient => _httpClient ?? (_httpClient = new HttpClient());

    public void Dispose()
    {
        InternetTools.InternetConnectionChanged -= OnConnectionStatusChangedWinUi;
    }

    public event OnWebConnectionStatusChanged StatusChanged;

    public bool IsWebConnectionAvailable()
    {
        return InternetTools.IsConnected;
    }

    public async Task<bool> CanReachHost(string host,
        int timeoutMilliseconds,
        CancellationToken? ct = default)
    {
        var ctSafe = ct ?? CancellationToken.None;
        try
        {
            // UriBuilder assumes http when the string has no scheme, so a bare host name becomes
            // an http URI.
            var uri = new UriBuilder(host).Uri;
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            // Only the headers are awaited, so the body is not downloaded before the status is
            // checked.
            using var httpResponseMessage
                = await HttpClient.SendAsync(
                        httpRequestMessage,
                        HttpCompletionOption.ResponseHeadersRead,
                        ctSafe)
                   .ConfigureAwait(false);
            // Any status other than 200 or 206 is routed to the catch below.
            if (httpResponseMessage.StatusCode is not (HttpStatusCode.OK
                            or HttpStatusCode.PartialContent))
            {
                throw new InvalidDataException($"HTTP request failed: "
                  + $"{httpResponseMessage.ReasonPhrase}");
            }

            // Any successful answer, with or without a declared Content-Length, means reachable.
            return true;
        }
        catch (Exception)
        {
            // Any failure, including a bad URI, a network error or cancellation, yields false
            // rather than an exception.
            return false;
        }
    }

    private void OnConnectionStatusChangedWinUi(object sender,
        InternetConnectionChangedEventArgs args)
    {
        StatusChanged?.Invoke(this, args.IsConnected);
    }

    private static class InternetTools
    {
        static InternetTools()
        {
            // subscribe to network changes
            NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;
        }

        /// <summary>
        /// This checks only that a connection profile exists; it does not try to reach any host.
        /// </summary>
        public static bool IsConnected => NetworkInformation.GetInternetConnectionProfile() != null;


        public static event InternetConnectionChangedHandler InternetConnectionChanged;

        private static void NetworkInformation_NetworkStatusChanged(object sender)
        {
            var eventArgs = new InternetConnectionChangedEventArgs() { IsConnected = IsConnected };
            InternetConnectionChanged?.Invoke(null, eventArgs);
        }

        public delegate void InternetConnectionChangedHandler(object sender,
            InternetConnectionChangedEventArgs args);
    }

    public class InternetConnectionChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
