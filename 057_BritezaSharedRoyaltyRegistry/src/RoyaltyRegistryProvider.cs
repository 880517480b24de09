/*
 * Public entry point that checks the device identity, builds one RoyaltyRegistryWebClient and
 * forwards each report to it. Both report methods pass the web client's bool through unchanged and
 * add an info log only on success. Disposing the provider also disposes the web client and, with
 * it, its HttpClient.
 */
using System;
using System.Threading.Tasks;
using Briteza.Shared.Common.Logging;
using Briteza.Shared.Common.Utilities;
using Briteza.Shared.RoyaltyRegistry.Models;
using Briteza.Shared.RoyaltyRegistry.Models.WebClient;

namespace Briteza.Shared.RoyaltyRegistry
{
    /// <summary>
    ///     Provider used for all communication with Royalty Registry.
    /// </summary>
    public class RoyaltyRegistryProvider : DisposableBase, IRoyaltyRegistryProvider
    {
        private readonly ILogger _logger;
        private const string ClassId = "RoyaltyRegistryProvider";
        private readonly RoyaltyRegistryWebClient _royaltyRegistryWebClient;

        public RoyaltyRegistryProvider(
            string appBundle,
            string appBundleVersion,
            OperatingSystemType operatingSystem,
            string? hardwareSerialNumber = null,
            string? deviceIdentifier = null,
            ILogger? logger = null,
            TargetEnvironment targetEnvironment = TargetEnvironment.Production)
        {
            // Exactly one identity must be given; both blank or both non-blank throws. For
            // example, serial "ABC" with no device identifier passes and later yields Register
            // neural voice events, while a device identifier alone yields Refresh events.
            if (string.IsNullOrWhiteSpace(hardwareSerialNumber) && string.IsNullOrWhiteSpace(deviceIdentifier) ||
                !string.IsNullOrWhiteSpace(hardwareSerialNumber) && !string.IsNullOrWhiteSpace(deviceIdentifier))
            {
                throw new ArgumentException("You need to specify one of the hardwareSerialNumber or deviceIdentifier parameters.");
            }

            _logger = logger;
            _royaltyRegistryWebClient = new RoyaltyRegistryWebClient(
                appBundle,
                appBundleVersion,
                hardwareSerialNumber,
                deviceIdentifier,
                operatingSystem,
                targetEnvironment,
                logger);

            _logger.InfoCallerData(ClassId, $"Initialized Royalty Registry Provider against environment: {targetEnvironment}");
        }

        public async Task<bool> ReportMicrosoftNeuralVoiceActivation(string sdkVersion, string modelName)
        {
            // The argument order flips here: the interface takes sdkVersion first and the web
            // client takes modelName first, and each value reaches its matching payload field.
            var ret = await _royaltyRegistryWebClient
                .ReportMicrosoftNeuralVoiceActivation(modelName, sdkVersion)
                .ConfigureAwait(false);

            // Failures are already logged by the web client, so only success is logged here.
            if (ret)
            {
                _logger.InfoCallerData(ClassId, "Successfully reported Microsoft Neural Voice activation.");
            }

            return ret;
        }

        public async Task<bool> ReportJoinInExtendedUse()
        {
            var ret = await _royaltyRegistryWebClient
                .ReportJoinInExtendedUse()
                .ConfigureAwait(false);
            
            if (ret)
            {
                _logger.InfoCallerData(ClassId, "Successfully reported Join-In extended use.");
            }

            return ret;
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            if (!disposeManaged)
            {
                return;
            }

            // Runs only on explicit disposal and releases the web client's HttpClient and hash
            // instance.
            _royaltyRegistryWebClient?.Dispose();
        }
    }
}
