/*
 * Locks or unlocks a hardware device so that it follows the app's activation state. The
 * constructor picks an adapter from the detected hardware type. When one exists, it registers for
 * application events and at once applies the lock state that matches whether the app is active.
 * Activation then calls EnableLock(true) and resignation calls EnableLock(false). Each adapter
 * turns these into initialize and uninitialize calls on a service resolved lazily from CoreIoc,
 * and the Locked event reports the requested state afterwards.
 */
using System;
using Snap.Core.Services;
using Briteza.HardwareInfo;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.Common
{
    public class HardwareLock: IApplicationEventHandler, IDisposable
    {
        /// <summary>
        /// The argument is the requested lock state, and the event is raised even when the adapter
        /// call threw.
        /// </summary>
        public event EventHandler<bool> Locked;

        private readonly ILogger _logger;
        private readonly IApplicationEventService _applicationEventService;
        private readonly IHardwareLockAdapter _lockAdapter;


        public HardwareLock(
            ILogger<HardwareLock> logger,
            IApplicationEventService applicationEventService,
            IHardwareInfoProvider hardwareInfoProvider)
        {
            _logger = logger;
            _applicationEventService = applicationEventService;

            var hardwareType = hardwareInfoProvider.GetHardwareInfo().HardwareType;
            // Null for hardware types without an adapter; then nothing is registered and every
            // EnableLock call returns at once.
            _lockAdapter = FactoryAdapter(hardwareType);
            if (_lockAdapter != null)
            {
                _applicationEventService.RegisterApplicationEventHandler(this);
                // Runs without being awaited, with the logger handed to FireAndForget, so the
                // constructor returns before the first lock or unlock finishes.
                EnableLock(_applicationEventService.Active).FireAndForget(_logger);
            }
        }

        public void Dispose()
        {
            // Mirrors the constructor, which registers only when an adapter exists.
            if (_lockAdapter != null)
            {
                _applicationEventService.UnRegisterApplicationEventHandler(this);
            }
        }

        Task IApplicationEventHandler.OnAppDidBecomeActive()
        {
            return EnableLock(true);
        }

        Task IApplicationEventHandler.OnAppWillResignActive()
        {
            return EnableLock(false);
        }

        private async Task EnableLock(bool enable)
        {
            if (_lockAdapter == null)
            {
                return;
            }

            // The delay applies to both lock and unlock calls on this hardware.
            if (_lockAdapter.Hardware == HardwareType.I110SecondGeneration)
            {
                //Without the delay, the app unable to restart after exiting for the first time.
                await Task.Delay(500);
            }

            try
            {
                if (enable)
                {
                    await _lockAdapter.Lock();
                }
                else
                {
                    await _lockAdapter.Unlock();
                }
            }
            catch(Exception ex)
            {
                // Failures are logged rather than rethrown, so the returned task completes
                // normally for the application event service.
                _logger.LogError(ex, $"Exception thrown attempting to enable the underlying hardware lock: HardwareType = {_lockAdapter.Hardware}, attempted lock state: {enable}");
            }

            // Reports the requested state, not one confirmed by the device.
            Locked?.Invoke(this, enable);
        }

        private IHardwareLockAdapter FactoryAdapter(HardwareType hardwareType)
        {
            switch (hardwareType)
            {
                case HardwareType.GibbonGazeSdk:
                case HardwareType.GibbonGazeAccessories:
                case HardwareType.TobiiLicensing:
                case HardwareType.TobiiLicensingFromTdMail:
                    // Four hardware types share this adapter, which stores the type so the error
                    // log can name it.
                    return new GibbonGazeLockAdapter { Hardware = hardwareType };
                case HardwareType.I110SecondGeneration:
                    return new I110LockAdapter();
                default:
                    return null;
            }
        }

        private interface IHardwareLockAdapter
        {
            HardwareType Hardware { get; }
            Task Lock();
            Task Unlock();

        }

        private class GibbonGazeLockAdapter: IHardwareLockAdapter
        {
            private ISnapGibbonGazeAsync _gibbonGaze;
            /// <summary>
            /// Resolved on first use rather than at construction, so the service is not requested
            /// until Lock or Unlock runs.
            /// </summary>
            private ISnapGibbonGazeAsync GibbonGaze => _gibbonGaze ?? (_gibbonGaze = CoreIoc.Provider.Resolve<ISnapGibbonGazeAsync>());

            public HardwareType Hardware { get; set; }

            public Task Lock()
            {
                return GibbonGaze.InitializeAsync();
            }

            public Task Unlock()
            {
                return GibbonGaze.UninitializeAsync();
            }
        }

        private class I110LockAdapter : IHardwareLockAdapter
        {
            private ISnapI110SecondGenerationAsync _i110SecondGeneration;
            private ISnapI110SecondGenerationAsync I110SecondGeneration => _i110SecondGeneration ?? (_i110SecondGeneration = CoreIoc.Provider.Resolve<ISnapI110SecondGenerationAsync>());

            /// <summary>
            /// Fixed, matching the one type that FactoryAdapter maps to this adapter.
            /// </summary>
            public HardwareType Hardware { get; } = HardwareType.I110SecondGeneration;

            public Task Lock()
            {
                return I110SecondGeneration.InitializeAsync();
            }

            public Task Unlock()
            {
                return I110SecondGeneration.UninitializeAsync();
            }
        }
    }
}
