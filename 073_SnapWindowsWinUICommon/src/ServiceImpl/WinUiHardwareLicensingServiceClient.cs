/*
 * Reads which hardware features are licensed by querying a licensing service through a client
 * connection, and also reports whether that service is installed. The public
 * GetLicensedOptionsAsync first tries the newer service through TryGetServiceV2LicensedOptions.
 * That method connects via TryConnectToV2Service and probes ServiceVersion to tell the two service
 * versions apart. Only when the probe is unsupported does the lookup connect again through
 * TryGetServiceV1LicensedOptions and read the older options value. Each attempt opens and disposes
 * its own client and gets its own timeout. Any exception other than the unsupported-action probe
 * ends the whole lookup and yields the default options.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Services;
using TobiiPeltemex.HardwareLicensing.Client;
using TobiiPeltemex.HardwareLicensing.DataTypes;
using LicensingServiceClient = TobiiPeltemex.HardwareLicensing.Client.NetTcp.LicensingServiceClient;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    internal class WinUiHardwareLicensingServiceClient : IHardwareLicensingServiceClient
    {
        /// <summary>
        /// Resolved from the shared IoC provider when the instance is created, so the provider must
        /// be set up before this class is constructed.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiHardwareLicensingServiceClient>>();
        /// <summary>
        /// Applied separately to each connection attempt, so a lookup that falls back to the older
        /// service can take about twice this long.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public Task<bool> IsServiceInstalledAsync()
        {
            try
            {
                // A synchronous property read wrapped in an already completed task; any exception
                // from creating the client or reading the property is logged and reported as not
                // installed.
                using var client = new LicensingServiceClient();
                return Task.FromResult(client.ServiceIsInstalled);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to query licensed hardware options");
                return Task.FromResult(false);
            }
        }

        public async Task<SnapHardwareLicensedOptions> GetLicensedOptionsAsync()
        {
            try
            {
                var licensedOptions = await GetLicensedOptionsAsync(Timeout);
                // Explicit conversion from the service's option flags to the app's own type; on
                // any failure the catch below returns default, meaning no licensed options.
                return (SnapHardwareLicensedOptions)licensedOptions;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to query licensed hardware options");
                return default;
            }
        }

        private async Task<LicensedOptions2> GetLicensedOptionsAsync(TimeSpan timeout)
        {
            // Prefer the new LicensingService version (2), falling back to 
            // the old LicenseClient (1).
            var (success, serviceLicensedOptions) = await TryGetServiceV2LicensedOptions(timeout);
            if (success)
            {
                return serviceLicensedOptions;
            }

            (success, serviceLicensedOptions) = await TryGetServiceV1LicensedOptions(timeout);
            if (success)
            {
                return serviceLicensedOptions;
            }

            return default;
        }

        private static async Task<(bool success, LicensedOptions2 serviceLicensedOptions)> TryGetServiceV1LicensedOptions(TimeSpan timeout)
        {
            using var client = new LicensingServiceClient();
            var cts = new CancellationTokenSource(timeout);

            var connectionState = await Task.Run(() => client.TryConnect(cts.Token), cts.Token);
            if (connectionState != LicensingServiceState.Running)
            {
                // A service that is not running is reported as success with default options, so
                // the caller makes no further attempt.
                return (success: true, default);
            }

            // The older options value is converted through uint into the newer flags type.
            return (success: true, serviceLicensedOptions: (LicensedOptions2)(uint)client.LicensedOptions);
        }

        private async Task<(bool success, LicensedOptions2 serviceLicensedOptions)> TryGetServiceV2LicensedOptions(TimeSpan timeout)
        {
            using var client = new LicensingServiceClient();
            var (isConnected, isConnectionRejected) = await TryConnectToV2Service(client, timeout);
            if (isConnected)
            {
                if (isConnectionRejected)
                {
                    // isConnectionRejected is true here only when ServiceVersion could be read, so
                    // the newer LicensedOptions2 property is used.
                    return (success: true, serviceLicensedOptions: client.LicensedOptions2);
                }
                // Connected, but the version probe was unsupported: success false makes the caller
                // fall back to the older query.
                return (success: false, default);
            }

            // Not running: reported as success with default options, so no fallback attempt is
            // made.
            return (success: true, default);
        }

        private async Task<(bool isConnected, bool isConnectionRejected)> TryConnectToV2Service(LicensingServiceClient client, TimeSpan timeout)
        {
            var cts = new CancellationTokenSource(timeout);

            // The token limits TryConnect and also stops the work from starting if it is already
            // cancelled; a cancellation exception is not caught here and reaches the public
            // method's catch.
            var connectionState = await Task.Run(() => client.TryConnect(cts.Token), cts.Token);
            if (connectionState != LicensingServiceState.Running)
            {
                return (isConnected: false, isConnectionRejected: false);
            }

            // If this call succeeds, we're definitely talking to the new service, and can
            // proceed with checking the licensed options. If the old service accepts the
            // connection, this action won't be supported, and we fall back to the old
            // license client.
            try
            {
                var version = client.ServiceVersion;
                _logger.LogInformation($"Running Hardware Licensing Service v{version}");
                return (isConnected: true, isConnectionRejected: true);
            }
            catch (ActionNotSupportedException)
            {
                _logger.LogInformation($"Running Hardware Licensing Service v1");
                return (isConnected: true, isConnectionRejected: false);
            }
        }
    }
}
