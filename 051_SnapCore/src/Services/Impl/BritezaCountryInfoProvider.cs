/*
 * Looks up the current country from a static lookup URI and caches the last successful result. A
 * first lookup starts in the background when the provider is built. Another runs whenever the
 * network address changes while a web connection is available. GetCurrentCountryInfoAsync waits
 * for a lookup only when nothing is cached yet. A skipped, empty or failed lookup leaves any
 * earlier cached value in place.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Snap.Core.Common;
using Snap.Core.Http;
using Snap.Core.Utilities;

namespace Snap.Core.Services.Impl
{
    public class BritezaCountryInfoProvider : ICountryInfoProvider
    {
        private readonly ILogger _logger;
        private readonly IStaticUriHandler _staticUriHandler;
        private readonly Snap.Core.Services.IWebConnectionStatusService _webConnectionStatusService;
        private readonly IHttpClientProvider _httpClientProvider;
        /// <summary>
        /// Holds the last non-null deserialized response and stays null until a lookup succeeds.
        /// </summary>
        private CountryInfo _lastKnownCountryInfo;

        public BritezaCountryInfoProvider(
          ILogger<BritezaCountryInfoProvider> logger,
          IStaticUriHandler staticUriHandler,
          Snap.Core.Services.IWebConnectionStatusService webConnectionStatusService,
          IHttpClientProvider httpClientProvider)
        {
            _logger = logger;
            _staticUriHandler = staticUriHandler;
            _webConnectionStatusService = webConnectionStatusService;
            _httpClientProvider = httpClientProvider;

            // The first lookup is not awaited, so a caller may arrive before it finishes; its
            // exceptions are passed to FireAndForget with the logger.
            RefreshCountryInfoAsync().FireAndForget(_logger);
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        }

        public async Task<CountryInfo> GetCurrentCountryInfoAsync()
        {
            // If the machine is offline or the URI is blank, the refresh returns without setting
            // the cache, so this can still return null.
            if (_lastKnownCountryInfo == null)
                await RefreshCountryInfoAsync();

            return _lastKnownCountryInfo;
        }

        private async Task RefreshCountryInfoAsync()
        {
            // Skipping the request offline avoids an HTTP failure; the cache keeps its old value.
            if (!_webConnectionStatusService.IsWebConnectionAvailable())
            {
                return;
            }

            var countryCheckUri = await _staticUriHandler.GetStaticUri(SnapStaticUri.GetCurrentCountry);
            if (string.IsNullOrWhiteSpace(countryCheckUri?.UriString))
                return;

            // Network or JSON errors are not caught here, so they reach whoever awaits the
            // refresh.
            var jsonResult = JsonConvert.DeserializeObject<CountryInfo>(await _httpClientProvider.ActiveClient.GetStringAsync(countryCheckUri.UriString));

            if (jsonResult != null)
                _lastKnownCountryInfo = jsonResult;
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            if (_webConnectionStatusService.IsWebConnectionAvailable())
                RefreshCountryInfoAsync().FireAndForget(_logger);
        }
    }
}
