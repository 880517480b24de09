/*
 * Runs app update checks through the WinUiAppInstallerUpdateService base, giving it one provider
 * that fetches the installer URI from SnapApplication and another that reads the effective battery
 * level. A timer repeats the check, and when a check reports an update it sets the update dialog
 * flag on the shared SnapViewModel. Version approval runs a device check before the base rule.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Content;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public sealed class SnapWinUiAppInstallerUpdateService : WinUiAppInstallerUpdateService
    {
        /// <summary>
        /// 1000 * 60 * 60 * 8 = 28,800,000 ms, which is eight hours. It is used as both the first
        /// delay and the period, so the first timed check comes eight hours after construction, not
        /// at startup.
        /// </summary>
        private const int UpdateRecheckIntervalMs = 1000 * 60 * 60 * 8;

        private readonly ILogger _logger;
        private readonly Lazy<SnapViewModel> _snapViewModel;
        private readonly Timer _updateTimer;

        public SnapWinUiAppInstallerUpdateService(
            ILogger<SnapWinUiAppInstallerUpdateService> logger,
            SnapApplication snapApplication,
            Briteza.Device.Battery.IBatteryStateProvider batteryStateProvider)
            : base(
                logger,
                async () =>
                {
                    return (await snapApplication.GetStaticUri(Snap.Core.Common.SnapStaticUri.TdAppInstaller)).Uri;
                },
                () => BritezaDeviceHelper.GetEffectiveBatteryLevel(batteryStateProvider))
        {
            _logger = logger;
            _snapViewModel = new Lazy<SnapViewModel>(() => CoreIoc.Provider.Resolve<SnapViewModel>());

            _updateTimer = new Timer(
                OnUpdateRecheckTimerTick,
                null,
                UpdateRecheckIntervalMs,
                UpdateRecheckIntervalMs);
        }

        public void Dispose()
        {
            _updateTimer?.Dispose();
        }

        protected override bool CanUpdateToVersion(Version updateVersion)
        {
            if (BritezaDeviceHelper.CanUpdateDevice(updateVersion) == false)
            {
                return false;
            }

            return base.CanUpdateToVersion(updateVersion);
        }

        /// <summary>
        /// This is async void, so an exception escaping here would reach no caller; the catch logs
        /// it instead. The dialog flag is only ever set to true here, never cleared.
        /// </summary>
        private async void OnUpdateRecheckTimerTick(object state)
        {
            try
            {
                var isUpdateAvailable = await IsUpdateAvailableAsync();
                if (isUpdateAvailable)
                {
                    _snapViewModel.Value.ShowUpdateAvailableDialog = true;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error during app update timer check");
            }
        }
    }
}
