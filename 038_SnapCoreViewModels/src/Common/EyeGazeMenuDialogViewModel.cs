using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;
using Briteza.Access;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// The view-model for the off-screen eye-gaze menu dialog
    /// </summary>
    public class EyeGazeMenuDialogViewModel : AccessibleDialogViewModelBase, IDisposable
    {
        /// <summary>
        /// Resolved when the fields are initialised, before the constructor body runs. Its only use
        /// is logging failures of the sleep request, which is not awaited.
        /// </summary>
        private readonly ILogger<EyeGazeMenuDialogViewModel> _logger = CoreIoc.Provider.Resolve<ILogger<EyeGazeMenuDialogViewModel>>();

        /// <summary>
        /// With no focus on play/pause, the dialog closes itself with Cancel after 2500 ms (2.5 s).
        /// </summary>
        private static readonly int AutoCloseMsec = 2500;
        private readonly UITimer _autoCloseTimer;

        private IEyeControlWrapper _eyeControlWrapper;
        private NativeAccessService _nativeEyeGazeService;
        private IUINotificationPublishingService _notificationService;
        private IPowerService _powerService;

        private bool _playPauseButtonVisible = true;
        private bool _nativeEyeGazeButtonVisible = true;
        private bool _sleepButtonVisible = true;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public EyeGazeMenuDialogViewModel(PageSetViewModel pageSetViewModel, System.Action<ModalResult> resultAction)
            : base(pageSetViewModel.PageSet, resultAction)
        {
            PageSetViewModel = pageSetViewModel;
            // Settings may be null along this chain. Each button's visibility then becomes false,
            // overriding the true field defaults.
            var settings = pageSetViewModel?.PageSet?.User?.Settings;
            var device = CoreIoc.Provider.Resolve<Briteza.Device.IDevice>();
            // Only Windows gets the computer-control icon for the native button; every other
            // platform gets the other icon.
            var isWindows = device.GetInfo().OperatingSystem == Briteza.Device.OperatingSystem.Windows;

            // Only play/pause uses the nested subclass, so only its highlight stops the auto-close
            // timer. Highlighting sleep or native access does not.
            PlayPauseButtonViewModel = new AccessiblePauseButtonViewModel(this);
            PlayPauseButtonViewModel.PageSet = PageSet;
            // The icon reflects the state at construction: pause when the access method is On,
            // play otherwise, including when AccessMethod is null.
            PlayPauseButtonViewModel.Image = _resourceService.GetImage(AccessMethod?.State == AccessMethodState.Started ? "AccessMethodPause.emf" : "AccessMethodPlay.emf");
            PlayPauseButtonViewModel.PlaySelectionFeedbackSound = true;

            PlayPauseButtonViewModel.SingleTappedCommand = new BritezaCommand(OnPlayPauseButtonSelected);
            PlayPauseButtonVisible = settings?.GazeSelectionOffscreenPause ?? false;

            NativeEyeGazeButtonViewModel = new AccessibilitySelectableViewModel();
            NativeEyeGazeButtonViewModel.PageSet = PageSet;
            NativeEyeGazeButtonViewModel.Image = _resourceService.GetImage(isWindows ? "computer_control_app_icon.png" : "ios_native_eyegaze.emf");
            NativeEyeGazeButtonViewModel.PlaySelectionFeedbackSound = true;

            NativeEyeGazeButtonViewModel.SingleTappedCommand = new BritezaCommand(OnNativeEyeGazeButtonSelected);
            NativeEyeGazeButtonVisible = settings?.GazeSelectionOffscreenNativeAccess ?? false;

            SleepButtonViewModel = new AccessibilitySelectableViewModel();
            SleepButtonViewModel.PageSet = PageSet;
            SleepButtonViewModel.Image = _resourceService.GetImage("sleep.emf");
            SleepButtonViewModel.PlaySelectionFeedbackSound = true;

            SleepButtonViewModel.SingleTappedCommand = new BritezaCommand(OnSleepButtonSelected);
            SleepButtonVisible = settings?.GazeSelectionOffscreenSleep ?? false;

            var mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
            _autoCloseTimer = new UITimer(mainThreadDispatcher);
            // The countdown starts as soon as the view-model is built, not when the dialog is
            // shown.
            _autoCloseTimer.Start(AutoCloseMsec, OnTimerTick);
        }

        private IPowerService PowerService
        {
            get
            {
                // The services below are resolved on first use, so one is only looked up if its
                // button is selected.
                return _powerService ?? (_powerService = CoreIoc.Provider.Resolve<IPowerService>());
            }
        }

        private NativeAccessService NativeEyeGazeService
        {
            get { return _nativeEyeGazeService ?? (_nativeEyeGazeService = CoreIoc.Provider.Resolve<NativeAccessService>()); }
        }

        private IEyeControlWrapper EyeControlWrapper
        {
            get { return _eyeControlWrapper ?? (_eyeControlWrapper = CoreIoc.Provider.Resolve<IEyeControlWrapper>()); }
        }

        private IUINotificationPublishingService NotificationService
        {
            get { return _notificationService ?? (_notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>()); }
        }

        /// <summary>
        /// Gets the page-set view-model.
        /// </summary>
        public PageSetViewModel PageSetViewModel { get; }

        /// <summary>
        /// Gets the background color for the dialog
        /// </summary>
        public BritezaColor BackgroundColor => BritezaColors.Silver;

        /// <summary>
        /// Gets the access-method
        /// </summary>
        public IAccessMethod AccessMethod => PageSet?.User.AccessMethod;

        /// <summary>
        /// Gets the play/pause button view model
        /// </summary>
        public AccessibilitySelectableViewModel PlayPauseButtonViewModel { get; }

        /// <summary>
        /// Gets the native eye-gaze button view model
        /// </summary>
        public AccessibilitySelectableViewModel NativeEyeGazeButtonViewModel { get; }

        /// <summary>
        /// Gets the sleep button view model
        /// </summary>
        public AccessibilitySelectableViewModel SleepButtonViewModel { get; }

        /// <summary>
        /// Gets/sets whether play/pause are visible
        /// </summary>
        public bool PlayPauseButtonVisible
        {
            get => _playPauseButtonVisible;
            private set
            {
                if (_playPauseButtonVisible == value)
                {
                    return;
                }

                _playPauseButtonVisible = value;

                RaisePropertyChanged(() => PlayPauseButtonVisible);
            }
        }

        /// <summary>
        /// Gets/sets whether native eye-gaze is visible
        /// </summary>
        public bool NativeEyeGazeButtonVisible
        {
            get => _nativeEyeGazeButtonVisible;
            private set
            {
                if (_nativeEyeGazeButtonVisible == value)
                {
                    return;
                }

                _nativeEyeGazeButtonVisible = value;

                RaisePropertyChanged(() => NativeEyeGazeButtonVisible);
            }
        }

        /// <summary>
        /// Gets/sets whether sleep is visible
        /// </summary>
        public bool SleepButtonVisible
        {
            get => _sleepButtonVisible;
            private set
            {
                if (_sleepButtonVisible == value)
                {
                    return;
                }

                _sleepButtonVisible = value;

                RaisePropertyChanged(() => SleepButtonVisible);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region BaseClass Overrides

        /// <inheritdoc />
        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            // Hidden buttons are left out so the eye tracker cannot target them. Visible ones must
            // still pass AddToModelIfActive.
            base.BuildAccessibilityModel(model, grouped);

            // add the buttons
            if (PlayPauseButtonVisible)
            {
                AddToModelIfActive(PlayPauseButtonViewModel, model);
            }

            if (NativeEyeGazeButtonVisible)
            {
                AddToModelIfActive(NativeEyeGazeButtonViewModel, model);
            }

            if (SleepButtonVisible)
            {
                AddToModelIfActive(SleepButtonViewModel, model);
            }
        }
        #endregion BaseClass Overrides

        private void Dispose(bool disposing)
        {
            // Only the timer is released here; the resolved services are not disposed by this
            // class.
            if (disposing && _autoCloseTimer != null)
            {
                _autoCloseTimer.Stop();
                _autoCloseTimer.Dispose();
            }
        }

        /// <summary>
        /// Handle the play/pause button being tapped.  Note that the hidden property has to be respected here because there's no reliable way to stop hidden commands
        /// from being highlighted and tapped by the eye tracker.
        /// </summary>
        private void OnPlayPauseButtonSelected()
        {
            // this has to occur before the AccessMethod.Pause is triggered because it triggers the dialog to be closed
            // which will reset the AccessMethod pause state to normal
            Close(ModalResult.Ok);

            // Close has already run, so a null access method leaves the dialog closed without
            // toggling anything.
            if (AccessMethod == null)
            {
                // access-method is null, this should never happen
                return;
            }

            // Only the On state pauses; every other state starts the access method.
            if (AccessMethod.State == AccessMethodState.Started)
            {
                AccessMethod.Pause();
            }
            else
            {
                AccessMethod.Start();
            }
        }

        /// <summary>
        /// Handle the sleep button being tapped.
        /// </summary>
        private void OnSleepButtonSelected()
        {
            // this has to occur before the Sleep is triggered because it triggers the dialog to be closed
            // which will reset the he sleep command state to normal
            Close(ModalResult.Ok);

            // If sleep is not possible, the reason from CanSleep is shown as a notification
            // instead.
            if (CanSleep(out var errorMessage))
            {
                // Not awaited; a failure is only logged.
                PowerService.RequestSleep().FireAndForget(_logger);
            }
            else
            {
                NotificationService.QueueNotification(UINotification.Create(errorMessage));
            }
        }

        /// <summary>
        ///  Handle the native eye-gaze button being tapped.
        /// </summary>
        private void OnNativeEyeGazeButtonSelected()
        {
            // Unlike the other buttons, the dialog closes only after a successful toggle. On
            // unsupported devices it stays open and shows a notification.
            if (NativeEyeGazeService.IsNativeAccessSupported)
            {
                NativeEyeGazeService.ToggleNativeAccess();
            }
            else
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(Strings.OperationNotSupportedOnDevice));

                return;
            }

            Close(ModalResult.Ok);
        }

        /// <summary>
        /// Gaining focus stops the countdown. Losing focus restarts it with the full 2500 ms, not
        /// the time that was left.
        /// </summary>
        private void OnButtonFocusChanged(bool hasFocus)
        {
            if (hasFocus)
            {
                _autoCloseTimer.Stop();
            }
            else
            {
                _autoCloseTimer.Start(AutoCloseMsec, OnTimerTick);
            }
        }

        /// <summary>
        /// Handle when the auto-close timer expires.
        /// </summary>
        private void OnTimerTick()
        {
            // Expiry closes with Cancel, while button selections close with Ok.
            Close(ModalResult.Cancel);
        }

        // check if the current system is good for sleep
        private bool CanSleep(out string errorMessage)
        {
            // Errors are checked in order: not supported is reported before not enabled.
            // errorMessage is null only when true is returned.
            errorMessage = null;

            if (!EyeControlWrapper.IsWakeOnGazeSupported)
            {
                errorMessage = Strings.OperationNotSupportedOnDevice;
                return false;
            }

            if (!EyeControlWrapper.IsWakeOnGazeEnabled)
            {
                errorMessage = Strings.SleepOnGazeUnavailable;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Button used in the eye-gaze menu that handles pausing the dialog-close timer when it has focus.
        /// </summary>
        private class AccessiblePauseButtonViewModel : AccessibilitySelectableViewModel
        {
            private readonly EyeGazeMenuDialogViewModel _menuViewModel;

            public AccessiblePauseButtonViewModel(EyeGazeMenuDialogViewModel menuViewModel)
            {
                _menuViewModel = menuViewModel;
            }

            /// <inheritdoc />
            public override bool PauseAccessible => true;

            /// <inheritdoc />
            public override void AccessibilityHighlight(HighlightInfo highlightInfo)
            {
                base.AccessibilityHighlight(highlightInfo);

                // Any highlight state other than None counts as focus.
                _menuViewModel.OnButtonFocusChanged(highlightInfo.State != HighlightState.None);
            }
        }
    }
}
