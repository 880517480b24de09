/*
 * Builds royalty event payloads from device and app details fixed at construction, signs each one
 * and POSTs it as JSON to the events endpoint of the chosen environment. Both report methods fill
 * a RoyaltyRegistryData and hand it to SendPostRequest, which adds X-Signature and X-Version
 * headers and sends it through one HttpClient. Every outcome becomes a bool: true only for a
 * success status code, false for an error status or any exception. The HttpClient and the SHA256
 * instance used for every signature live until Dispose releases them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Briteza.Shared.Common.Logging;
using Briteza.Shared.Common.Utilities;
using Briteza.Shared.RoyaltyRegistry.Models.Constants;
using Briteza.Shared.RoyaltyRegistry.Utils.Extensions;
using Briteza.Shared.RoyaltyRegistry.Models.WebClient.Data;

namespace Briteza.Shared.RoyaltyRegistry.Models.WebClient
{
    /// <summary>
    ///     Royalty events web client.
    /// </summary>
    internal class RoyaltyRegistryWebClient : DisposableBase
    {
        private const string ClassId = "RoyaltyRegistryWebClient";
        private readonly SHA256 _sha256;
        private readonly ILogger _logger;
        private readonly string _appBundle;
        private readonly HttpClient _httpClient;
        private readonly string _operatingSystem;
        private readonly string? _deviceIdentifier;
        private readonly string _appBundleVersion;
        private readonly string? _hardwareSerialNumber;
        private readonly TargetEnvironment _environment;

        internal RoyaltyRegistryWebClient(
            string appBundle, 
            string appBundleVersion,
            string? hardwareSerialNumber,
            string? deviceIdentifier,
            OperatingSystemType operatingSystem,
            TargetEnvironment environment,
            ILogger? logger)
        {
            _logger = logger;
            _environment = environment;
            _appBundle = appBundle;
            _appBundleVersion = appBundleVersion;
            _hardwareSerialNumber = hardwareSerialNumber;
            _deviceIdentifier = deviceIdentifier;
            // Stored in the registry's string form: OperatingSystemType.iOS becomes "ios", and
            // Android falls through to "unknown".
            _operatingSystem = OperatingSystemConstants.GetConstant(operatingSystem);
            // Relative endpoints such as "events" resolve against this base address, so each
            // environment posts to its own host.
            _httpClient = new HttpClient()
            {
                BaseAddress = new Uri(RoyaltyRegistryEndpoints.GetBaseAddress(environment))
            };
            _sha256 = SHA256.Create();
        }
        
        /// <summary>
        /// Invoked when a Neural voice is activated.
        /// </summary>
        /// <param name="modelName"></param>
        /// <param name="sdkVersion"></param>
        /// <returns></returns>
        internal async Task<bool> ReportMicrosoftNeuralVoiceActivation(string modelName, string sdkVersion)
        {
            _logger.TraceCallerData(ClassId, "");
            // With a non-empty hardware serial the event is Register, otherwise (device identifier
            // only) it is Refresh. The OS version and UI locale are read at call time, not at
            // construction.
            var payload = new RoyaltyRegistryData
            {
                Os = _operatingSystem,
                OsVersion = Environment.OSVersion.Version.ToString(),
                OsLocale = CultureInfo.CurrentUICulture.IetfLanguageTag,
                HardwareSerialNumber = _hardwareSerialNumber,
                DeviceIdentifier = _deviceIdentifier,
                AppBundle = _appBundle,
                AppBundleVersion = _appBundleVersion,
                Product = RoyaltyProductConstants.MicrosoftNeuralVoice,
                ProductVersion = sdkVersion,
                ProductVariant = modelName,
                EventType = string.IsNullOrEmpty(_hardwareSerialNumber) ? EventType.Refresh : EventType.Register
            };

            return await SendPostRequest(RoyaltyRegistryEndpoints.Event, payload).ConfigureAwait(false);
        }

        /// <summary>
        /// Invoked when join in is used during non-break time.
        /// </summary>
        internal async Task<bool> ReportJoinInExtendedUse()
        {
            _logger.TraceCallerData(ClassId, "");
            // Join-In reports always use Register with a fixed product version of "0.0"; no device
            // identifier or variant is set, so both are omitted from the JSON.
            var payload = new RoyaltyRegistryData
            {
                Os = _operatingSystem,
                OsVersion = Environment.OSVersion.Version.ToString(),
                OsLocale = CultureInfo.CurrentUICulture.IetfLanguageTag,
                HardwareSerialNumber = _hardwareSerialNumber,
                AppBundle = _appBundle,
                AppBundleVersion = _appBundleVersion,
                Product = RoyaltyProductConstants.DburJoinIn,
                EventType = EventType.Register,
                ProductVersion = "0.0"
            };

            return await SendPostRequest(RoyaltyRegistryEndpoints.Event, payload).ConfigureAwait(false);
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Catching all exceptions is okay for this use case because we don't want to crash the main application if reporting fails.")]
        private async Task<bool> SendPostRequest(string endpoint, RoyaltyRegistryData payload)
        {
            try
            {
                // The request is disposed when the method returns; JsonContent serializes the
                // payload under the names and ignore rules declared on RoyaltyRegistryData.
                using var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
                { 
                    Content = JsonContent.Create(payload)
                };
                
                request.Headers.Add("X-Signature", GenerateSignature(payload));
                request.Headers.Add("X-Version", "1.0");

                _logger.TraceCallerData(ClassId, $"Url=[{endpoint}], Request=[{request}]");
                var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                _logger.TraceCallerData(ClassId, $"Url=[{endpoint}], Response=[{response}]");

                // On an error status the body is read only to log it; a failure while reading is
                // logged separately, and false is still returned.
                if (!response.IsSuccessStatusCode)
                {
                    try
                    {
                        var error = await response.Content.ReadAsStringAsync();
                        _logger.ErrorCallerData(ClassId, $"Royalty Registry Service responded with {response.StatusCode} ({(int)response.StatusCode}): {error}.");
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorCallerData(ClassId, "Exception while trying to read error response from Royalty Registry Service.", ex);
                    }
                }
                
                return response.IsSuccessStatusCode;
            }
            // catch all exceptions to avoid crashing calling code
            catch (Exception ex)
            {
                // Network errors, cancellations and any other exception end here, so callers see
                // false instead of an exception.
                _logger.ErrorCallerData(ClassId, "Exception while sending PUT request to server", ex);
                return false;
            }
        }

        /// <summary>
        /// Signature is created by concatenating the following parameters together and taking the sha256 hash over the message:
        ///
        ///     yyyyMMddHHmmss in UTC + InternalKeyBasedOnEnv + HardwareSerialNumber + DeviceIdentifier + PlatformIdentifier + Product + ProductVersion + ProductVariant + AppBundle + AppBundleVersion
        /// </summary>
        /// <returns>Signature</returns>
        private string GenerateSignature(RoyaltyRegistryData payload)
        {
            var sb = new StringBuilder();
            // Timestamp first: 14 digits from year down to second, in UTC.
            sb.Append($"{DateTimeOffset.UtcNow:yyyyMMddHHmmss}");
            sb.Append(RoyaltyRegistryEndpoints.GetSecretKey(_environment));
            // A null field appends nothing, so an absent serial, device identifier, platform
            // identifier or variant drops out of the concatenated string.
            sb.Append(payload.HardwareSerialNumber);
            sb.Append(payload.DeviceIdentifier);
            sb.Append(payload.PlatformIdentifier);
            sb.Append(payload.Product);
            sb.Append(payload.ProductVersion);
            sb.Append(payload.ProductVariant);
            sb.Append(payload.AppBundle);
            sb.Append(payload.AppBundleVersion);
                
            var signature = sb.ToString();
            var hashByte = _sha256.ComputeHash(Encoding.UTF8.GetBytes(signature));

            // BitConverter gives dash-separated uppercase hex such as "0A-FF"; removing the dashes
            // yields "0AFF", so the 32-byte hash becomes 64 hex characters.
            return BitConverter.ToString(hashByte).Replace("-", "");
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            // When disposeManaged is false, only the base class runs; managed objects are released
            // only on explicit disposal.
            if (!disposeManaged)
            {
                return;
            }

            // Pending sends are cancelled before the client is disposed, so an in-flight
            // SendPostRequest ends in its catch and returns false.
            _httpClient?.CancelPendingRequests();
            _httpClient?.Dispose();
            _sha256?.Dispose();
        }
    }
}
