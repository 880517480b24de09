/*
 * Builds a modal dialog that tells the user camera access is denied. It shows a localized title,
 * an explanation that depends on the operating system and a button that opens the camera privacy
 * settings. The constructor registers the instance with the application event service and fills
 * its texts, and Dispose unregisters it, so each instance should be disposed once the dialog is
 * gone. Whenever the app becomes active again, for example after the user returns from the
 * settings, it runs the caller-supplied CheckCameraPermissionAsync delegate so the owner can
 * re-check the permission.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Commands;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;

using Briteza.Device;

using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.ViewModels.Common
{
    public sealed class CameraPermissionDialogViewModel : ModalViewModel, IDisposable, IApplicationEventHandler
    {
        /// <summary>
        /// These services are resolved in field initializers, which run before the constructor
        /// body, so CoreIoc must already have them registered when the dialog is created.
        /// </summary>
        private readonly IApplicationEventService _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
        private readonly AppLauncherService _appLauncher = CoreIoc.Provider.Resolve<AppLauncherService>();
        private readonly IApplicationInfo _applicationInfo = CoreIoc.Provider.Resolve<IApplicationInfo>();

        private string _dialogTitle;
        private string _errorText;
        private string _openSettingsText;
        private string _closeButtonText;
        private Func<Task> _checkCameraPermissionAsync;

        public CameraPermissionDialogViewModel(Action<ModalResult> resultAction)
            : base(resultAction)
        {
            // Registration happens here and is undone only in Dispose, so an undisposed dialog
            // keeps receiving app activation callbacks.
            _appEventService.RegisterApplicationEventHandler(this);
            // Closing always reports ModalResult.Ok; the dialog has no cancel result.
            CloseCommand = new MvxCommand(() => Close(ModalResult.Ok));
            // The Uri is built from CameraPrivacySettingAppUri each time the command runs, and the
            // Uri constructor throws if that string is not a valid URI.
            LaunchCameraPrivacySettingsCommand = new MvxCommand(() => _appLauncher.LaunchApp(new Uri(_appLauncher.CameraPrivacySettingAppUri),
                                                                                             true));

            Localize();
        }

        public string DialogTitle
        {
            get => _dialogTitle;

            // Private: the title is set only by Localize.
            private set
            {
                if (string.Equals(_dialogTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dialogTitle = value;
                RaisePropertyChanged(nameof(DialogTitle));
            }
        }

        public string ErrorText
        {
            get => _errorText;
            // Unlike the other texts, this setter is public, but the next Localize call on Windows
            // or iOS overwrites whatever was set.
            set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorText = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        public string OpenSettingsText
        {
            get => _openSettingsText;
            private set
            {
                if (string.Equals(_openSettingsText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _openSettingsText = value;
                RaisePropertyChanged(nameof(OpenSettingsText));
            }
        }

        public string CloseButtonText
        {
            get => _closeButtonText;
            private set
            {
                if (string.Equals(_closeButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _closeButtonText = value;
                RaisePropertyChanged(nameof(CloseButtonText));
            }
        }

        public IMvxCommand LaunchCameraPrivacySettingsCommand { get; }

        public IMvxCommand CloseCommand { get; }

        /// <summary>
        /// OnAppDidBecomeActive invokes this delegate; leaving it null makes activation a no-op.
        /// Delegate equality compares target and method, so assigning an equivalent delegate raises
        /// no change.
        /// </summary>
        public Func<Task> CheckCameraPermissionAsync
        {
            get => _checkCameraPermissionAsync;
            set
            {
                if (Equals(_checkCameraPermissionAsync, value))
                {
                    return;
                }

                _checkCameraPermissionAsync = value;
                RaisePropertyChanged(nameof(CheckCameraPermissionAsync));
            }
        }

        /// <summary>
        /// Unregisters from application events; there is no finalizer, so this is the only cleanup
        /// path.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            DialogTitle = Strings.CameraPermissionDialogTitle;

            // The device is resolved on every Localize call, so re-localizing reads the current OS
            // info again.
            OperatingSystem OS = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;

            // Only Windows and iOS have cases; on any other OS, ErrorText and OpenSettingsText
            // keep their previous values, which are null on the first call.
            switch (OS)
            {
                case OperatingSystem.Windows:
                {
                    // The template is looked up by key in the current Strings culture, and the
                    // application's localized name is passed as its first format argument.
                    ErrorText = string.Format(Localizer.Instance.Localize("CameraPermissionDialogDeniedWin", Strings.Culture),
                                              _applicationInfo.GetLocalizedApplicationName());

                    OpenSettingsText = Strings.OpenWindowsSettings;
                }
                    break;

                case OperatingSystem.iOS:
                {
                    ErrorText = string.Format(Localizer.Instance.Localize("CameraPermissionDialogDeniediOS", Strings.Culture),
                                              _applicationInfo.GetLocalizedApplicationName());

                    OpenSettingsText = Strings.OpeniOSSettings;
                }
                    break;
            }

            CloseButtonText = Strings.GenericClose;
        }

        /// <summary>
        /// Called only from Dispose with true, which removes the event registration.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _appEventService.UnRegisterApplicationEventHandler(this);
            }
        }

        /// <summary>
        /// Returns a completed task when no delegate is set, so the event service always gets a
        /// non-null task to await.
        /// </summary>
        public Task OnAppDidBecomeActive()
        {
            return _checkCameraPermissionAsync == null
                       ? Task.CompletedTask
                       : _checkCameraPermissionAsync();
        }

        /// <summary>
        /// Nothing needs to happen when the app goes to the background.
        /// </summary>
        public Task OnAppWillResignActive()
        {
            return Task.CompletedTask;
        }
    }
}
