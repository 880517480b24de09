/*
 * Creates HttpClient instances whose base address is the regional MixPanel API host, so requests
 * can use relative paths.
 */
using System;
using System.Net.Http;

namespace Snap.Core.MixPanel
{
    internal sealed class MixPanelHttpClientFactory : IMixPanelHttpClientFactory
    {
        private const string _apiBaseUrl = "https://api-eu.mixpanel.com";

        public HttpClient CreateClient() => new HttpClient { BaseAddress = new Uri(_apiBaseUrl) };
    }
}
