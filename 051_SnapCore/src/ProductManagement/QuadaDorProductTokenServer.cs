/*
 * Talks to a remote product-token service through a Refit-generated REST client. It can list a
 * product's tokens for a serial number, list only the perpetual ones, claim a token, and attach a
 * device with its accessories. The server class holds one API proxy built from the provider's
 * active HttpClient and rebuilds it whenever that client changes, so each call goes through the
 * most recently built proxy. Request bodies are shaped here: a one-key dictionary for claims and
 * the attach-body class for device attachment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;
using Snap.Core.Http;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;

namespace Snap.Core.ProductManagement
{
    /// <summary>
    /// Request body for device attachment. The JsonProperty names fix the JSON keys that are sent,
    /// so renaming a C# property does not change the wire format.
    /// </summary>
    public class QuadaDorProductDeviceAttachBody
    {
        [JsonConstructor]
        public QuadaDorProductDeviceAttachBody(string serialNumber, string legacySerialNumber, string deviceType,
            string deviceName, IEnumerable<HardwareAccessoryInfo> accessories)
        {
            SerialNumber = serialNumber;
            LegacySerialNumber = legacySerialNumber;
            DeviceType = deviceType;
            DeviceName = deviceName;
            Accessories = accessories;
        }

        [JsonProperty("SerialNumber")] public string SerialNumber { get; }

        [JsonProperty("LegacySerialNumber")] public string LegacySerialNumber { get; }

        [JsonProperty("DeviceType")] public string DeviceType { get; }

        [JsonProperty("DeviceName")] public string DeviceName { get; }

        [JsonProperty("Accessories")] public IEnumerable<HardwareAccessoryInfo> Accessories { get; }
    }

    public class QuadaDorProductTokenServer : IProductTokenServer
    {
        private readonly IHttpClientProvider _httpClientProvider;
        /// <summary>
        /// Replaced on every client change, so each interface method reads this field at call time
        /// rather than holding its own copy of the proxy.
        /// </summary>
        private IQuadaDorProductTokenApi _quadaDorProductApi;

        public QuadaDorProductTokenServer(IHttpClientProvider httpClientProvider)
        {
            _httpClientProvider = httpClientProvider;

            // Subscribes by the property name ActiveClient, so the proxy is rebuilt whenever the
            // provider reports that property changing.
            _httpClientProvider.SafeWeakSubscribe<HttpClient>(nameof(_httpClientProvider.ActiveClient),
                OnHttpClientChanged);
            // Builds the proxy once up front; without this the field would stay null until the
            // first change notification arrives.
            OnHttpClientChanged(null, null);
        }

        #region IProductTokenServer Interface

        public Task<IReadOnlyList<ProductToken>> GetProductTokensAsync(string product, string serialNumber,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return _quadaDorProductApi.GetProductTokensAsync(product, serialNumber, cancellationToken);
        }

        public Task<IReadOnlyList<ProductToken>> GetPerpetualProductTokensAsync(string product, string serialNumber,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return _quadaDorProductApi.GetPerpetualProductTokensAsync(product, serialNumber, cancellationToken);
        }

        public Task ClaimProductTokenAsync(string product, int tokenId, string serialNumber,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Serialized as a JSON object with the single key serialNumber; the product and token
            // ID travel separately as call arguments.
            var body = new Dictionary<string, object> {{"serialNumber", serialNumber}};
            return _quadaDorProductApi.ClaimProductTokenAsync(product, tokenId, body, cancellationToken);
        }

        public Task AttachDeviceAsync(string product, string serialNumber, string legacySerialNumber, string deviceType,
            string deviceName, IEnumerable<HardwareAccessoryInfo> accessories,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var body = new QuadaDorProductDeviceAttachBody(serialNumber, legacySerialNumber, deviceType, deviceName,
                accessories);
            return _quadaDorProductApi.AttachDeviceAsync(product, body, cancellationToken);
        }

        #endregion

        private void OnHttpClientChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var refitSettings = new RefitSettings(new NewtonsoftJsonContentSerializer());
            // Each rebuild uses the Newtonsoft serializer, which reads the JsonProperty and
            // JsonConstructor attributes placed on the request and token types.
            _quadaDorProductApi = RestService.For<IQuadaDorProductTokenApi>(_httpClientProvider.ActiveClient, refitSettings);
        }
    }
}
